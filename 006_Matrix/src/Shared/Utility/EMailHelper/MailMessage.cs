/*
 * Wraps a parsed MimeMessage together with its local file path, read state, server UID and source
 * folder, and exposes subject, sender, bodies and date as read-only facade properties. Two
 * instances are equal when their path and all of these facade values match.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
using Newtonsoft.Json;
using System;

namespace Matrix.Shared.Utility.EmailHelper
{
    public class MailMessage
    {
        public int Index { get; set; }

        /// <summary>
        /// True means the message still needs reading; the one-argument constructor sets it to
        /// true.
        /// </summary>
        public bool ToRead { get; set; }

        public string MessagePath { get; set; }

        #region Facade

        /// <summary>
        /// Subject alone copes with a missing MimeMessage by returning a fixed text; the other
        /// facade properties read through it directly.
        /// </summary>
        public string Subject
        {
            get
            {
                if (this.MimeMessage == null)
                {
                    return ("message is null");
                }
                return this.MimeMessage.Subject;
            }
        }

        public InternetAddressList From
        {
            get
            {
                return this.MimeMessage.From;
            }
        }

        public string TextBody
        {
            get
            {
                return this.MimeMessage.TextBody;
            }
        }

        public string HTMLBody
        {
            get
            {
                return this.MimeMessage.HtmlBody;
            }
        }

        public DateTimeOffset Date
        {
            get
            {
                return this.MimeMessage.Date;
            }
        }

        #endregion

        /// <summary>
        /// Server UID, valid only within Folder; SignAsRead and SignAsDeleted pass it to SetFlags.
        /// </summary>
        public MailKit.UniqueId uid { get; set; }

        // The folder the message was downloaded from, where its uid belongs.
        public FolderAttributes Folder { get; set; }

        // Its parts' content streams cannot be written as JSON; the facade above carries what a
        // list item shows.
        [JsonIgnore]
        public MimeMessage MimeMessage { get; }

        public MailMessage(MimeMessage mimeMessage)
        {
            this.MimeMessage = mimeMessage;
            ToRead = true;
        }

        public MailMessage(MimeMessage mimeMessage, bool toRead)
        {
            this.MimeMessage = mimeMessage;
            this.ToRead = toRead;
        }

        /// <summary>
        /// SignAsRead and SignAsDeleted act only on messages whose path set here is non-empty.
        /// </summary>
        public MailMessage(MimeMessage mimeMessage, bool toRead, string messagePath)
        {
            this.MimeMessage = mimeMessage;
            this.ToRead = toRead;
            this.MessagePath = messagePath;
        }

        /// <summary>
        /// Compares path, subject, sender list, both bodies and date; the sender lists are compared
        /// with InternetAddressList.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as MailMessage;

            if (other != null)
            {
                if ((this.MessagePath == other.MessagePath) &&
                    (this.Subject == other.Subject) &&
                    (this.From.Equals(other.From)) &&
                    (this.TextBody == other.TextBody) &&
                    (this.HTMLBody == other.HTMLBody) &&
                    (this.Date == other.Date))
                {
                    return true;
                }
                return false;
            }
            else
            {
                return false;

            }

        }

        /// <summary>
        /// Delegates to the wrapped MimeMessage, writing it to a file at path.
        /// </summary>
        public void WriteTo(string path)
        {
            this.MimeMessage.WriteTo(path);
        }
    }
}
