/*
 * An Editor with extra slots for the editor framework: five Binder strings, Value, ControlImage,
 * and Context, which reads and writes the Editor's BindingContext.
 */
using Xamarin.Forms;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Controls.IControls.DTextInput
{
    [Shared.Models.Description("it-IT", "Crea un rettangolo in cui è possibile far scrivere all'utente")]
    [EditorIControl(typeof(DTextInputEditor), typeof(Shared.Plugins.ConfigBase), typeof(DTextInputViewModel), 1)]
    public class DTextInput : Xamarin.Forms.Editor
    {
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get => BindingContext; set => BindingContext = value; }

        public void Dispose()
        { }

        public void Focus()
        { }

        public object GetClassInstance()
        {
            // Resolves an instance through Xamarin.Forms DependencyService instead of returning
            // this, so the result depends on what is registered there.
            return DependencyService.Get<DTextInput>();
        }
    }

}
