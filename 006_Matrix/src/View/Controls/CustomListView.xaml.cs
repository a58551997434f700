using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomListView : ListView
    {
        /// <summary>
        /// Bindable wrapper so the selected-entry template can be set from XAML or a binding;
        /// defaults to null when unset.
        /// </summary>
        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        /// <summary>
        /// OneWay, so changes flow only from the source. The change callback does nothing, so a new
        /// template is stored but not applied here.
        /// </summary>
        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create("SelectedItemTemplate", typeof(DataTemplate), typeof(CustomListView), null, BindingMode.OneWay, propertyChanged: (BindableObject bindable, object oldValue, object newValue) => { });

        public CustomListView()
        {
            InitializeComponent();
        }
    }
}
