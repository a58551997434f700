/*
 * Arranges two panels in one stack so that one holds an expandable view at a set width or height
 * and the other fills the rest, and animates that view between a collapsed and an expanded size.
 * Assigning either template runs SetStartInit, which picks the orientation, the panel contents,
 * the size request and the layout options from ExpandTo and IsExpanded as they stand at that
 * moment. Expand, wired to ExpandCommand, moves both panels at once by the gap between the two
 * sizes, then commits the new size request and flips IsExpanded. IsExpanding and IsCollapsing
 * block a second toggle while one is running.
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
	public partial class SyncPanels : StackLayout
    {
        #region Delegates

        /// <summary>
        /// Same shape as EventHandler. ExpandingEvent is its only user and is raised with a null
        /// EventArgs, so handlers must not read e.
        /// </summary>
        public delegate void ExpandingDelegate(object sender, EventArgs e);

        #endregion Delegates

        #region Properties
        /// <summary>
        /// Working copy of IsExpanded used only inside Expand. It is loaded at the start of each
        /// call to choose between expanding and collapsing, and written back once the animation
        /// ends.
        /// </summary>
        bool expanded;
        /// <summary>
        /// True from just before ExpandingEvent fires until the expand animation has finished and
        /// the new size is committed; while it is set, Expand returns at once. It is publicly
        /// settable, so outside code that leaves it true stops every later toggle.
        /// </summary>
        public bool IsExpanding { get; set; }
        /// <summary>
        /// Collapse counterpart of IsExpanding. It is set for the length of the collapse animation
        /// and checked by the same guard at the top of Expand.
        /// </summary>
        public bool IsCollapsing { get; set; }

        /// <summary>
        /// Names the direction the expandable panel grows, not the edge it sits on. Left and Top
        /// put it in SecondPanel at the end of the stack, so it grows leftward or upward. Right and
        /// Bottom put it in FirstPanel at the start, so it grows rightward or downward.
        /// </summary>
        public enum ExpandMode
        {
            Left,
            Right,
            Top,
            Bottom,
        }

        /// <summary>
        /// Gets or sets to set the expanded side.
        /// </summary>
        public ExpandMode ExpandTo
        {
            get => (ExpandMode)GetValue(ExpandToProperty);
            set => SetValue(ExpandToProperty, value);
        }

        /// <summary>
        /// Default Right. The change callback is empty, so a new ExpandTo takes effect only when a
        /// template is assigned afterwards and SetStartInit runs again; set ExpandTo before the
        /// templates.
        /// </summary>
        public static readonly BindableProperty ExpandToProperty =
            BindableProperty.Create("ExpandTo", typeof(ExpandMode), typeof(SyncPanels), ExpandMode.Right, BindingMode.TwoWay, propertyChanged:(bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets size of the expanded panel.
        /// </summary>
        public double ExpandedSize
        {
            get => (double)GetValue(ExpandedSizeProperty);
            set => SetValue(ExpandedSizeProperty, value);
        }

        /// <summary>
        /// Default 300. It is the panel's size request when the control starts expanded and the
        /// target of the expand animation. Changing it resizes nothing until the next toggle or
        /// template assignment.
        /// </summary>
        public static readonly BindableProperty ExpandedSizeProperty =
            BindableProperty.Create("ExpandedSize", typeof(double), typeof(SyncPanels), 300.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets size of the collapsed panel.
        /// </summary>
        public double CollapsedSize
        {
            get => (double)GetValue(CollapsedSizeProperty);
            set => SetValue(CollapsedSizeProperty, value);
        }

        /// <summary>
        /// Default 75. It is the expandable panel's size request when collapsed and the target of
        /// the collapse animation. With the defaults, each toggle moves the panels 300 - 75 = 225
        /// units.
        /// </summary>
        public static readonly BindableProperty CollapsedSizeProperty =
            BindableProperty.Create("CollapsedSize", typeof(double), typeof(SyncPanels), 75.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets whether is expanded at start.
        /// </summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Default false. SetStartInit reads it for the starting layout and Expand reads it to pick
        /// a direction. Expand writes it after each animation, and the two-way mode pushes that
        /// change back to a bound source. Setting it directly changes no layout, because the
        /// callback is empty.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create("IsExpanded", typeof(bool), typeof(SyncPanels), false, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets animation duration.
        /// </summary>
        public uint AnimationSpeed
        {
            get => (uint)GetValue(AnimationSpeedProperty);
            set => SetValue(AnimationSpeedProperty, value);
        }

        /// <summary>
        /// Default 250. It is passed to every LayoutTo call as the animation length in
        /// milliseconds, for both panels and both directions.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty =
            BindableProperty.Create("AnimationSpeed", typeof(uint), typeof(SyncPanels), 250U, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets Extend animation easing.
        /// </summary>
        public Easing ExpandAnimationEasing
        {
            get => (Easing)GetValue(ExpandAnimationEasingProperty);
            set => SetValue(ExpandAnimationEasingProperty, value);
        }

        /// <summary>
        /// Default CubicInOut; applied to both panel animations when expanding.
        /// </summary>
        public static readonly BindableProperty ExpandAnimationEasingProperty =
            BindableProperty.Create("ExpandAnimationEasing", typeof(Easing), typeof(SyncPanels), Easing.CubicInOut, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets Retract animation easing.
        /// </summary>
        public Easing CollapseAnimationEasing
        {
            get => (Easing)GetValue(CollapseAnimationEasingProperty);
            set => SetValue(CollapseAnimationEasingProperty, value);
        }

        /// <summary>
        /// Default CubicInOut; applied to both panel animations when collapsing.
        /// </summary>
        public static readonly BindableProperty CollapseAnimationEasingProperty =
            BindableProperty.Create("CollapseAnimationEasing", typeof(Easing), typeof(SyncPanels), Easing.CubicInOut, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Gets or sets Expandable visual template.
        /// </summary>
        public Xamarin.Forms.View ExpandableTemplate
        {
            get => (Xamarin.Forms.View)GetValue(ExpandableTemplateProperty);
            set => SetValue(ExpandableTemplateProperty, value);
        }

        /// <summary>
        /// Each assignment reruns SetStartInit, so setting both templates lays the control out
        /// twice. After the first assignment, the other panel holds whatever the second template is
        /// at that moment, possibly null.
        /// </summary>
        public static readonly BindableProperty ExpandableTemplateProperty =
            BindableProperty.Create("ExpandableTemplate", typeof(Xamarin.Forms.View), typeof(SyncPanels), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
                ((SyncPanels)bindable).SetStartInit();
            });

        /// <summary>
        /// Gets or sets Retractable visual template.
        /// </summary>
        public Xamarin.Forms.View RetractableTemplate
        {
            get => (Xamarin.Forms.View)GetValue(RetractableTemplateProperty);
            set => SetValue(RetractableTemplateProperty, value);
        }

        /// <summary>
        /// Goes into the panel that fills the remaining space. Assigning it also reruns
        /// SetStartInit.
        /// </summary>
        public static readonly BindableProperty RetractableTemplateProperty =
            BindableProperty.Create("RetractableTemplate", typeof(Xamarin.Forms.View), typeof(SyncPanels), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
                ((SyncPanels)bindable).SetStartInit();
            });

        /// <summary>
        /// Gets or sets the command that expands or retracts the control.
        /// </summary>
        public ICommand ExpandCommand { get; set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncPanels"/> class.
        /// </summary> 
        public SyncPanels()
        {
            // Creates FirstPanel and SecondPanel from the markup; SetStartInit and Expand both
            // drive these two panels.
            InitializeComponent();

            // ExpandCommand is a plain property, not bindable, so replacing it after construction
            // cuts the link to Expand. The command has no CanExecute, so it always reports
            // executable and relies on the guard in Expand to ignore repeats.
            ExpandCommand = new Command(Expand);
        }

        /// <summary>
        /// Rebuilds the starting layout from scratch on each call: orientation, which panel holds
        /// which template, the expandable panel's width or height request, the layout options of
        /// both panels, and then the overlap margins. It does not animate. Expand never changes
        /// layout options, so the options set here stay in force after toggles.
        /// </summary>
        public void SetStartInit()
        {
            #region Check Expanded / Retracted

            // The two switches differ only in using ExpandedSize or CollapsedSize for the request,
            // plus FirstPanel's vertical option in the Bottom case. A change to one case usually
            // belongs in its twin as well.
            if (IsExpanded)
            {
                // Example: with the defaults and ExpandTo Right, the expandable view lands in
                // FirstPanel with WidthRequest 300 and Start alignment, and the retractable view
                // fills the rest.
                switch (ExpandTo)
                {
                    // The expandable view goes in SecondPanel, pinned to the end; FillAndExpand
                    // lets FirstPanel take the remaining width.
                    case ExpandMode.Left:

                        Orientation = StackOrientation.Horizontal;

                        FirstPanel.Content = RetractableTemplate;
                        SecondPanel.Content = ExpandableTemplate;

                        SecondPanel.WidthRequest = ExpandedSize;

                        SecondPanel.HorizontalOptions = LayoutOptions.End;
                        FirstPanel.HorizontalOptions = LayoutOptions.FillAndExpand;

                        break;
                    case ExpandMode.Right:

                        Orientation = StackOrientation.Horizontal;

                        FirstPanel.Content = ExpandableTemplate;
                        SecondPanel.Content = RetractableTemplate;

                        FirstPanel.WidthRequest = ExpandedSize;

                        FirstPanel.HorizontalOptions = LayoutOptions.Start;
                        SecondPanel.HorizontalOptions = LayoutOptions.FillAndExpand;

                        break;
                    case ExpandMode.Top:

                        Orientation = StackOrientation.Vertical;

                        FirstPanel.Content = RetractableTemplate;
                        SecondPanel.Content = ExpandableTemplate;

                        SecondPanel.HeightRequest = ExpandedSize;

                        SecondPanel.VerticalOptions = LayoutOptions.Start;
                        FirstPanel.VerticalOptions = LayoutOptions.FillAndExpand;

                        break;
                    case ExpandMode.Bottom:

                        Orientation = StackOrientation.Vertical;

                        FirstPanel.Content = ExpandableTemplate;
                        SecondPanel.Content = RetractableTemplate;

                        FirstPanel.HeightRequest = ExpandedSize;

                        SecondPanel.VerticalOptions = LayoutOptions.FillAndExpand;
                        FirstPanel.VerticalOptions = LayoutOptions.Start;

                        break;
                }
            }
            else
            {
                switch (ExpandTo)
                {
                    // Same arrangement as the expanded Left case, but with the collapsed width (75
                    // by default).
                    case ExpandMode.Left:

                        Orientation = StackOrientation.Horizontal;

                        FirstPanel.Content = RetractableTemplate;
                        SecondPanel.Content = ExpandableTemplate;

                        SecondPanel.WidthRequest = CollapsedSize;

                        SecondPanel.HorizontalOptions = LayoutOptions.End;
                        FirstPanel.HorizontalOptions = LayoutOptions.FillAndExpand;

                        break;
                    case ExpandMode.Right:

                        Orientation = StackOrientation.Horizontal;

                        FirstPanel.Content = ExpandableTemplate;
                        SecondPanel.Content = RetractableTemplate;

                        FirstPanel.WidthRequest = CollapsedSize;

                        FirstPanel.HorizontalOptions = LayoutOptions.Start;
                        SecondPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
                        
                        break;
                    case ExpandMode.Top:

                        Orientation = StackOrientation.Vertical;

                        FirstPanel.Content = RetractableTemplate;
                        SecondPanel.Content = ExpandableTemplate;

                        SecondPanel.HeightRequest = CollapsedSize;

                        SecondPanel.VerticalOptions = LayoutOptions.Start;
                        FirstPanel.VerticalOptions = LayoutOptions.FillAndExpand;

                        break;
                    case ExpandMode.Bottom:

                        Orientation = StackOrientation.Vertical;

                        FirstPanel.Content = ExpandableTemplate;
                        SecondPanel.Content = RetractableTemplate;

                        FirstPanel.HeightRequest = CollapsedSize;

                        FirstPanel.VerticalOptions = LayoutOptions.End;
                        SecondPanel.VerticalOptions = LayoutOptions.FillAndExpand;

                        break;
                }
            }

            #endregion Check Expanded / Retracted

            // Negative margins on the facing edges pull the two panels 3 units into each other
            // along the stack axis, while the other edges stay at zero. StackOrientation has only
            // these two values, so one case always applies.
            switch (Orientation)
            {
                case StackOrientation.Vertical:
                    FirstPanel.Margin = new Thickness(0, 0, 0, -3);
                    SecondPanel.Margin = new Thickness(0, -3, 0, 0);
                    break;
                case StackOrientation.Horizontal:
                    FirstPanel.Margin = new Thickness(0, 0, -3, 0);
                    SecondPanel.Margin = new Thickness(-3, 0, 0, 0);
                    break;
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Expands or Retracts the control.
        /// </summary> 
        public async void Expand()
        {
            // IsExpanded changes only after both animations finish. A call made while an animation
            // is running is therefore ignored.
            if (IsExpanding || IsCollapsing)
                return;

            // Snapshot of IsExpanded that decides the branch below. A binding that changes
            // IsExpanded between toggles therefore decides which way the next toggle goes.
            expanded = IsExpanded;

            // Distance each panel moves: 300 - 75 = 225 with the defaults. If CollapsedSize
            // exceeds ExpandedSize, the value is negative and every offset below runs the other
            // way.
            var diffSize = ExpandedSize - CollapsedSize;

            // Each case animates from the panels' current Bounds rather than from the size
            // properties. The starting point is wherever the last layout pass or animation left
            // the panels.
            switch (ExpandTo)
            {
                case ExpandMode.Left:
                    // Left: the expandable SecondPanel sits at the end and grows leftward.
                    // Example, ignoring margins: a control 1000 wide has collapsed panels at 0–925
                    // and 925–1000. Expanding leaves FirstPanel 700 wide and moves SecondPanel to
                    // X 700 with width 300.
                    if (!expanded)
                    {
                        IsExpanding = true;

                        // Raised synchronously after IsExpanding is set and before the animation
                        // starts. A handler therefore sees the flag set, and any Expand it calls
                        // is ignored. Collapsing raises nothing.
                        ExpandingEvent?.Invoke(this, null);

                        // Both LayoutTo calls start together with the same speed and easing, so
                        // the shared edge moves as one. FirstPanel keeps its X and only narrows.
                        var expandingTasksCollectionHOR1 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width - diffSize, FirstPanel.Bounds.Height), AnimationSpeed, ExpandAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(
                                SecondPanel.Bounds.X - diffSize, SecondPanel.Bounds.Y, ExpandedSize, SecondPanel.Bounds.Height), AnimationSpeed, ExpandAnimationEasing)
                        };

                        // Expand is async void, so ExpandCommand returns at this await while the
                        // animation continues, and callers cannot await the toggle.
                        await Task.WhenAll(expandingTasksCollectionHOR1);

                        // LayoutTo only moves the current bounds, and the next layout pass sizes
                        // panels from their requests. Without this line the panel would snap back
                        // to its old width.
                        SecondPanel.WidthRequest = ExpandedSize;

                        // SetStartInit is not rerun here, because the IsExpanded callback is
                        // empty; the panels keep the layout options they were given at start.
                        IsExpanded = true;

                        expanded = true;

                        // Cleared last, so Expand stays blocked until both the size request and
                        // IsExpanded are in place.
                        IsExpanding = false;
                    }

                    else
                    {
                        // Reverse of the expand branch: FirstPanel widens by diffSize, and
                        // SecondPanel shifts right by the same amount to the collapsed width. In
                        // the example, the 700 edge returns to 925.
                        IsCollapsing = true;

                        var retractingTasksCollectionHOR1 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width + diffSize, FirstPanel.Bounds.Height), AnimationSpeed, CollapseAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(
                                SecondPanel.Bounds.X + diffSize, SecondPanel.Bounds.Y, CollapsedSize, SecondPanel.Bounds.Height), AnimationSpeed, CollapseAnimationEasing)
                        };

                        await Task.WhenAll(retractingTasksCollectionHOR1);

                        // As in the expand branch, this fixes the collapsed width so later layout
                        // passes keep it.
                        SecondPanel.WidthRequest = CollapsedSize;

                        IsExpanded = false;

                        expanded = false;

                        IsCollapsing = false;
                    }

                    break;

                case ExpandMode.Right:
                    // Right: the expandable FirstPanel sits at the start and grows rightward. Its
                    // width is set outright to ExpandedSize, while SecondPanel moves right and
                    // narrows by diffSize. With the defaults, FirstPanel goes from 75 to 300 and
                    // SecondPanel's X goes from 75 to 300.
                    if (!expanded)
                    {
                        IsExpanding = true;

                        ExpandingEvent?.Invoke(this, null);

                        var expandingTasksCollectionHOR2 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, ExpandedSize, FirstPanel.Bounds.Height), AnimationSpeed, ExpandAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(SecondPanel.Bounds.X + diffSize,
                                SecondPanel.Bounds.Y, SecondPanel.Bounds.Width - diffSize, SecondPanel.Bounds.Height),
                                AnimationSpeed, ExpandAnimationEasing)
                        };

                        await Task.WhenAll(expandingTasksCollectionHOR2);

                        // The request goes on FirstPanel here, because in Right mode that panel
                        // holds the expandable view.
                        FirstPanel.WidthRequest = ExpandedSize;

                        IsExpanded = true;

                        expanded = true;

                        IsExpanding = false;
                    }

                    else
                    {
                        // FirstPanel shrinks straight to CollapsedSize while SecondPanel moves
                        // left and widens by diffSize, undoing the expand step.
                        IsCollapsing = true;

                        var retractingTasksCollectionHOR2 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, CollapsedSize, FirstPanel.Bounds.Height), AnimationSpeed, CollapseAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(SecondPanel.Bounds.X - diffSize,
                                SecondPanel.Bounds.Y, SecondPanel.Bounds.Width + diffSize, SecondPanel.Bounds.Height),
                                AnimationSpeed, CollapseAnimationEasing)
                        };

                        await Task.WhenAll(retractingTasksCollectionHOR2);

                        FirstPanel.WidthRequest = CollapsedSize;

                        IsExpanded = false;

                        expanded = false;

                        IsCollapsing = false;
                    }

                    break;
                case ExpandMode.Top:
                    // Top: a vertical stack with the expandable SecondPanel below. It grows
                    // upward, its Y rising by diffSize while FirstPanel loses that much height.
                    // Example: in an 800-tall control, the collapsed edge at 725 moves to 500,
                    // leaving SecondPanel 300 tall.
                    if (!expanded)
                    {
                        IsExpanding = true;

                        ExpandingEvent?.Invoke(this, null);

                        var expandingTasksCollectionVER1 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width, FirstPanel.Bounds.Height - diffSize), AnimationSpeed, ExpandAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(
                                SecondPanel.Bounds.X, SecondPanel.Bounds.Y - diffSize, SecondPanel.Bounds.Width, ExpandedSize),
                                AnimationSpeed, ExpandAnimationEasing)
                        };

                        await Task.WhenAll(expandingTasksCollectionVER1);

                        // Uses a height request rather than a width request, since Top and Bottom
                        // stack vertically.
                        SecondPanel.HeightRequest = ExpandedSize;

                        IsExpanded = true;

                        expanded = true;

                        IsExpanding = false;
                    }

                    else
                    {
                        // FirstPanel regains diffSize of height, and SecondPanel's Y drops by the
                        // same amount as it shrinks to the collapsed height.
                        IsCollapsing = true;

                        var retractingTasksCollectionVER1 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width, FirstPanel.Bounds.Height + diffSize), AnimationSpeed, CollapseAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(SecondPanel.Bounds.X,
                                SecondPanel.Bounds.Y + diffSize, SecondPanel.Bounds.Width, CollapsedSize),
                                AnimationSpeed, CollapseAnimationEasing)
                        };

                        await Task.WhenAll(retractingTasksCollectionVER1);

                        SecondPanel.HeightRequest = CollapsedSize;

                        IsExpanded = false;

                        expanded = false;

                        IsCollapsing = false;
                    }

                    break;
                case ExpandMode.Bottom:
                    // Bottom: the expandable FirstPanel sits on top and grows downward to
                    // ExpandedSize. Meanwhile, SecondPanel's top edge moves down by diffSize and
                    // the panel shortens by the same amount.
                    if (!expanded)
                    {
                        IsExpanding = true;

                        ExpandingEvent?.Invoke(this, null);

                        var expandingTasksCollectionVER2 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width, ExpandedSize),
                                AnimationSpeed, ExpandAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(
                                SecondPanel.Bounds.X, SecondPanel.Bounds.Y + diffSize, SecondPanel.Bounds.Width, SecondPanel.Bounds.Height - diffSize),
                                AnimationSpeed, ExpandAnimationEasing)
                        };

                        await Task.WhenAll(expandingTasksCollectionVER2);

                        // Commits the expanded height on FirstPanel so the next layout pass keeps
                        // it.
                        FirstPanel.HeightRequest = ExpandedSize;

                        IsExpanded = true;

                        expanded = true;

                        IsExpanding = false;
                    }

                    else
                    {
                        // FirstPanel shrinks to CollapsedSize while SecondPanel moves up and grows
                        // by diffSize.
                        IsCollapsing = true;

                        var retractingTasksCollectionVER2 = new List<Task>
                        {
                            FirstPanel.LayoutTo(new Rectangle(
                                FirstPanel.Bounds.X, FirstPanel.Bounds.Y, FirstPanel.Bounds.Width, CollapsedSize),
                                AnimationSpeed, CollapseAnimationEasing),
                            SecondPanel.LayoutTo(new Rectangle(
                                SecondPanel.Bounds.X, SecondPanel.Bounds.Y-diffSize, SecondPanel.Bounds.Width, SecondPanel.Bounds.Height + diffSize),
                                AnimationSpeed, CollapseAnimationEasing)
                        };

                        await Task.WhenAll(retractingTasksCollectionVER2);

                        FirstPanel.HeightRequest = CollapsedSize;

                        IsExpanded = false;

                        expanded = false;

                        IsCollapsing = false;
                    }

                    break;
            }
        }

        /// <summary>
        /// Raised only at the start of an expansion, never on collapse, with this control as sender
        /// and null arguments.
        /// </summary>
        public event ExpandingDelegate ExpandingEvent;

        #endregion Methods
    }
}
