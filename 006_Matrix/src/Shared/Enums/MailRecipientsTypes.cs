namespace Matrix.Shared.Enums
{
    /// <summary>
    /// Recipient kinds: direct recipients, Cc and Bcc, valued 0 to 2.
    /// </summary>
    public enum MailRecipientsTypes
    {
        Recipients,
        Cc,
        Bcc
    }
}
