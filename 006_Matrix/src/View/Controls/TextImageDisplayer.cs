/*
 * Renders a shape containing a text-and-image element from a JSON configuration string. Setting
 * ContentValue triggers RefreshView, which deserializes the string into a TextImageConf and passes
 * it to DrawView. DrawView styles a DynamicShape, puts a TextImage bound to a TextImageViewModel
 * inside it, and shows the shape as Content. The shape, text image and view model are cached in
 * fields and reused across redraws. The extension class uses reflection on non-public members to
 * read a property's Binding and a binding's expression.
 */
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.CommunityToolkit;
using System.Runtime.CompilerServices;
namespace Matrix.View.Controls
{
    public static class BindingObjectExtensions
    {
        public static Binding GetBinding(this BindableObject self, BindableProperty property)
        {
            // Calls BindableObject's non-public GetContext for the property, then reads the
            // Binding field of the result. If either member is not found or no binding is set, the
            // method returns null.
            object context = typeof(BindableObject).GetTypeInfo().GetDeclaredMethod("GetContext")?.Invoke(self, new[] { property });
            var info = context?.GetType().GetTypeInfo().GetDeclaredField("Binding");
            return info?.GetValue(context) as Binding;
        }

        public static object GetBindingExpression(this Binding self)
        {
            if (self is null) return null;

            // Reads the non-public _expression field declared on the binding's runtime type.
            // Returns null when the binding is null or the field is absent.
            var field = self.GetType().GetTypeInfo().GetDeclaredField("_expression");
            if (field is null) return null;

            return field.GetValue(self);
        }
    }
    public class TextImageDisplayer : ContentView
    {
        private DynamicShape _currentDynamicShape;
        private TextImage _currentTextImage;
        private TextImageViewModel _currentTextImageVM;
        public DynamicShape CurrentDynamicShape
        {
            get => _currentDynamicShape;
            internal set
            {
                if (value == _currentDynamicShape) return;
                _currentDynamicShape = value;
                OnPropertyChanged();
            }
        }
        public TextImage CurrentTextImage
        {
            get => _currentTextImage;
            internal set
            {
                if (value == _currentTextImage) return;
                _currentTextImage = value;
                OnPropertyChanged();
            }
        }
        public TextImageViewModel CurrentTextImageVM
        {
            get => _currentTextImageVM;
            internal set
            {
                if (value == _currentTextImageVM) return;
                _currentTextImageVM = value;
                OnPropertyChanged();
            }
        }
        public string ContentValue
        {
            get => (string)GetValue(ContentValueProperty);
            set => SetValue(ContentValueProperty, value);
        }
        public TextImageDisplayer()
        {

        }
        /// <summary>
        /// Creates the shape only when none is cached, so repeated draws restyle the same instance.
        /// </summary>
        public DynamicShape InitializeCurrentDynamicShape() { CurrentDynamicShape = CurrentDynamicShape ?? new DynamicShape(); return CurrentDynamicShape; }
        public DynamicShape RefreshCurrentDynamicShape(TextImageConf textImageConfiguration)
        {
            if (textImageConfiguration == null) { CurrentDynamicShape = null; }
            else
            {
                var Ap = InitializeCurrentDynamicShape();
                if (Ap == null) { return null; }
                Ap.ShapeType = textImageConfiguration.SelectedShape;
                // Colors are parsed with Color.FromHex, so a BackgroundColor of "#FF0000" gives a
                // red fill.
                Ap.Fill = Xamarin.Forms.Color.FromHex(textImageConfiguration.BackgroundColor);
                Ap.Stroke = Xamarin.Forms.Color.FromHex(textImageConfiguration.BorderColor);
                Ap.StrokeThickness = textImageConfiguration.BorderThickness;
            }
            return CurrentDynamicShape;
        }
        public TextImage InitializeCurrentTextImage(TextImageConf textImageConfiguration = null)
        {
            CurrentTextImage = CurrentTextImage ?? new TextImage();
            // The view model is created and seeded with the configuration only on the first call.
            // Later values arrive through RefreshCurrentTextImageVMCurrentValue.
            if (CurrentTextImageVM == null)
            {
                CurrentTextImageVM = new TextImageViewModel();
                CurrentTextImageVM.CurrentValue = textImageConfiguration;
            }
            // Reassigns the binding context only when it is not already the cached view model.
            if (CurrentTextImage.BindingContext == null || CurrentTextImage.BindingContext != CurrentTextImageVM) { CurrentTextImage.BindingContext = CurrentTextImageVM; }
            return CurrentTextImage;
        }
        internal void RefreshCurrentTextImageVMCurrentValue(TextImageConf textImageConfiguration)
        {
            if (CurrentTextImageVM == null) { return; }
            CurrentTextImageVM.CurrentValue = textImageConfiguration;
        }
        public TextImage RefreshCurrentTextImage(TextImageConf textImageConfiguration)
        {
            var CT = InitializeCurrentTextImage(textImageConfiguration);
            if (CT == null) { return null; }
            RefreshCurrentTextImageVMCurrentValue(textImageConfiguration);
            return CT;
        }
        public void DrawView(TextImageConf textImageConfiguration)
        {
            if (textImageConfiguration == null) { ResetView(); return; }
            var DS = RefreshCurrentDynamicShape(textImageConfiguration);
            if (DS == null) { ResetView(); return; }
            TextImage CTI = RefreshCurrentTextImage(textImageConfiguration);
            // Keeps the cached TextImage as the shape's single child. If it is missing, any other
            // children are removed before it is added. If it is already present, the children are
            // left alone.
            if (!DS.Children.Any(element => element == CTI))
            {
                if (DS.Children.Any()) { DS.Children.Clear(); }
                DS.Children.Add(CTI);
            }
            Content = DS;
        }
        /// <summary>
        /// Drops the cached shape, so the next DrawView builds a new one. Content is not changed
        /// here.
        /// </summary>
        public void ResetView() { RefreshCurrentDynamicShape(null); }
        public void RefreshView()
        {
            if (ContentValue == null) { ResetView(); return; }
            // Malformed JSON makes JsonConvert throw, and nothing here catches the exception. JSON
            // that deserializes to null leaves the view unchanged.
            TextImageConf TextImageConfigurationDeserialized = JsonConvert.DeserializeObject<TextImageConf>(ContentValue);
            if (TextImageConfigurationDeserialized == null) { return; }
            DrawView(TextImageConfigurationDeserialized);
        }
        /// <summary>
        /// The change callback redraws whenever ContentValue changes, so binding a JSON string is
        /// enough to update the display.
        /// </summary>
        public static readonly BindableProperty ContentValueProperty = BindableProperty.Create("ContentValue", typeof(string), typeof(TextImageDisplayer), default, BindingMode.TwoWay, null, (bindable, value, newValue) => ((TextImageDisplayer)bindable).RefreshView());
    }
}
