/*
 * Popup that builds a new StructureSet, binds it as the binding context, and on closing returns it
 * when Done is tapped or null when Cancel is tapped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Models;

using Syncfusion.SfComboBox.XForms;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddStructureSetPopup : Controls.MatrixPopup
    {
        /* -- DATA MEMBER -- */
        private StructureSet structureSet;

        /* -- CONSTRUCTOR -- */
        public AddStructureSetPopup()
        {
            InitializeComponent();
            structureSet = new StructureSet();
            // Bindings act on the same instance that Done later returns.
            BindingContext = structureSet;
        }

        /* -- EVENT HANDLER -- */
        public void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // A null result tells the caller nothing was created.
            Dismiss(null);
        }

        public void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(structureSet);
        }
    }
}
