/*
 * Sets the look of a text-input wrapper: the border or underline colour and whether the hint or
 * error label shows, based on container style, focus and error state. SetLayoutAspect rebuilds
 * that whole look. The focus handlers change only the colour, and only while there are no errors,
 * so an error colour stays in place. The text-changed handler copies the inner control's text into
 * ContentText, runs CheckInput, then passes the event on to TextChanged subscribers. BindText
 * writes the inner control's text to the binding path named by TextBindingPathString.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    using Editor = Xamarin.Forms.Editor;
    public partial class DInputLayout : ContentView
    {
        public enum ContainerTypeEnum
        {
            Boxed,
            Underlined,
            Outlined
        }
        /// <summary>
        /// Focus is read from BoxContent, so when BoxContent is null the unfocused ContainerColor
        /// is used. When there are errors, ContainerErrorColor replaces both the normal and focused
        /// colours, and the error label takes the hint label's place.
        /// </summary>
        private void SetLayoutAspect()
        {
            if (!this.HasErrors)
            {
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Boxed)
                {
                    this.UnderlineBox.IsVisible = false;
                    this.TextboxBorder.BorderColor = ((this.BoxContent != null && this.BoxContent.IsFocused) ? this.ContainerFocusedColor : this.ContainerColor);
                }
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Underlined)
                {
                    this.UnderlineBox.IsVisible = true;
                    this.UnderlineBox.BackgroundColor = ((this.BoxContent != null && this.BoxContent.IsFocused) ? this.ContainerFocusedColor : this.ContainerColor);
                }
                this.ErrorLabel.IsVisible = false;
                this.HintLabel.IsVisible = true;
                return;
            }
            if (this.ContainerType == DInputLayout.ContainerTypeEnum.Boxed)
            {
                this.UnderlineBox.IsVisible = false;
                this.TextboxBorder.BorderColor = this.ContainerErrorColor;
            }
            if (this.ContainerType == DInputLayout.ContainerTypeEnum.Underlined)
            {
                this.UnderlineBox.IsVisible = true;
                this.UnderlineBox.BackgroundColor = this.ContainerErrorColor;
            }
            this.HintLabel.IsVisible = false;
            this.ErrorLabel.IsVisible = true;
        }
        /// <summary>
        /// OneWayToSource means edits in the inner control are written to the path on the binding
        /// context, but changes to that path never flow back into the control.
        /// </summary>
        private void BindText()
        {
            Binding binding = new Binding
            {
                Path = this.TextBindingPathString,
                Mode = BindingMode.OneWayToSource
            };
            // The type is tested on Box.Content while the binding is set on BoxContent. Only
            // Entry, Editor and SearchBar receive a binding; any other content stays unbound.
            if (this.Box.Content is Entry)
            {
                this.BoxContent.SetBinding(Entry.TextProperty, binding);
                return;
            }
            if (this.Box.Content is Editor)
            {
                this.BoxContent.SetBinding(Editor.TextProperty, binding);
                return;
            }
            if (this.Box.Content is SearchBar)
            {
                this.BoxContent.SetBinding(SearchBar.TextProperty, binding);
            }
        }
        /// <summary>
        /// Does nothing while HasErrors is true, so the focus colour cannot overwrite the error
        /// colour set by SetLayoutAspect.
        /// </summary>
        private void BoxContentFocused(object sender, FocusEventArgs e)
        {
            if (!this.HasErrors)
            {
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Boxed)
                {
                    this.UnderlineBox.IsVisible = false;
                    this.TextboxBorder.BorderColor = this.ContainerFocusedColor;
                }
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Underlined)
                {
                    this.UnderlineBox.IsVisible = true;
                    this.UnderlineBox.BackgroundColor = this.ContainerFocusedColor;
                }
            }
        }
        /// <summary>
        /// Mirrors the focused handler by restoring ContainerColor, and it also leaves any error
        /// colour untouched.
        /// </summary>
        private void BoxContentUnfocused(object sender, FocusEventArgs e)
        {
            if (!this.HasErrors)
            {
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Boxed)
                {
                    this.UnderlineBox.IsVisible = false;
                    this.TextboxBorder.BorderColor = this.ContainerColor;
                }
                if (this.ContainerType == DInputLayout.ContainerTypeEnum.Underlined)
                {
                    this.UnderlineBox.IsVisible = true;
                    this.UnderlineBox.BackgroundColor = this.ContainerColor;
                }
            }
        }
        private void DInputLayout_TextChanged(object sender, TextChangedEventArgs e)
        {
            // ContentText is set first and CheckInput runs next, so both are done before
            // subscribers receive the event.
            this.ContentText = this.BoxContent.Text;
            this.CheckInput();
            // Copying the delegate to a local before the null test stops a subscriber removed
            // between the test and the call from causing a null invocation.
            TextChangedDelegate textChanged = this.TextChanged;
            if (textChanged == null)
            {
                return;
            }
            textChanged(this, e);
        }
    }
}
