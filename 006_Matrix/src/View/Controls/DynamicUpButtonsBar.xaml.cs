/*
 * Rearranges this grid bar's three column widths whenever its size changes, choosing among three
 * layouts by comparing the current width with two bindable thresholds.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DynamicUpButtonsBar : Grid
	{
		/// <summary>
		/// Upper width threshold, 1017 by default; at or below it, the left and right columns stop
		/// sharing spare space.
		/// </summary>
		public static readonly BindableProperty FirstResizingValueProperty =
		  BindableProperty.Create("FirstResizingValue",
			  typeof(double),
			  typeof(DynamicUpButtonsBar),
			  1017.0,
			  BindingMode.TwoWay,
			  propertyChanged: (bindable, oldValue, newValue) => { });

		/// <summary>
		/// Lower threshold, 650 by default; at or below it, the right column takes all spare space.
		/// </summary>
		public static readonly BindableProperty SecondResizingValueProperty =
		  BindableProperty.Create("SecondResizingValue",
			  typeof(double),
			  typeof(DynamicUpButtonsBar),
			  650.0,
			  BindingMode.TwoWay,
			  propertyChanged: (bindable, oldValue, newValue) => { });

		public double FirstResizingValue
		{
			get { return (double)GetValue(FirstResizingValueProperty); }
			set { SetValue(FirstResizingValueProperty, value); }
		}

		public double SecondResizingValue
		{
			get { return (double)GetValue(SecondResizingValueProperty); }
			set { SetValue(SecondResizingValueProperty, value); }
		}

		public DynamicUpButtonsBar()
		{
			InitializeComponent();

			// Subscribed after InitializeComponent so the column fields created from XAML exist
			// when the handler runs.
			this.SizeChanged += DynamicUpButtonsBar_SizeChanged;
		}

		bool resize1 = false;

		private void DynamicUpButtonsBar_SizeChanged(object sender, EventArgs e)
		{
			// With defaults, a width of 800 passes the first test but not the second, so only the
			// left column stretches.
			if (this.Width <= FirstResizingValue && resize1 == false)
			{
				if (this.Width <= SecondResizingValue)
				{
					LeftColumn.Width = GridLength.Auto;
					CenterColumn.Width = GridLength.Auto;
					RightColumn.Width = GridLength.Star;
				}
				else
				{
					LeftColumn.Width = GridLength.Star;
					CenterColumn.Width = GridLength.Auto;
					RightColumn.Width = GridLength.Auto;
				}
			}
			else
			{
				// Wider than the first threshold, for example 1200: left and right split spare
				// space around the auto-sized center.
				LeftColumn.Width = GridLength.Star;
				CenterColumn.Width = GridLength.Auto;
				RightColumn.Width = GridLength.Star;
			}
		}
	}
}
