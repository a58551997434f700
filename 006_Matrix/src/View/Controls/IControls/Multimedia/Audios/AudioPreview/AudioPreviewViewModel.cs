using System;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage;

using System.Collections.Generic;
using Autofac;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using System.Linq;
namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;

public class AudioPreviewViewModel : ListItemIControlViewModelBase<AudioPreviewConfiguration>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AudioPreviewViewModel"/> class.
    /// </summary>
    public AudioPreviewViewModel() : base(x => false, null, true) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="AudioPreviewViewModel"/> class.
    /// </summary>
    /// <param name="query">The query.</param>
    /// <param name="Includes">The includes</param>
    /// <param name="NoSetCurrent">If the current must be set</param>
    public AudioPreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
        : base(query, Includes, NoSetCurrent)
    { }

    /// <summary>
    /// Initializes a new instance of the <see cref="AudioPreviewViewModel"/> class.
    /// </summary>
    /// <param name="ViewModel">The view model.</param>
    public AudioPreviewViewModel(ViewModelBase<Content> ViewModel)
        : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

    /// <summary>
    /// Gets or sets the current i control helper.
    /// </summary>
    /// <value>
    /// The current i control helper.
    /// </value>
    public AudiosHelper CurrentIControlHelper
    {
        get { return _currentIControlHelper; }
        set
        {
            if (_currentIControlHelper == value)
                return;

            _currentIControlHelper = value;
            // Keeps the base helper reference in step with the typed one, which OnCurrentChange
            // reads through IControlHelperBase.
            IControlHelperBase = value;
        }
    }
    private AudiosHelper _currentIControlHelper;

    /// <summary>
    /// Gets or sets the source path of the ImageSourcePath.
    /// </summary>
    /// <value>
    /// The source path of the ImageSourcePath.
    /// </value>
    public string ImageSourcePath
    {
        get { return _imageSourcePath; }
        set
        {
            var oldValue = _imageSourcePath; 
            if (_imageSourcePath == value)
                return;

            _imageSourcePath = value; 
            // Passes the previous path along with the property name to the base change
            // notification.
            OnPropertyChanged(oldValue, nameof(ImageSourcePath));
        }
    }
    /// <summary>
    /// Default icon, shown until an item arrives; SetPictureSource falls back to the same path.
    /// </summary>
    private string _imageSourcePath = "IControlPreviews.Headphones_LightGray_100x100.png";

    #region Overrides
    /// <summary>
    /// Inizializza il Layout per la visualizzazione corrente
    /// </summary>
    public override void Init()
    {
        // Creates the shared AudiosHelper once; every audio preview then reuses the same instance
        // from the player service.
        if (AppViewModel.App.PlayerService.CurrentAudiosHelper == null)
            AppViewModel.App.PlayerService.CurrentAudiosHelper= new AudiosHelper();
        CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentAudiosHelper;
        // The helper is set before base.Init so base code reading IControlHelperBase finds it
        // already assigned.
        base.Init();
    }

    /// <summary>
    /// Messaggi di sottoscrizione globale
    /// </summary>
    public override void SubscribeToMessaging()
    {
        base.SubscribeToMessaging();
        MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetAudioPreviewCurrentValue", (s, args) => AutoSetCurrentValue(args));
        MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(this, "SelectAudio", (s, m) => SelectAudio(m));
    }

    /// <summary>
    /// Unsubscribe from messages
    /// </summary>
    public override void UnsubscribeFromMessaging()
    {
        base.UnsubscribeFromMessaging();
        MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "SelectAudio");
        MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetAudioPreviewCurrentValue");
    }

    /// <summary>
    /// Consente la selezione automatica di un elemento in base all'id dell'oggetto chiamante
    /// </summary>
    public override void AutoSetCurrentValue(object args)
    {
        // Controllo dati
        if (!(args is Dictionary<object, object> dic))
            return;

        // An empty dictionary carries no target ID, so nothing is set.
        if (!dic.Any())
            return;

        // Imposta tramite l'ID (Passato come key nel dizionario)
        if ((dynamic)dic.FirstOrDefault().Key == Current?.ID)
        {
            // Ottiene l'item da impostare
            dynamic item = dic.Values.First();
            // AssociatedItem feeds the bound label, so it is set on the UI thread; the icon path
            // is set right away on the caller's thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                CurrentValue.AssociatedItem = item;
                CurrentValue.IsAutoConfigurated = true;
            });
            SetPictureSource(item);
        }
    }

    /// <summary>
    /// Setta la giusta sorgente per l'immagine
    /// </summary>
    private void SetPictureSource(object item)
    {
        try
        {
            var defaultString = "IControlPreviews.Headphones_LightGray_100x100.png";
            // StorageFolder gets the folder icon, CrossFolderInfo the folder-up icon, anything
            // else including null the headphones icon.
            if (item is StorageFolder)
                defaultString = "AppImages.FolderBigN.png";
            else if (item is CrossFolderInfo)
                defaultString = "AppImages.FolderUpN.png";

            ImageSourcePath = defaultString;
        }
        catch (Exception)
        {
            ImageSourcePath = "IControlPreviews.Headphones_LightGray_100x100.png";
        }
    }

    /// <summary>
    /// Operazioni di sistema effettuate alla selezione dell'elemento visualizzato
    /// </summary>
    public override void OnCurrentChange(Content oldValue, Content newValue)
    {
        // Records the content type of the audio helper before the base handles the selection
        // change.
        IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
        base.OnCurrentChange(oldValue, newValue);
    }
    #endregion Overrides

    /// <summary>
    /// Gestisce il messaggio di selezione
    /// </summary>
    public void SelectAudio(string message)
    {
        // Both the message name and its payload must be "SelectAudio"; other payloads are ignored.
        if (message != "SelectAudio")
            return;

        // Controlla che il contenuto appartenga alla cella corrente
        if (Current == null || Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID)
            return;

        // Assegna la selezione
        object associatedItemValue = CurrentValue.AssociatedItem;
        // An item read back from JSON arrives as a JObject and is re-read as a plain object before
        // the helper gets it.
        if (associatedItemValue is JObject)
            associatedItemValue = JsonConvert.DeserializeObject<object>(associatedItemValue.ToString());

        CurrentIControlHelper.SelectFromPreview(associatedItemValue);
        // Stored after selecting so the helper knows which content made the last selection.
        CurrentIControlHelper.LastSelectedContentId = Current.ID;
    }
}
