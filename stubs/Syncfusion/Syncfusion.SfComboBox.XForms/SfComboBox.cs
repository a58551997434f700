// Stand-in for Syncfusion SfComboBox (Syncfusion.SfComboBox.XForms): a Picker over DataSource showing DisplayMemberPath; picking sets SelectedItem and SelectedIndex.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        /// <summary>
        /// The source is copied into a list once per assignment, so later additions to an
        /// observable collection never reach the picker. Syncfusion's SfComboBox follows such
        /// changes.
        /// </summary>
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox),
            propertyChanged: (b, o, n) => ((SfComboBox)b).picker.ItemsSource = ((IEnumerable)n)?.Cast<object>().ToList());
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox),
            propertyChanged: (b, o, n) => ((SfComboBox)b).picker.ItemDisplayBinding = new Binding((string)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).picker.SelectedItem = n);
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).picker.SelectedIndex = (int)n);
        /// <summary>
        /// DropDownItemHeight and ItemTemplate are only stored, and the Picker shows each item by
        /// DisplayMemberPath alone. Syncfusion's SfComboBox sizes and templates its drop-down rows
        /// with them.
        /// </summary>
        public static readonly BindableProperty DropDownItemHeightProperty = BindableProperty.Create(nameof(DropDownItemHeight), typeof(double), typeof(SfComboBox), 40d);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfComboBox));

        readonly Picker picker = new Picker();

        public SfComboBox()
        {
            picker.SelectedIndexChanged += (s, e) =>
            {
                SelectedIndex = picker.SelectedIndex;
                SelectedItem = picker.SelectedItem;
            };
            Content = picker;
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public double DropDownItemHeight { get => (double)GetValue(DropDownItemHeightProperty); set => SetValue(DropDownItemHeightProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    }
}
