/*
 * Seven mail folder kinds, valued from InboxEmailFolder (0) to ImportantEmailFolder (6).
 */
namespace Matrix.Shared.Enums
{
    public enum EmailFolders
    {
        InboxEmailFolder,
        SentEmailFolder,
        JunkEmailFolder,
        TrashEmailFolder,
        DraftsEmailFolder,
        FlaggedEmailFolder,
        ImportantEmailFolder,
    }
}
