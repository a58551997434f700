/*
 * Builds one child view per item of a bound list. Whenever ItemsSource is replaced, the layout
 * clears its children and inflates ItemTemplate once per item, setting each new view's
 * BindingContext to that item. Only replacing the ItemsSource value starts a rebuild, so
 * ItemTemplate must be set before ItemsSource for children to appear.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Matrix.View.Controls.SourceableLayouts
{
    public class SourceableFlexLayout : FlexLayout, ISourceableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                "ItemsSource",
                typeof(IList),
                typeof(SourceableFlexLayout),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => {
                    ((SourceableFlexLayout)bindable).SetSourceChildren();
                });

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                "ItemTemplate",
                typeof(DataTemplate),
                typeof(SourceableFlexLayout),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => {
                });

        public IList ItemsSource
        {
            get
            {
                return (IList)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }


        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        public SourceableFlexLayout()
        {
        }

        /// <summary>
        /// Returns true only when both properties are set and every item got a view. Children are
        /// cleared first, so a null source or template leaves the layout empty and returns false.
        /// Any exception, such as a template whose content is not a View, stops the loop; the views
        /// already added stay and false is returned.
        /// </summary>
        public bool SetSourceChildren()
        {
            bool ret = false;
            try
            {   
                this.Children.Clear();
                if (this.ItemsSource != null && this.ItemTemplate != null)
                {
                    foreach (object item in this.ItemsSource)
                    {
                        Xamarin.Forms.View content = this.ItemTemplate.CreateContent() as Xamarin.Forms.View;
                        content.BindingContext = item;
                        this.Children.Add(content);
                    }
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
