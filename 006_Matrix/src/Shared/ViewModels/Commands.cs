/*
 * Names of UI and platform actions, covering navigation, alerts, speech, file and folder work, key
 * handling and main-thread dispatch. Their values follow declaration order starting at zero.
 */
namespace Matrix.Shared.ViewModels
{
    public enum Commands
    {
        NavigationPush,
        NavigationPop,
        DisplayAlert,
        PopupNavigationPush,
        PopupNavigationPop,
        ReadTextToSpeech,
        ImageUpload,
        EmbeddedImageLoader,
        DBFolderCreator,
        CreateFolder,
        DeleteFolder,
        DeleteOrphanSets,
        BeginInvokeOnMainThread,
        GetDeviceInfoHash,
        GetPK,
        UninstallPK,
        GetUserKey,
        NavigationPushModal,
        ChangeLanguage,
        ActivateClipboard,
        UploadFile,
        TakeCameraPhoto,
        ClearContentManager,
    }
}
