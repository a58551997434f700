/*
 * Mail provider choice; None is value 0, and Other is the catch-all.
 */
namespace Matrix.Shared.Enums
{
    public enum MailProviderEnum
    {
        None,
        Google,
        Outlook,
        Other
    }
}
