/*
 * Builds a view's content from its control template: ContextView creates the template's content,
 * gives it its own binding context and shows it, both on construction and whenever a child is
 * added, and OnBindingContextChanged keeps that content's context in step afterwards. ContextInfo
 * only holds settable references to an active control, view model and editor.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Controls
{
    public class ContextInfo
    { 
        public IPlayerIControl ActiveControl { get; set; }
        public object ActiveViewModel { get; set; }
        public object ActiveEditor { get; set; }

    }
 

    public class ContextView : ContentView
    {
        public ContextView()  
        {
            Setcontext();
            this.ChildAdded += ContextView_ChildAdded;
            this.PropertyChanged += ContextView_PropertyChanged;
        }

        private void ContextView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ControlTemplate))
            { 
                var t=base.ControlTemplate;  
            }

        }
        private void ContextView_ChildAdded(object sender, ElementEventArgs e)
        { 
            Setcontext();  
        }

        /// <summary>
        /// Nothing happens while ControlTemplate is null; otherwise each call creates a fresh
        /// content instance that replaces the previous one.
        /// </summary>
        private void Setcontext()
        {
            if (ControlTemplate != null)
            { 
                dynamic content = base.ControlTemplate.CreateContent();
                // The binding context is copied when the content is built; a later
                // BindingContext change is passed on in OnBindingContextChanged.
                content.BindingContext = this.BindingContext;  
                // The cast throws if the template's root element is not a Xamarin.Forms View.
                Content= (Xamarin.Forms.View)(content);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
                Content.BindingContext = this.BindingContext;
        }
    }
}
