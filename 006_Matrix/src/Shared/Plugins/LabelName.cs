/*
 * Names come in pairs, each item's name followed by its Description key. With no explicit values,
 * the members are numbered 0 to 21 in order, so inserting one in the middle shifts every later
 * member's number.
 */
namespace Matrix.Shared.Plugins
{
    /// <summary>
    /// The resource keys of the default plugin work items' names and descriptions.
    /// </summary>
    public enum LabelName
    {
        DisplayFavorite,
        DisplayFavoriteDescription,
        DisplayPdf,
        DisplayPdfDescription,
        DisplayTextDocument,
        DisplayTextDocumentDescription,
        OpenEmail,
        OpenEmailDescription,
        SelectAudio,
        SelectAudioDescription,
        SelectCallContactHint,
        SelectCallContactHintDescription,
        SelectContact,
        SelectContactDescription,
        SelectLoggedCall,
        SelectLoggedCallDescription,
        SelectPicture,
        SelectPictureDescription,
        SelectVideo,
        SelectVideoDescription,
        WritePhrase,
        WritePhraseDescription
    }
}
