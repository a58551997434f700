/*
 * Entry whose Text is bound two-way to the property named by Path on the current BindingContext,
 * and the binding is rebuilt whenever Path or the context changes. While the control has focus the
 * binding is removed so typing does not reach the source, and when focus is lost it is restored
 * and the typed text is written back. An optional CheckNumeric object, called dynamically through
 * its Check method, filters each text change.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls;

public class TextBox : Entry, IClickOrTap
{
    public Xamarin.Forms.Binding binder { get; set; }
    public string Binder1 { get; set; }
    public string Binder2 { get; set; }
    public string Binder3 { get; set; }
    public string Binder4 { get; set; }

    public TextBox()
    {
        BindingContextChanged += TextBox_BindingContextChanged;
        TextChanged += TextBox_TextChanged;
        Focused += (s, e) =>
        {
            // With the binding dropped, edits stay local until the control loses focus.
            RemoveBinding(TextProperty);
        };
        Unfocused += (s, e) =>
        {
            // The text is captured first because reapplying the binding pulls the source value
            // into Text, and setting it again afterwards pushes the edit back through the two-way
            // binding.
            string Value = Text;
            // Without a Path no binding was ever built, so the text stays unbound.
            if (binder == null) return;
            SetBinding(TextProperty, binder);
            SetValue(TextProperty, Value);
        };
    }

    public bool IsTextPresent
    {
        get { return Text?.Length > 0 && Text != string.Empty; }
    }

    private void TextBox_BindingContextChanged(object sender, EventArgs e)
    {
        if (BindingContext != null)
        {
            UpdatePath();

            // The cast throws unless BindingContext is an EntityBase, so any other context object
            // fails here after the binding is rebuilt.
            _ = (EntityBase)BindingContext;
        }
    }

    protected void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Check is resolved at runtime on whatever object was assigned, and its return value
        // replaces Text.
        if (CHKNum != null) Text = CHKNum.Check(e.NewTextValue);
    }

    public static readonly BindableProperty PathProperty =
        BindableProperty.Create(nameof(Path), typeof(string), typeof(TextBox), string.Empty, BindingMode.TwoWay);

    public string Path
    {
        get { return (string)GetValue(PathProperty); }
        set { SetValue(PathProperty, value); }
    }

    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(Path))
        {
            UpdatePath();
        }
    }

    public static readonly BindableProperty CheckNumericProperty =
        BindableProperty.Create(nameof(CheckNumeric), typeof(object), typeof(TextBox), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((TextBox)bindable).CHKNum = newValue);

    public object CheckNumeric
    {
        get { return GetValue(CheckNumericProperty); }
        // Both the CLR setter and the property-changed callback update CHKNum, so a value that
        // arrives through a binding on CheckNumericProperty also reaches the filter.
        set { CHKNum = value; SetValue(CheckNumericProperty, value); }
    }
    public dynamic CHKNum { private get; set; }
    public string Binder { get; set; }
    public object Value { get; set; }
    public object Context { get; set; }

    private void UpdatePath()
    {
        // An empty or whitespace Path leaves any existing binding in place.
        if (string.IsNullOrWhiteSpace(Path) == false)
        {
            binder = new Binding(Path) { Mode = BindingMode.TwoWay };
            SetBinding(TextProperty, binder);
        }
    }

    public void ClickOrTapGesture()
    {

    }
}
