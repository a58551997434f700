/*
 * Stack-based twin of the flex layout's item builder: each item of ItemsSource becomes a view
 * inflated from ItemTemplate, with the item as its BindingContext. Here changing either property
 * rebuilds the children, so the two may be set in any order. While one is still null, the rebuild
 * just clears the layout.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Matrix.View.Controls.SourceableLayouts
{
    public class SourceableStackLayout : StackLayout, ISourceableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource",typeof(IList),typeof(SourceableStackLayout),
                null,BindingMode.OneWay,null,
                (bindable, oldValue, newValue) => 
                {
                    ((SourceableStackLayout)bindable).SetSourceChildren(); 
                });

        /// <summary>
        /// Rebuilding on template changes means that swapping the template recreates every child
        /// view from the current list.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate",typeof(DataTemplate),typeof(SourceableStackLayout),
                null,BindingMode.OneWay,null,
                (bindable, oldValue, newValue) => 
                {
                    ((SourceableStackLayout)bindable).SetSourceChildren();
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

        public SourceableStackLayout()
        {
        }

        /// <summary>
        /// With three items and a template, the loop adds three views and returns true. With a null
        /// source it returns false and leaves no children. An exception mid-loop keeps the views
        /// added so far and yields false.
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
