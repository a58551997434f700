/*
 * Shows a popup of actions for one entity, with the entity as the binding context so its XAML can
 * display the entity's data. Each tap handler hands one EntityOptions value to Dismiss, and
 * closing hands null.
 */
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntityOptionsMatrixPopup : Controls.MatrixPopup
    {
        EntityBase entity { get; set; }

        public EntityOptionsMatrixPopup(EntityBase entity)
        {
            this.entity = entity;
            InitializeComponent();
            // Set after InitializeComponent has built the XAML views, so their bindings resolve
            // against the entity passed to the constructor.
            BindingContext = this.entity;
        }

        /// <summary>
        /// Each handler maps one tapped layout to a single EntityOptions value. Renaming a handler
        /// means changing its matching event name in the XAML too.
        /// </summary>
        void ShowGridsReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.ShowGrids); }
        void EditGridReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.EditGrid); }
        void PlayReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.Play); }
        void RenameReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.Rename); }
        void SetPreviewImageReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.SetPreviewImage); }
        void DuplicateReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.Duplicate); }
        void CopyToReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.CopyTo); }
        void ExportReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.Export); }
        void SetStartingGridReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.SetStartingGrid); }
        void DeleteReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(EntityOptions.Delete); }
        /// <summary>
        /// Null is passed instead of an option, so a plain close stays apart from every
        /// EntityOptions choice.
        /// </summary>
        void CloseReactiveLayout_Tapped(System.Object sender, System.EventArgs e) { Dismiss(null); }
    }
}
