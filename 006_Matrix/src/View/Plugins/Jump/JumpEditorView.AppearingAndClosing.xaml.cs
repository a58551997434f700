/*
 * Sets up the jump editor popup when it appears and, on close, saves the chosen jump destinations
 * into the card. OnAppearing registers the page, sets the close handler and fills the summary list
 * with the card's non-text-editor items. ClosePopUp gathers the distinct Ids of the selected items
 * as JSON and writes them into the card's "SELECTED JUMP DESTINATION ITEMS" entry with a
 * modification stamp. It then saves the active matrix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

using Autofac;

using Matrix;
using Matrix.Shared.Interfaces;
using Microsoft.EntityFrameworkCore;

using Rg.Plugins.Popup.Extensions;

using Syncfusion.DataSource.Helpers;
using Syncfusion.XForms.Buttons;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Exception = System.Exception;

namespace Matrix.View.Plugins.Jump
{
	public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
	{
		#region Construct
		#endregion Construct

		#region Create
		#endregion Create

		#region Methods
		protected override void OnAppearing()
		{
			try
			{
				HandleCloseEvent = async () => { await ClosePopUp(); };

				PopupViewsCollection.Add(this);
				if (_CardInstance != null)
				{
					StructureJumpSummary.ItemsSource = _CardInstance.CardItems.Where(x => x.ItemType != Matrix.Models.Type.TextEditor);
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged, so base.OnAppearing below still runs.
				Context.ExceptionLogger?.LogError(ex, MethodBase.GetCurrentMethod()?.DeclaringType?.Name);
			}

			base.OnAppearing();
		}

		private async Task ClosePopUp()
		{
			await Context.Current.PopupNavigation.PopAllAsync();

			var stream = new System.IO.MemoryStream();
			List<int> indexes = new();
			if (StructureJumpSummary.SelectedItems.Any() == true)
			{
				foreach (var item in StructureJumpSummary.SelectedItems)
				{
					if (item is CardItem parentItem)
					{
						indexes.Add(parentItem.Id);
					}
				}

				// Keeps the first occurrence of each Id in order, e.g. selections with Ids 3, 5, 3
				// give [3, 5].
				indexes = indexes.GroupBy(x => x).Select(y => y.First()).ToList();

				// With no selected CardItems nothing is written, so the stream stays empty.
				if (indexes.Any() == true)
					JsonSerializer.Serialize(stream, indexes);
			}

			/// We serialize the chosen items to be used for highlighting in the main Spark
			var value = _CardInstance?.Items.Where(x => x.Name == "SELECTED JUMP DESTINATION ITEMS").FirstOrDefault();
			if (value != null && stream != null)
			{
				value.Value = stream.ReadUrlOfStreamToString();
				stream.Dispose();
			}

			if (value != null)
			{
				value.Modified = SqlLiteDatabase.DateCreated();
				value.ModifiedBy = Context._CurrentUser.Uuid.Value;
			}

			// The whole matrix is saved even when the card has no matching entry.
			await Context.ActiveMatrixRef.SaveMatrixAsync();
		}
		#endregion Methods
	}
}
