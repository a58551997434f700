/*
 * Reads saved MIME email files from disk with MimeKit, builds new, reply and forward messages, and
 * sends a message over SMTP with MailKit. The loading and creating methods catch exceptions and
 * signal failure by returning null, while sending lets errors reach the awaiting caller. A message
 * built by CreateEmailMessage, PrepareEmailToReply or PrepareEmailToForward can be passed to
 * SendEmailMessageAsync with host, port and credentials; the class keeps no state, so calls need
 * no set order.
 */
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix
{
    /// <summary>
    /// Provides methods to load saved emails and send emails via SMTP. 
    /// </summary>
    public class EmailsManager
    {
        #region Construtor
        public EmailsManager()
        { }

        /// <summary>
        /// Gets all emails saved in a folder.
        /// </summary>
        public List<string> GetMailFiles(string folderPath)
        {
            // Only files directly inside the folder are listed, whatever their extension; any
            // failure, such as a missing folder, yields null rather than an empty list.
            try
            {
                return Directory.GetFiles(folderPath).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads a saved email with all the content (attachments).
        /// </summary>
        /// <param name="mailFile">Path of the saved email file.</param>
        public MimeMessage LoadMailMessage(string mailFile)
        {
            try
            {
                // Any open or parse failure returns null instead of throwing.
                using (FileStream stream = File.Open(mailFile, FileMode.Open, FileAccess.Read))
                {
                    var mimeMessage = MimeMessage.Load(stream);
                    return mimeMessage;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads saved emails with all the content (attachments).
        /// </summary>
        /// <param name="mailFiles">Paths of the saved email files.</param>
        public List<MimeMessage> LoadMailMessages(IEnumerable<string> mailFiles)
        {
            // The list is created only when the first file loads, so the result is null both for
            // empty input and when every file fails; failing files are skipped silently.
            List<MimeMessage> mimeMessages = null;
            foreach (var item in mailFiles)
            {
                try
                {
                    using (FileStream stream = File.Open(item, FileMode.Open, FileAccess.Read))
                    {
                        var mimeMessage = MimeMessage.Load(stream);
                        if (mimeMessages == null)
                            mimeMessages = new List<MimeMessage>();

                        mimeMessages.Add(mimeMessage);
                    }
                }
                catch (Exception)
                {

                }
            }
            return mimeMessages;
        }


        public MimeMessage CreateEmailMessage(string from, IEnumerable<string> to, string subject = "", string body = "", IEnumerable<string> ccAddresses = null, IEnumerable<string> bccAddresses = null, List<MimeEntity> attachmentsMimePart = null)
        {
            // With no sender or no recipient, nothing is built and null is returned.
            if (string.IsNullOrWhiteSpace(from) || to == null || (to != null && to.Count() < 1))
                return null;

            // Any address that MailboxAddress.Parse rejects, in To, Cc or Bcc, reaches the catch
            // and makes the whole call return null.
            try
            {
                var emailMessage = new MimeMessage();
                emailMessage.From.Add(MailboxAddress.Parse(from));
                emailMessage.Subject = subject;
                var toMailBoxes = new List<MailboxAddress>();
                foreach (string destinyAddress in to)
                    toMailBoxes.Add(MailboxAddress.Parse(destinyAddress));
                emailMessage.To.AddRange(toMailBoxes);

                if (ccAddresses != null && ccAddresses.Count() > 0)
                {
                    var ccMailBox = new List<MailboxAddress>();
                    foreach (string destinyAddress in ccAddresses)
                        ccMailBox.Add(MailboxAddress.Parse(destinyAddress));
                    emailMessage.Cc.AddRange(ccMailBox);
                }


                if (bccAddresses != null && bccAddresses.Count() > 0)
                {
                    var bccMailBox = new List<MailboxAddress>();
                    foreach (string destinyAddress in bccAddresses)
                        bccMailBox.Add(MailboxAddress.Parse(destinyAddress));
                    emailMessage.Bcc.AddRange(bccMailBox);
                }


                // The body is always marked as HTML, so plain text passed in is sent without
                // escaping.
                var bodyEmail = new TextPart(MimeKit.Text.TextFormat.Html) { Text = body };

                // Body and attachments share one multipart/mixed container, body first; with no
                // attachments the message is still multipart with a single part.
                Multipart multipart = new Multipart("mixed");
                multipart.Add(bodyEmail);

                if (attachmentsMimePart != null)
                    foreach (var attach in attachmentsMimePart)
                    {
                        multipart.Add(attach);
                    }

                emailMessage.Body = multipart;
                return emailMessage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a reply with no body, addressed to the original's Reply-To list, else its From
        /// list, else its Sender; the first non-empty choice wins.
        /// </summary>
        public MimeMessage PrepareEmailToReply(MimeMessage message, MailboxAddress from, bool replyToAll)
        {
            var m = new MimeMessage();

            m.From.Add(from);

            if (message.ReplyTo.Count > 0)
            {
                m.To.AddRange(message.ReplyTo);
            }
            else if (message.From.Count > 0)
            {
                m.To.AddRange(message.From);
            }
            else if (message.Sender != null)
            {
                m.To.Add(message.Sender);
            }

            if (replyToAll)
            {
                // For reply-all, the original To and Cc mailboxes are added except those whose
                // address equals the sender's; this comparison is ordinal and case-sensitive.
                m.To.AddRange(message.To.Mailboxes.Where(x => x.Address != from.Address).ToList());
                m.Cc.AddRange(message.Cc.Mailboxes.Where(x => x.Address != from.Address).ToList());
            }

            // "Re:" is only added when the subject does not already start with it in any letter
            // case, so prefixes do not pile up. A null Subject on the original is treated as empty.
            if (!(message.Subject ?? string.Empty).StartsWith("Re:", StringComparison.OrdinalIgnoreCase))
                m.Subject = "Re: " + message.Subject;
            else
                m.Subject = message.Subject;


            // Threading headers are set only when the original has a Message-Id: In-Reply-To
            // points at it, and References copies the original chain with that id appended, so
            // references [a, b] and id c give [a, b, c].
            if (!string.IsNullOrEmpty(message.MessageId))
            {
                m.InReplyTo = message.MessageId;
                foreach (var id in message.References)
                    m.References.Add(id);
                m.References.Add(message.MessageId);
            }

            return m;
        }

        /// <summary>
        /// Builds a forward whose HTML body opens with a header block quoting the original's first
        /// From and first To mailbox, its date and subject, followed by the original body.
        /// </summary>
        public MimeMessage PrepareEmailToForward(MimeMessage originalMessage, MailboxAddress from, IEnumerable<MailboxAddress> to = null, string newSubject = null, string body = "", IEnumerable<MailboxAddress> cc = null, IEnumerable<MailboxAddress> bcc = null, string attachmentFilePath = null)
        {
            var emailToFoward = new MimeMessage();

            emailToFoward.From.Add(from);

            if (to != null)
                emailToFoward.To.AddRange(to);

            if (cc != null)
                emailToFoward.Cc.AddRange(cc);

            if (bcc != null)
                emailToFoward.Bcc.AddRange(bcc);

            if (newSubject == null)
            {
                // With no newSubject, "FW: " is prefixed unless already present in any letter
                // case; a given newSubject, even an empty one, is used as it is.
                if (!(originalMessage.Subject ?? string.Empty).StartsWith("FW:", StringComparison.OrdinalIgnoreCase))
                    emailToFoward.Subject = "FW: " + originalMessage.Subject;
                else
                    emailToFoward.Subject = originalMessage.Subject;
            }
            else
                emailToFoward.Subject = newSubject;


            var textPart = new TextPart("html")
            {
                Text = "<br><br>" +
                       "---------- Forwarded message ---------<br>" +
                       "From: " + originalMessage.From.FirstOrDefault()?.Name + " " + $"<{((dynamic)originalMessage.From.FirstOrDefault())?.Address}>" + "<br>" +
                       "Sent: " + MimeKit.Utils.DateUtils.FormatDate(originalMessage.Date) + "<br>" +
                       "To: " + $"{originalMessage.To.FirstOrDefault()?.Name} <{((dynamic)originalMessage.To.FirstOrDefault())?.Address}>" + "<br>" +
                       "Subject: " + originalMessage.Subject +
                       "<br><br>" +
                       (originalMessage.HtmlBody ?? System.Net.WebUtility.HtmlEncode(originalMessage.TextBody))
            };

            // Original attachments follow the text part in a multipart/mixed; without attachments
            // the body is the single HTML part.
            if (originalMessage.Attachments != null && originalMessage.Attachments?.Count() > 0)
            {
                var multipart = new Multipart("mixed");
                multipart.Add(textPart);
                foreach (var att in originalMessage.Attachments)
                {
                    multipart.Add(att);
                }
                emailToFoward.Body = multipart;
            }
            else
                emailToFoward.Body = textPart;



            return emailToFoward;
        }

        /// <summary>
        /// Sends the email with the specified configuration asynchronously.
        /// </summary>
        /// <param name="emailMessage">Email message, including all the configurations about the sender email box.</param>
        /// <param name="providerHost">Provider host, for example, "smtp.gmail.com".</param>
        /// <param name="port">Port that will be used to send the email. Generally, "465" for SSL and "587" for STARTTLS.</param>
        /// <param name="username">User email accont, usually "example@example.com".</param>
        /// <param name="password">Password for the user email account.</param>
        public Task SendEmailMessageAsync(MimeMessage emailMessage, string providerHost, int port, string username, string password)
        {
            // The synchronous MailKit calls run on a thread-pool thread, so connection,
            // authentication or send errors surface as a faulted Task.
            return Task.Run(() =>
            {
                try
                {
                    using (var client = new SmtpClient())
                    {
                        // SecureSocketOptions.Auto chooses by port: 465 connects with SSL, while
                        // other ports such as 587 upgrade with STARTTLS when the server offers it.
                        client.Connect(providerHost, port, MailKit.Security.SecureSocketOptions.Auto);
                        client.Authenticate(username, password);

                        client.Send(emailMessage);
                        client.Disconnect(true);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                return;
            });
        }
        #endregion Construtor
    }
}
