/*
 * A Frame that shows a header view and can widen to reveal a second content view, or show both in
 * a fixed opened area. The two template properties place their views into the ContentH and
 * ContentT hosts as they change, and setting ContentTemplate also calls SetMode. MouseEnter and
 * MouseExit animate the width and the fade only while IsOpened is false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPathLayout : Frame
    {
        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(Xamarin.Forms.View), typeof(DPathLayout), null, BindingMode.OneWay, null, (bindable, value, newValue) => ((DPathLayout)bindable).ContentH.Content = (Xamarin.Forms.View)newValue);

        public Xamarin.Forms.View HeaderTemplate
        {
            get => (Xamarin.Forms.View)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// SetMode runs only from this handler, so IsOpened and HeaderTemplate must already be set
        /// when ContentTemplate is assigned for the opened layout to show both views.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(Xamarin.Forms.View), typeof(DPathLayout), null, BindingMode.OneWay, null, (bindable, value, newValue) =>
            {
                ((DPathLayout)bindable).ContentT.Content = (Xamarin.Forms.View)newValue;
                ((DPathLayout)bindable).SetMode();
            });

        public Xamarin.Forms.View ContentTemplate
        {
            get => (Xamarin.Forms.View)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public static readonly BindableProperty IsOpenedProperty = BindableProperty.Create("IsOpened", typeof(bool), typeof(DPathLayout), false, BindingMode.OneWay, null, (bindable, value, newValue) =>
        {

        }, null, null);

        public bool IsOpened
        {
            get => (bool)GetValue(IsOpenedProperty);
            set => SetValue(IsOpenedProperty, value);
        }

        /// <summary>
        /// Durations in milliseconds: time1 for the width change, time2 for the fade.
        /// </summary>
        uint time1 = 200;
        uint time2 = 150;

        public DPathLayout()
        {
            InitializeComponent();
        }

        public async void MouseEnter()
        {
            if (!IsOpened)
            {
                List<Task> tasks = new List<Task>();
                // The target width is the header width plus the content width, for example 40 +
                // 160 = 200, while X, Y and height stay the same.
                tasks.Add(this.LayoutTo(new Rectangle(Bounds.X, Bounds.Y, ContentH.Bounds.Width + ContentT.Bounds.Width, Bounds.Height), time1, Easing.CubicOut));
                await Task.WhenAll(tasks);
                // ContentT is shown only after the widening ends, and then faded in to full
                // opacity.
                ContentT.IsVisible = true;
                await ContentT.FadeTo(1, time2);
            }
        }

        public async void MouseExit()
        {
            if (!IsOpened)
            {
                // This reverses MouseEnter: the content fades out and is hidden before the frame
                // shrinks back to the header width alone.
                await ContentT.FadeTo(0, time2);
                ContentT.IsVisible = false;
                List<Task> tasks = new List<Task>();
                tasks.Add(this.LayoutTo(new Rectangle(Bounds.X, Bounds.Y, ContentH.Bounds.Width, Bounds.Height), time1, Easing.CubicOut));
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// When opened, both views move into the opened hosts, the opened container replaces the
        /// dynamic one, and the dynamic hosts are emptied; otherwise nothing changes.
        /// </summary>
        public void SetMode()
        {
            if (IsOpened)
            {
                ContentHOpened.Content = HeaderTemplate;
                ContentTOpened.Content = ContentTemplate;
                OpenedContents.IsVisible = true;
                DynamicContents.IsVisible = false;
                ContentH.Content = null;
                ContentT.Content = null;
            }
        }
    }
}
