/*
 * A Grid that switches between a collapsed and an expanded size by animating its own bounds toward
 * one edge. After each animation it sets the final size through WidthRequest or HeightRequest.
 * Views assigned to CollapsedTemplate and ExpandedTemplate are copied into the CollapsedContent
 * and ExpandedContent hosts, and a SizeChanged handler shows one host or the other depending on
 * the current width. Expand is a toggle driven by a private flag, and ExpandCommand and
 * ShrinkCommand wrap Expand and Shrink for binding. ExpandedWidth or ExpandedHeight must be set
 * before expanding, because the distances moved come from them and the collapsed sizes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpandableLayout : Grid
	{
		/// <summary>
		/// Each template change is pushed straight into its content host, so a view assigned after
		/// construction still appears.
		/// </summary>
		public static readonly BindableProperty CollapsedTemplateProperty = BindableProperty.Create("CollapsedTemplate", typeof(Xamarin.Forms.View), typeof(ExpandableLayout), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((ExpandableLayout)bindable).CollapsedContent.Content = (Xamarin.Forms.View)newValue);

		public static readonly BindableProperty ExpandedTemplateProperty = BindableProperty.Create("ExpandedTemplate", typeof(Xamarin.Forms.View), typeof(ExpandableLayout), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((ExpandableLayout)bindable).ExpandedContent.Content = (Xamarin.Forms.View)newValue);

		/// <summary>
		/// Changing a collapsed size overwrites the matching size request at once, even while the
		/// control is expanded.
		/// </summary>
		public static readonly BindableProperty CollapsedWidthProperty = BindableProperty.Create("CollapsedWidth", typeof(double), typeof(ExpandableLayout), 75.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((ExpandableLayout)bindable).WidthRequest = (double)newValue);

		public static readonly BindableProperty CollapsedHeightProperty = BindableProperty.Create("CollapsedHeight", typeof(double), typeof(ExpandableLayout), 75.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((ExpandableLayout)bindable).HeightRequest = (double)newValue);
		/// <summary>
		/// Decides which branch Expand takes and is changed only by Expand, so setting IsExpanded
		/// from outside does not alter the next toggle.
		/// </summary>
		bool Expanded;

		public Xamarin.Forms.View CollapsedTemplate
		{
			get
			{
				return (Xamarin.Forms.View)this.GetValue(CollapsedTemplateProperty);
			}
			set
			{
				this.SetValue(CollapsedTemplateProperty, value);
			}
		}

		public Xamarin.Forms.View ExpandedTemplate
		{
			get
			{
				return (Xamarin.Forms.View)this.GetValue(ExpandedTemplateProperty);
			}
			set
			{
				this.SetValue(ExpandedTemplateProperty, value);
			}
		}

		public uint AnimationSpeed { get; set; } = 250;

		public double CollapsedWidth
		{
			get
			{
				return (double)this.GetValue(CollapsedWidthProperty);
			}
			set
			{
				this.SetValue(CollapsedWidthProperty, value);
			}
		}

		public double ExpandedWidth { get; set; }

		/// <summary>
		/// Recomputed at the start of every Expand call, so changing ExpandedWidth or
		/// CollapsedWidth between calls changes how far a collapse moves back.
		/// </summary>
		public double WidthExpansion { get; set; }

		public double CollapsedHeight
		{
			get
			{
				return (double)this.GetValue(CollapsedHeightProperty);
			}
			set
			{
				this.SetValue(CollapsedHeightProperty, value);
			}
		}
		public double ExpandedHeight { get; set; }

		public double HeightExpansion { get; set; }

		/// <summary>
		/// Set true when Expand starts and set false only when a collapse starts, so it stays true
		/// after an expansion finishes.
		/// </summary>
		public bool Expanding { get; set; }

		public bool IsExpanded { get; set; }

		/// <summary>
		/// Width threshold for the content swap: at or below it the collapsed content shows, above
		/// it the expanded content shows. The default of 0 leaves expanded content visible for
		/// any positive width.
		/// </summary>
		public double SwitchElementsSize { get; set; }

		public ExpandMode ExpandTo { get; set; }

		public ICommand ExpandCommand { get; set; }

		public ICommand ShrinkCommand { get; set; }

		/// <summary>
		/// Names the edge that grows; the opposite edge keeps its position during both expansion
		/// and collapse.
		/// </summary>
		public enum ExpandMode
		{
			Left,
			Right,
			Top,
			Bottom
		}

		public ExpandableLayout()
		{
			InitializeComponent();

			// These copy whatever the templates hold after InitializeComponent; later assignments
			// arrive through the property callbacks.
			CollapsedContent.Content = CollapsedTemplate;
			ExpandedContent.Content = ExpandedTemplate;

			HeightRequest = CollapsedHeight;
			WidthRequest = CollapsedWidth;

			ExpandCommand = new Command(Expand);
			ShrinkCommand = new Command((object ShrinkBy) => Shrink(ShrinkBy));
			// Runs on every size change, so the visible content follows the width.
			SizeChanged += SwitchElements;
		}

		public async void Expand()
		{
			Expanding = true;
			WidthExpansion = ExpandedWidth - CollapsedWidth;
			HeightExpansion = ExpandedHeight - CollapsedHeight;

			// The flag flips only after the await completes, so a call made while an animation is
			// running takes this same branch again.
			if (!Expanded)
			{
				#region Expansion
				switch (ExpandTo)
				{
					// The left edge moves left by the difference while the right edge stays fixed;
					// for example, at X 200 with widths 75 and 300, the difference is 225, so the
					// bounds become X -25 and width 300, and the right edge stays at 275.
					case ExpandMode.Left:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X - WidthExpansion, Bounds.Y, ExpandedWidth, Bounds.Height), AnimationSpeed, Easing.CubicOut)
						});
						// Setting the request after the animation stops the next layout pass from
						// returning the control to its old requested size.
						WidthRequest = ExpandedWidth;
						break;

					case ExpandMode.Right:
						var ltrTasks = new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y, Bounds.Width + WidthExpansion, Bounds.Height), AnimationSpeed, Easing.CubicOut)
						};
						await Task.WhenAll(ltrTasks);
						WidthRequest = ExpandedWidth;
						break;

					case ExpandMode.Top:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y - HeightExpansion, Bounds.Width, ExpandedHeight), AnimationSpeed, Easing.CubicOut)
						});
						HeightRequest = ExpandedHeight;
						break;

					case ExpandMode.Bottom:
						var ttbTasks = new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height + HeightExpansion), AnimationSpeed, Easing.CubicOut)
						};
						await Task.WhenAll(ttbTasks);
						HeightRequest = ExpandedHeight;
						break;
				}
				#endregion

				IsExpanded = true;
				Expanded = true;
			}
			else
			{
				#region Minimalization
				Expanding = false;
				switch (ExpandTo)
				{
					// Moves the left edge back to the right by the same difference, which restores
					// the right-anchored position.
					case ExpandMode.Left:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X + WidthExpansion, Bounds.Y, CollapsedWidth, Bounds.Height), AnimationSpeed, Easing.CubicOut)
						});
						WidthRequest = CollapsedWidth;
						break;

					case ExpandMode.Right:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y, CollapsedWidth, Bounds.Height), AnimationSpeed, Easing.CubicOut)
						});
						WidthRequest = CollapsedWidth;
						break;

					case ExpandMode.Top:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y + HeightExpansion, Bounds.Width, CollapsedHeight), AnimationSpeed, Easing.CubicOut)
						});
						HeightRequest = CollapsedHeight;
						break;

					case ExpandMode.Bottom:
						await Task.WhenAll(new List<Task>
						{
							this.LayoutTo (new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, CollapsedHeight), AnimationSpeed, Easing.CubicOut)
						});
						HeightRequest = CollapsedHeight;
						break;
				}
				#endregion

				IsExpanded = false;
				Expanded = false;
			}
		}

		/// <summary>
		/// ShrinkBy is the target width rather than an amount. For example, with Width 300 and
		/// ShrinkBy 100, shrinkBy is 200 and ShrinkedWidth is 100, so X moves right by 200 and the
		/// right edge stays put. The private Expanded flag is left unchanged.
		/// </summary>
		public async void Shrink (object ShrinkBy)
		{
			// Unboxes the parameter, so the command parameter must be a boxed double; an int or a
			// string throws InvalidCastException.
			double shrinkBy = Width - ((double)ShrinkBy);
			double ShrinkedWidth = Width - shrinkBy;

			await Task.WhenAll(new List<Task>
			{
				this.LayoutTo (new Rectangle(Bounds.X + shrinkBy, Bounds.Y, ShrinkedWidth, Bounds.Height), AnimationSpeed, Easing.CubicOut)
			});
			WidthRequest = ShrinkedWidth;
		}

		private async void SwitchElements (object sender, EventArgs e)
		{
			// For example, with SwitchElementsSize 100, a width of 75 shows the collapsed content
			// and a width of 300 shows the expanded content.
			if (Width > SwitchElementsSize)
			{
				ExpandedContent.IsVisible = true;
				CollapsedContent.IsVisible = false;
			}
			else
			{
				CollapsedContent.IsVisible = true;
				ExpandedContent.IsVisible = false;
			}
		}
	}
}
