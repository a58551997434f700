/*
 * Stacks a small header label, a text box and a red error label, then binds the text box two-way
 * to the binding-context property named by Path. When a checker object is set, every text change
 * is passed through that object's Check method, and the returned string replaces the text.
 * OnPropertyChanged sends changes of both bindable properties to their update methods, which lets
 * values set by bindings reach the control.
 */
using Matrix.Shared.ViewModels;

using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class TextBoxCHK : StackLayout
    {
        private Label Header;
        private Label Error;
        private TextBox TextBox;


        public TextBoxCHK()
        {
            Header = new Label { FontSize = 8 };
            TextBox = new TextBox();
            Error = new Label { TextColor = Color.Red };

            Children.Add(Header);
            Children.Add(TextBox);
            Children.Add(Error);
            TextBox.TextChanged += TextBox_TextChanged;
        }
        public string Path
        {
            get => (string)GetValue(PathProperty);
            set { SetValue(PathProperty, value); }
        }
        public object CheckNumeric
        {
            get => GetValue(CheckNumericProperty);
            // Values set through a binding do not pass through this setter. They reach CHKNum
            // through OnPropertyChanged and UpdateCheckNumeric instead.
            set { CHKNum = value; SetValue(CheckNumericProperty, value); }
        }
        /// <summary>
        /// Holds the checker that is actually used. Outside code can only write it, and it is read
        /// only in TextBox_TextChanged.
        /// </summary>
        public object CHKNum { private get; set; }



        private void UpdateCheckNumeric() { CHKNum = CheckNumeric; }
        protected void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CHKNum != null)
            {
                // Check is resolved at run time through dynamic. The object must expose a Check
                // method that accepts the new text and returns a string, or a
                // RuntimeBinderException is thrown.
                string Check = ((dynamic)CHKNum).Check(e.NewTextValue);
                TextBox.Text = Check;
            }
        }



        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case "Path": UpdatePath(); break;
                case "CheckNumeric": UpdateCheckNumeric(); break;
            }
        }
        private void UpdatePath()
        {
            // An empty or whitespace Path, including the default empty string, leaves the header
            // and the binding unchanged.
            if (!string.IsNullOrWhiteSpace(Path))
            {
                Header.Text = Path;
                string sError = string.Format("Errori[{0}]", Path);
                TextBox.binder = new Binding(Path, BindingMode.Default);
                // Mode is forced to TwoWay so that edits in the text box are written back to the
                // source property named by Path.
                TextBox.binder.Mode = BindingMode.TwoWay;
                TextBox.SetBinding(Entry.TextProperty, TextBox.binder);
            }
        }

        /// <summary> Gets or sets which Path the <see cref="TextBox"/> uses to load and write data. </summary>
        public static readonly BindableProperty PathProperty = BindableProperty.Create("Path", typeof(string), typeof(TextBoxCHK), string.Empty, BindingMode.OneWay);
        /// <summary> Gets or sets which Action use for check the text in PropertyChange. </summary>
        public static readonly BindableProperty CheckNumericProperty = BindableProperty.Create("CheckNumeric", typeof(object), typeof(TextBoxCHK), null, BindingMode.OneWay);
    }
}
