/*
 * Builds a StackLayout control out of a marker view, a text label, an image and a grid of bulleted
 * items, all defined in XAML as Marker, TextInfo, Img and LabelsGrid. Each bindable property
 * forwards its new value to the matching child from its property-changed callback. Xamarin.Forms
 * does not raise that callback for default values, so the constructor copies the current values
 * onto the children after InitializeComponent has created them. Assigning BulletedList rebuilds
 * the grid rows, and BulletedListBullet fills in a bullet on items that have none.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DInfoLabel : StackLayout
	{
		/// <summary>
		/// The default color reaches Marker only through the constructor. Later assignments reach
		/// it through this callback.
		/// </summary>
		public static readonly BindableProperty MarkerBackgroundColorProperty = BindableProperty.Create(nameof(MarkerBackgroundColor), typeof(Color), typeof(DInfoLabel), Color.FromHex("#1e90ff"),
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).Marker.BackgroundColor = (Color)newValue;
			});

		public Color MarkerBackgroundColor
		{
			get { return (Color)GetValue(MarkerBackgroundColorProperty); }
			set { SetValue(MarkerBackgroundColorProperty, value); }
		}

		public static readonly BindableProperty MarkerStyleProperty = BindableProperty.Create(nameof(MarkerStyle), typeof(Style), typeof(DInfoLabel),
		propertyChanged: (bindable, value, newValue) =>
		{
			((DInfoLabel)bindable).Marker.Style = (Style)newValue;
		});

		public Style MarkerStyle
		{
			get { return (Style)GetValue(MarkerStyleProperty); }
			set { SetValue(MarkerStyleProperty, value); }
		}

		public static readonly BindableProperty MarkerWidthProperty = BindableProperty.Create(nameof(MarkerWidth), typeof(double), typeof(DInfoLabel), 3.0,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).Marker.WidthRequest = (double)newValue;
			});

		public double MarkerWidth
		{
			get { return (double)GetValue(MarkerWidthProperty); }
			set { SetValue(MarkerWidthProperty, value); }
		}

		/// <summary>
		/// The value is cast to float, so a binding or setter must supply a float and not a double.
		/// </summary>
		public static readonly BindableProperty MarkerRadiusProperty = BindableProperty.Create(nameof(MarkerRadius), typeof(float), typeof(DInfoLabel), 0f,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).Marker.CornerRadius = (float)newValue;
			});

		public float MarkerRadius
		{
			get { return (float)GetValue(MarkerRadiusProperty); }
			set { SetValue(MarkerRadiusProperty, value); }
		}

		/// <summary>
		/// The callback does nothing. The constructor points this property at the inner TextInfo
		/// label so callers can reach it directly.
		/// </summary>
		public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(Label), typeof(DInfoLabel), null,
			propertyChanged: (bindable, value, newValue) => { });

		public Label Label
		{
			get { return (Label)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		public static readonly BindableProperty InfoTextProperty = BindableProperty.Create(nameof(InfoText), typeof(string), typeof(DInfoLabel), string.Empty,
			propertyChanged: (bindable, value, newValue) =>
		   {
			   ((DInfoLabel)bindable).TextInfo.Text = (string)newValue;
		   });

		public string InfoText
		{
			get { return (string)GetValue(InfoTextProperty); }
			set { SetValue(InfoTextProperty, value); }
		}

		public static readonly BindableProperty InfoTextColorProperty = BindableProperty.Create(nameof(InfoTextColor), typeof(Color), typeof(DInfoLabel), Color.Gray,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).TextInfo.TextColor = (Color)newValue;
			});

		public Color InfoTextColor
		{
			get { return (Color)GetValue(InfoTextColorProperty); }
			set { SetValue(InfoTextColorProperty, value); }
		}

		public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(DInfoLabel), LineBreakMode.WordWrap,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).TextInfo.LineBreakMode = (LineBreakMode)newValue;
			});

		public LineBreakMode LineBreakMode
		{
			get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
			set { SetValue(LineBreakModeProperty, value); }
		}

		public static readonly BindableProperty FormattedInfoTextProperty = BindableProperty.Create(nameof(FormattedInfoText), typeof(FormattedString), typeof(DInfoLabel), null,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).TextInfo.FormattedText = (FormattedString)newValue;
			});

		public FormattedString FormattedInfoText
		{
			get { return (FormattedString)GetValue(FormattedInfoTextProperty); }
			set { SetValue(FormattedInfoTextProperty, value); }
		}

		public static readonly BindableProperty InfoTextStyleProperty = BindableProperty.Create(nameof(InfoTextStyle), typeof(Style), typeof(DInfoLabel), null,
			propertyChanged: (bindable, value, newValue) =>
			{
				((DInfoLabel)bindable).TextInfo.Style = (Style)newValue;
			});

		public Style InfoTextStyle
		{
			get { return (Style)GetValue(InfoTextStyleProperty); }
			set { SetValue(InfoTextStyleProperty, value); }
		}

		/// <summary>
		/// The callback runs only when a different list reference is assigned. Adding or removing
		/// items in the existing list does not rebuild the grid, so a new list must be assigned.
		/// </summary>
		public static readonly BindableProperty BulletedListProperty = BindableProperty.Create(nameof(BulletedList), typeof(List<BulletedListItem>), typeof(DInfoLabel), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var instance = (DInfoLabel)bindable;
				instance.OnBulletedListChanged();
			});

		public List<BulletedListItem> BulletedList
		{
			get { return (List<BulletedListItem>)GetValue(BulletedListProperty); }
			set { SetValue(BulletedListProperty, value); }
		}

		/// <summary>
		/// Only items whose Bullet is null or empty receive the new value, and items that already
		/// have a bullet keep it. Items in a list assigned later are not filled in. For example, if
		/// the bullet is set first and a list of two bullet-less items is assigned afterwards, both
		/// items stay without a bullet.
		/// </summary>
		public static readonly BindableProperty BulletedListBulletProperty = BindableProperty.Create(nameof(BulletedListBullet), typeof(string), typeof(DInfoLabel), string.Empty, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var instance = (DInfoLabel)bindable;

				// If BulletedList is null, the comparison is null > 0, which is false, so the loop
				// is skipped.
				if (instance.BulletedList?.Count > 0)
				{
					foreach (var item in instance.BulletedList)
					{
						if (string.IsNullOrEmpty(item.Bullet))
							item.Bullet = (string)newValue;
					}
				}
			});

		public string BulletedListBullet
		{
			get { return (string)GetValue(BulletedListBulletProperty); }
			set { SetValue(BulletedListBulletProperty, value); }
		}

		public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(DInfoLabel), null,
			propertyChanged: (bindable, value, newValue) => ((DInfoLabel)bindable).Img.Source = (ImageSource)newValue);

		public ImageSource Image
		{
			get { return (ImageSource)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		/// <summary>
		/// Each child is set from the property's getter, which at this point returns the default
		/// unless a value was already applied.
		/// </summary>
		public DInfoLabel()
		{
			InitializeComponent();

			Marker.BackgroundColor = MarkerBackgroundColor;
			Marker.Style = MarkerStyle;
			Marker.WidthRequest = MarkerWidth;
			Marker.CornerRadius = MarkerRadius;

			// Exposes the inner label through the Label property. This does not create a new
			// Label.
			Label = TextInfo;
			TextInfo.Style = InfoTextStyle;
			TextInfo.TextColor = InfoTextColor;
			TextInfo.LineBreakMode = LineBreakMode;
			TextInfo.Style = InfoTextStyle;
			TextInfo.FormattedText = FormattedInfoText;
			// The default list is null, so assigning an empty list here raises the changed
			// callback once, and that clears any bullet rows the grid already holds.
			BulletedList = BulletedList ?? new List<BulletedListItem>();

			Img.Source = Image;
		}

		internal void OnBulletedListChanged()
		{
			// All row definitions are cleared, but only BulletedListItem children are removed. Any
			// other child of LabelsGrid stays in place.
			LabelsGrid.RowDefinitions.Clear();
			foreach (var oldItem in LabelsGrid.Children.OfType<BulletedListItem>().ToList())
				LabelsGrid.Children.Remove(oldItem);

			// A null or empty list leaves the grid with no rows after the clear.
			if (BulletedList != null && BulletedList.Any())
			{
				foreach (var item in BulletedList)
				{
					LabelsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					// The row index is taken after the row definition is added. The first item
					// goes to row 1 + 1 = 2, the second to row 3, and so on, always in column 0.
					LabelsGrid.Children.Add(item, 0, LabelsGrid.RowDefinitions.Count + 1);
				}
			}
		}
	}
}
