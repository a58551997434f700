// Stand-in for the Xamarin.Forms platform (UWP head): the renderer base classes the head's renderers derive from, and
// ExportRenderer. Every view of a page shown, and every view added to it, gets its renderer (the one registered for its type,
// else the default) as the platform lays the page out, and is loaded (Loaded) after the main thread's current work. A renderer here
// holds its element and native control; nothing draws them (no screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms.Internals;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using WPanel = Windows.UI.Xaml.Controls.Panel;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Xamarin.Forms.CollectionView), typeof(Xamarin.Forms.Platform.UWP.CollectionViewRenderer))]

namespace Xamarin.Forms.Platform.UWP
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        FrameworkElement ContainerElement { get; }
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement, TNativeElement> : WPanel, IVisualElementRenderer
        where TElement : VisualElement where TNativeElement : FrameworkElement
    {
        public TElement Element { get; private set; }
        public TNativeElement Control { get; private set; }
        public FrameworkElement ContainerElement => this;
        VisualElement IVisualElementRenderer.Element => Element;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
                old.FocusChangeRequested -= OnFocusChangeRequested;
            }
            Element = (TElement)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
                Element.FocusChangeRequested += OnFocusChangeRequested;
            }
            var args = new ElementChangedEventArgs<TElement>(old, Element);
            OnElementChanged(args);
            ElementChanged?.Invoke(this, args);
        }

        protected void SetNativeControl(TNativeElement control)
        {
            Control = control;
            Children.Clear();
            Children.Add(control);
        }

        // The native control takes or leaves the keyboard focus that the element asks for (Focus, Unfocus).
        void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            ((IVisualElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
            e.Result = true;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
        // A renderer let go leaves its element, as the platform's own do.
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && Element != null) SetElement(null);
        }

        public void Dispose() => Dispose(true);
    }

    public class ViewRenderer<TElement, TNativeElement> : VisualElementRenderer<TElement, TNativeElement>
        where TElement : View where TNativeElement : FrameworkElement { }

    /// <summary>The platform renderers create their native control for a new element, as the head's renderers expect.</summary>
    public class NativeViewRenderer<TElement, TNativeElement> : ViewRenderer<TElement, TNativeElement>
        where TElement : View where TNativeElement : FrameworkElement, new()
    {
        protected override void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new TNativeElement());
            base.OnElementChanged(e);
        }
    }

    public class DefaultRenderer : VisualElementRenderer<VisualElement, FrameworkElement> { }
    public class PageRenderer : VisualElementRenderer<Page, FrameworkElement> { }
    public class FrameRenderer : NativeViewRenderer<Frame, Border> { }
    public class ButtonRenderer : NativeViewRenderer<Button, Windows.UI.Xaml.Controls.Button> { }

    /// <summary>
    /// The platform's part of a CollectionView, in its plainest form: a view for each item of ItemsSource, made from ItemTemplate (or
    /// the template its selector picks for the item; none: the item's text) with the item as its BindingContext, is the
    /// CollectionView's logical child, in the Selected or Normal visual state; the views are remade, as the native list realises its
    /// items after the main thread's current work, when ItemsSource, its collection or the templates change; the EmptyView is shown
    /// while there are no items. A tap on an item's view selects it as SelectionMode allows (Forms raises SelectionChanged and runs
    /// SelectionChangedCommand). No scrolling or virtualisation.
    /// </summary>
    public class CollectionViewRenderer : NativeViewRenderer<GroupableItemsView, Windows.UI.Xaml.Controls.ListView>
    {
        readonly List<View> views = new List<View>();
        INotifyCollectionChanged collection;
        int queued;

        protected override void OnElementChanged(ElementChangedEventArgs<GroupableItemsView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null) e.OldElement.SelectionChanged -= OnSelectionChanged;
            Follow(e.NewElement?.ItemsSource);
            if (e.NewElement == null) return;
            e.NewElement.SelectionChanged += OnSelectionChanged;
            Remake();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName) Follow(Element.ItemsSource);
            if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName
                || e.PropertyName == ItemsView.EmptyViewProperty.PropertyName)
                Remake();
        }

        void Follow(IEnumerable source)
        {
            if (collection != null) collection.CollectionChanged -= OnCollectionChanged;
            collection = source as INotifyCollectionChanged;
            if (collection != null) collection.CollectionChanged += OnCollectionChanged;
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Remake();

        void Remake()
        {
            if (Interlocked.Exchange(ref queued, 1) == 0)
                Device.BeginInvokeOnMainThread(() =>
                {
                    queued = 0;
                    if (Element != null) MakeViews(Element);
                });
        }

        void MakeViews(GroupableItemsView list)
        {
            foreach (var child in ((IElementController)list).LogicalChildren.ToList())
                list.RemoveLogicalChild(child);
            views.Clear();
            foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new List<object>())
            {
                var content = list.ItemTemplate?.SelectDataTemplate(item, list).CreateContent();
                var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Select(item)) });
                views.Add(view);
                list.AddLogicalChild(view);
            }
            if (views.Count == 0 && list.EmptyView is View empty) list.AddLogicalChild(empty);
            OnSelectionChanged(list, null);
        }

        void Select(object item)
        {
            if (Element?.SelectionMode == SelectionMode.Single) Element.SelectedItem = item;
            else if (Element?.SelectionMode == SelectionMode.Multiple && !Element.SelectedItems.Remove(item)) Element.SelectedItems.Add(item);
        }

        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = (SelectableItemsView)sender;
            foreach (var view in views)
            {
                var selected = list.SelectionMode == SelectionMode.Multiple ? list.SelectedItems.Contains(view.BindingContext) : Equals(list.SelectedItem, view.BindingContext);
                VisualStateManager.GoToState(view, selected ? VisualStateManager.CommonStates.Selected : VisualStateManager.CommonStates.Normal);
            }
        }
    }

    public class ListViewRenderer : NativeViewRenderer<ListView, Windows.UI.Xaml.Controls.ListView>
    {
        protected Windows.UI.Xaml.Controls.ListView List => Control;
    }

    public class LabelRenderer : NativeViewRenderer<Label, TextBlock>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            Control.Text = e.NewElement.Text;
            Control.FontSize = e.NewElement.FontSize;
        }
    }

    public class CellControl : ContentControl
    {
        public Cell Cell { get; set; }
    }

    public static class ColorExtensions
    {
        public static Windows.UI.Color ToWindowsColor(this Color color) =>
            Windows.UI.Color.FromArgb((byte)(color.A * 255), (byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
    }

    public static class VisualElementExtensions
    {
        /// <summary>The element's renderer: the registered one for its type, created on first use.</summary>
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null) Platform.SetRenderer(element, renderer = Platform.CreateRenderer(element));
            return renderer;
        }
    }

    public static class LayoutExtensions
    {
        /// <summary>A native element as a Forms view that holds it.</summary>
        public static View ToView(this FrameworkElement view) => new NativeViewWrapper(view);
    }

    public class NativeViewWrapper : View
    {
        public NativeViewWrapper(FrameworkElement nativeElement) { NativeElement = nativeElement; }
        public FrameworkElement NativeElement { get; }
    }

    public partial class Platform
    {
        static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);
        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);
        public static void SetRenderer(VisualElement element, IVisualElementRenderer value) => element.SetValue(RendererProperty, value);

        /// <summary>The renderer registered (ExportRenderer) for the element's type, else the default one, set to the element.</summary>
        public static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var renderer = NewRenderer(element);
            renderer.SetElement(element);
            return renderer;
        }

        static IVisualElementRenderer NewRenderer(VisualElement element) =>
            Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element) ?? new DefaultRenderer();

        /// <summary>
        /// Gives the page and each element in it its renderer, the container's before its children's: a new one to each the first
        /// time the page is shown (its renderer lays out its children anew), else to those that have none.
        /// </summary>
        static void Render(Page page) => Render(page, GetRenderer(page) == null, true);

        static void Render(Element element, bool again, bool children)
        {
            if (element is VisualElement visual)
            {
                IVisualElementRenderer renderer, replaced = null;
                lock (RendererProperty)
                {
                    if (!again && GetRenderer(visual) != null) renderer = null;
                    else
                    {
                        replaced = GetRenderer(visual);
                        SetRenderer(visual, renderer = NewRenderer(visual));
                    }
                }
                // A renderer replaced is let go: it leaves its element to the new one.
                replaced?.Dispose();
                renderer?.SetElement(visual);
                // As UWP loads an element entering the shown tree, its renderer gets Loaded after the main thread's current work, if it
                // is still the element's then (its native children get none here).
                if (renderer != null)
                    Device.BeginInvokeOnMainThread(() => { if (GetRenderer(visual) == renderer) renderer.ContainerElement.OnLoaded(); });
                // The element is laid out from now on (its native control is there to measure and place).
                visual.IsPlatformEnabled = true;
            }
            if (children)
                foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                    Render(child, again, true);
        }

        /// <summary>Lets go the renderers of an element that has left the screen for good and of each element in it.</summary>
        static void LetGo(Element element)
        {
            if (element is VisualElement visual && GetRenderer(visual) is IVisualElementRenderer renderer)
            {
                SetRenderer(visual, null);
                renderer.Dispose();
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                LetGo(child);
        }

        // A view added to a shown page gets a new renderer, as does each view in it (each is reported added in its turn): one, the
        // one its own page gives, though the shown pages around that page report it too.
        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            var page = e.Element.Parent;
            while (page != null && !(page is Page)) page = page.Parent;
            if (page == sender) Render(e.Element, true, false);
        }

        // A view removed from a shown page, or a page popped from a shown navigation page, loses its renderer.
        static void OnDescendantRemoved(object sender, ElementEventArgs e) => LetGo(e.Element);
    }

    /// <summary>The head's main page: loads the Xamarin.Forms application whose pages it shows.</summary>
    public class WindowsBasePage : Page
    {
        public Application Application { get; private set; }
        protected void LoadApplication(Application application) => Application = application;
    }

    public class WindowsPage : WindowsBasePage { }
}
