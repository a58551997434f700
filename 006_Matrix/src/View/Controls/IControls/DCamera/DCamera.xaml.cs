/*
 * A Xamarin.Forms grid control that exposes camera photo settings as bindable properties. Its
 * EditorIControl attribute ties it to an editor page, a configuration type and a view model.
 * Construction loads the XAML and, for the default Player source, points ImageFolderPath at a
 * "Matrix" subfolder of the user's pictures folder, and any later switch back to Player repeats
 * that. Changes to ImageFilePath surface as the ImageFilePathChanged event. Dispose releases, in
 * order, the handlers, the bindings, a DCameraViewModel context and the platform renderer.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Resources;
using Matrix.Shared.Utility;
using Matrix.View.Controls.IControls.DCamera;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.DCamera
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Consente di visualizzare lo stream che arriva dalla fotocamera e acquisire foto")]
    [Description("us-US", "Shows camera streaming and captures photos")]
    [EditorIControl(typeof(DCameraEditor), typeof(DCameraConfiguration), typeof(DCameraViewModel))]
    public partial class DCamera : Grid, IControl, IDisposable, IPlayerIControl, IRenderedControl
    {
        /// <summary>
        /// Kept so Dispose can call CustomDispose on the platform renderer and drop the reference;
        /// it stays null until something assigns it.
        /// </summary>
        public IControlPlatformRenderer LastPlatformRendererInstance { get; set; }
        /// <summary>
        /// Raised by the ImageFilePath change callback with this control as sender and null event
        /// args, so handlers must not read the args.
        /// </summary>
        public event EventHandler ImageFilePathChanged;

        /// <summary>
        /// Runs only when the value actually changes, so the default Player never triggers it.
        /// The constructor sets ImageFolderPath for the default Player source. The
        /// join turns a pictures folder "C:\Pics" into "C:\Pics\Matrix".
        /// </summary>
        public static readonly BindableProperty PhotoSourceProperty =
            BindableProperty.Create(
                propertyName: "PhotoSource",
                returnType: typeof(PhotoSourceEnum),
                declaringType: typeof(DCamera),
                defaultValue: PhotoSourceEnum.Player,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    { if (((DCamera)bindable).PhotoSource == PhotoSourceEnum.Player) ((DCamera)bindable).ImageFolderPath = System.IO.Path.Combine(userImagesPath, "Matrix"); }
            );
        public PhotoSourceEnum PhotoSource
        {
            get { return (PhotoSourceEnum)GetValue(PhotoSourceProperty); }
            set { SetValue(PhotoSourceProperty, value); }
        }

        /// <summary>
        /// Empty by default; the constructor and the PhotoSource callback overwrite it whenever the
        /// source is Player, and because the binding is two-way those writes also reach a bound
        /// source.
        /// </summary>
        public static readonly BindableProperty ImageFolderPathProperty =
            BindableProperty.Create(
                propertyName: "ImageFolderPath",
                returnType: typeof(string),
                declaringType: typeof(DCamera),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay
            );
        public string ImageFolderPath
        {
            get { return (string)GetValue(ImageFolderPathProperty); }
            set { SetValue(ImageFolderPathProperty, value); }
        }

        /// <summary>
        /// The callback fires only when the stored string differs, so setting the same path twice
        /// raises ImageFilePathChanged once.
        /// </summary>
        public static readonly BindableProperty ImageFilePathProperty =
            BindableProperty.Create(
                propertyName: "ImageFilePath",
                returnType: typeof(string),
                declaringType: typeof(DCamera),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    { ((DCamera)bindable).ImageFilePathChanged?.Invoke((DCamera)bindable, null); }
            );
        public string ImageFilePath
        {
            get { return (string)GetValue(ImageFilePathProperty); }
            set { SetValue(ImageFilePathProperty, value); }
        }

        /// <summary>
        /// OneWayToSource: the control's own value flows out to the bound source and source changes
        /// never flow back in, so it stays false unless code here or elsewhere sets it.
        /// </summary>
        public static readonly BindableProperty IsCameraPresentProperty =
            BindableProperty.Create(
                propertyName: "IsCameraPresent",
                returnType: typeof(bool),
                declaringType: typeof(DCamera),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWayToSource
            );
        public bool IsCameraPresent
        {
            get { return (bool)GetValue(IsCameraPresentProperty); }
            set { SetValue(IsCameraPresentProperty, value); }
        }

        #region Binders
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object Value { get; set; }
        public object ControlImage { get; set; }
        /// <summary>
        /// Context and the explicit IPlayerIControl.BindingContext both read and write the grid's
        /// own BindingContext, so setting either replaces the view model that Dispose later looks
        /// for.
        /// </summary>
        public object Context { get { return BindingContext; } set { BindingContext = value; } }
        object IPlayerIControl.BindingContext { get { return BindingContext; } set { BindingContext = value; } }
        #endregion

        public DCamera()
        {
            InitializeComponent();
            if (PhotoSource == PhotoSourceEnum.Player) ImageFolderPath = System.IO.Path.Combine(userImagesPath, "Matrix");
            // Started without awaiting; its body is empty, so it completes at once.
            InitAsync();
        }

        public void Dispose()
        {
            // Setting the event field to null drops every subscriber, so the control no longer
            // holds their handlers.
            ImageFilePathChanged = null;

            // Bindings are detached before the view model is disposed, so these properties stop
            // exchanging values with it first.
            RemoveBinding(PhotoSourceProperty);
            RemoveBinding(ImageFolderPathProperty);
            RemoveBinding(ImageFilePathProperty);
            RemoveBinding(ImageFilePathProperty);

            // Only a DCameraViewModel context is disposed; any other BindingContext is left
            // untouched.
            var vm = BindingContext as DCameraViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }

            // The reference is cleared after CustomDispose, so a second Dispose call skips the
            // renderer.
            if (LastPlatformRendererInstance != null) { LastPlatformRendererInstance.CustomDispose(); LastPlatformRendererInstance = null; }
        }

        /// <summary>
        /// Explicit no-op: focusing through IControl does nothing for this control.
        /// </summary>
        void IControl.Focus() { }

        /// <summary>
        /// Read once when the type is initialised; the constructor and the PhotoSource callback
        /// both join it with "Matrix".
        /// </summary>
        static string userImagesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public async Task InitAsync() { }

        /// <summary>
        /// Player makes the control choose its own pictures-based folder; Editor leaves
        /// ImageFolderPath at whatever is set or bound.
        /// </summary>
        public enum PhotoSourceEnum
        {
            Editor,
            Player
        }
    }
}
