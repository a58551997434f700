/*
 * Pairs a downloaded message's flags, index and UID with its saved .eml file path.
 */
namespace Matrix.Shared.Utility.EMailHelper
{
    public class MailSummary
    {
        public MessageInfo Info { get; set; }

        public string LocalPath { get; set; }
    }
}
