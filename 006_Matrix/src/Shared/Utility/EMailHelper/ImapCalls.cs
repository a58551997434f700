/*
 * Connects to an IMAP server with SSL from the first byte to check credentials, download messages
 * into an Imap folder under AppViewModel.Folder, save body parts and attachments, and set Seen or
 * Deleted flags. DownloadMessages runs on the thread pool. It picks a folder, searches it and
 * walks the matches newest first. Each match is saved as a UID-named .eml file, EmailFileAdded is
 * raised on the UI thread for it, and MessagesDownloadEnd is raised once at the end. SignAsRead
 * and SignAsDeleted find the folder the same way DownloadMessages does, so the UID stored on a
 * MailMessage is looked up where it came from. Each method that talks to the server opens its own
 * connection.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Utility.EMailHelper;

namespace Matrix.Shared.Utility.EmailHelper
{
    public class ImapCalls
    {
        /// <summary>
        /// Shared client that InitClient creates on its first call and keeps afterwards.
        /// </summary>
        public static ImapClient imapClient;

        /// <summary>
        /// Raised once for every message the download loop handles, whether its .eml file was
        /// written now or already existed.
        /// </summary>
        public static event EventHandler<MailSummary> EmailFileAdded;

        /// <summary>
        /// Raised with a null sender when a download with a provider ends without an exception,
        /// also when it was cancelled, hit its limit or found no matching folder.
        /// </summary>
        public static event EventHandler MessagesDownloadEnd;

        /// <summary>
        /// Lazily creates the shared client; calling it again leaves the existing instance in
        /// place.
        /// </summary>
        private static void InitClient()
        {
            if (imapClient == null)
            {
                imapClient = new ImapClient();
            }
        }

        /// <summary>
        /// Runs the blocking Authenticate on a thread-pool thread so a UI caller can await it; any
        /// exception becomes a false result.
        /// </summary>
        public static async Task<bool> AuthenticateAsync(string provider, string username, string password, int port)
        {
            return await Task.Run(()=>
            {
                bool result= false;

                using (var client = new ImapClient())
                {
                    try
                    {
                        result = Authenticate(provider, username, password, port);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        string err = $"Exception catched on ImapCalls.AuthenticateAsync(...): {ex.Message}";
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Checks credentials by connecting, logging in and disconnecting at once, keeping no
        /// connection; it returns true only if all three steps succeed, and any failure, such as a
        /// wrong password or an unreachable host, returns false instead of throwing.
        /// </summary>
        public static bool Authenticate(string provider, string username, string password, int port)
        {
            bool result = false;

            using (var client = new ImapClient())
            {
                try
                {
                    client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                    client.Authenticate(username, password);
                    client.Disconnect(true);
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    string err = $"Exception catched on ImapCalls.Authenticate(...): {ex.Message}";
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads every message in the folder by passing SearchQuery.All to the overload that
        /// does the work.
        /// </summary>
        public static Task DownloadMessages(string provider, string username, string password, int port = 993, int limit = 1000, FolderAttributes folderAttributes = FolderAttributes.Inbox, CancellationToken? cancellationToken = null)
        {
            return DownloadMessages(SearchQuery.All, provider, username, password, port, limit, folderAttributes, cancellationToken);
        }

        /// <summary>
        /// Starts the download on a thread-pool thread and returns at once; the task completes
        /// after every listener has run, and errors from connecting, logging in or file access
        /// fault it. A null cancellationToken means the run cannot be stopped early.
        /// </summary>
        public static Task DownloadMessages(SearchQuery query, string provider, string username, string password, int port = 993, int limit = 1000, FolderAttributes folderAttributes = FolderAttributes.Inbox, CancellationToken? cancellationToken = null)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // The Imap folder must already exist, since File.Create below does not create
                    // directories and throws when one is missing.
                    string imapFolder = Path.Combine(AppViewModel.Folder, "Imap");

                    // Each run truncates Imap.log, so it holds only the protocol exchange of the
                    // latest download.
                    using (var sr = File.Create(Path.Combine(imapFolder, "Imap.log")))
                    {
                        ImapClient client = new ImapClient(new MailKit.ProtocolLogger(sr));

                        // With a null provider nothing is fetched, yet the log file is still
                        // created or emptied.
                        if (provider != null)
                        {
                            client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                            client.Authenticate(username, password);

                            IMailFolder emailSourceFolder;

                            if (folderAttributes == FolderAttributes.Inbox)
                            {
                                emailSourceFolder = client.Inbox;
                            }
                            else
                            {
                                // For folders other than Inbox, searches all folders of the first
                                // personal namespace and picks the first one carrying the
                                // requested attribute.
                                emailSourceFolder = client.GetFolders(client.PersonalNamespaces[0]).FirstOrDefault(e => (e.Attributes.HasFlag(folderAttributes)));
                            }

                            if (emailSourceFolder != null)
                            {
                                // Cancellation is checked here, before the folder is opened, and
                                // again before each message in the loop.
                                if (cancellationToken == null || !cancellationToken.Value.IsCancellationRequested)
                                {
                                    // Opening read-only means this session cannot change any
                                    // message flags while downloading.
                                    emailSourceFolder.Open(FolderAccess.ReadOnly);

                                    // Fetches UIDs and flags, for the messages matching the query.
                                    var uids = emailSourceFolder.Search(query);
                                    var items = emailSourceFolder.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.Flags);

                                    // A higher index is later in the folder, so sorting descending
                                    // makes limit keep the newest: with SearchQuery.All on a
                                    // folder of 1500 messages and limit 1000, indexes 1499 down to
                                    // 500 are handled and 499 to 0 are skipped.
                                    foreach (var element in items.OrderByDescending(element => element.Index))
                                    {
                                        // A limit of zero or less handles no message at all.
                                        if (limit <= 0) break;
                                        if (cancellationToken != null && cancellationToken.Value.IsCancellationRequested) break;

                                        var index = element.Index;

                                        // The full message is fetched even when its file already
                                        // exists, because it is also passed to listeners as the
                                        // event sender.
                                        var message = emailSourceFolder.GetMessage(element.UniqueId);

                                        // Files are named by UID, such as 42.eml, which an expunge
                                        // of earlier messages does not shift.
                                        string path = Path.Combine(imapFolder, string.Format("{0}.eml", element.UniqueId));

                                        // Index and flags come from this run's fetch, so a
                                        // listener gets the current server state even for a file
                                        // saved by an earlier run.
                                        MessageInfo info = new MessageInfo() { Flags = (MessageFlags)element.Flags, Index = index, UniqueId = element.UniqueId };

                                        MailSummary mailInfo = new MailSummary() { Info = info, LocalPath = path };

                                        // An existing file is left as it is, so re-running a
                                        // download only writes messages that are new locally.
                                        if (!File.Exists(path))
                                        {
                                            message.WriteTo(path);
                                        }

                                        // Listeners are called on the UI thread, with the
                                        // MimeMessage as sender and the summary as arguments;
                                        // the loop waits for them, so each message is taken
                                        // while its download still runs.
                                        await Device.InvokeOnMainThreadAsync(() => EmailFileAdded?.Invoke(message, mailInfo));

                                        // Counts every handled message, including those already on
                                        // disk, so limit bounds handled messages, not new files.
                                        limit--;
                                    }
                                }
                            }

                            // Reached only when nothing above has thrown.
                            client.Disconnect(true);
                        }
                    }
                    // Raised on the worker thread, not the UI thread, and only when a provider
                    // was given, once the log is closed, so a download started in its place can
                    // open it.
                    if (provider != null)
                        MessagesDownloadEnd?.Invoke(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            });
        }

        /// <summary>
        /// Saves the plain-text body and the attachments of Inbox messages whose subject contains
        /// MimeKit or MailKit, one directory per message named by its UID; unlike DownloadMessages
        /// it runs synchronously on the calling thread and lets exceptions propagate.
        /// </summary>
        public static void DownloadBodyParts(string provider, string username, string password, int port = 993)
        {
            using (var client = new ImapClient())
            {
                var imapFolder = Path.Combine(AppViewModel.Folder, "Imap");
                client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                client.Authenticate(username, password);

                // The Inbox folder is always available on all IMAP servers...
                client.Inbox.Open(FolderAccess.ReadOnly);

                var query = SearchQuery.SubjectContains("MimeKit").Or(SearchQuery.SubjectContains("MailKit"));
                // With no matches no directory is created; the method only connects and
                // disconnects.
                var uids = client.Inbox.Search(query);

                // fetch summary information for the messages that we want to download
                var items = client.Inbox.Fetch(uids, MessageSummaryItems.UniqueId | MessageSummaryItems.BodyStructure);

                foreach (var item in items)
                {
                    // use the UniqueId value with part name to write each part to a file
                    // (this will help ensure unique filenames when saving)
                    var dir = Path.Combine(imapFolder, item.UniqueId.ToString());
                    // CreateDirectory does nothing when the directory exists, so a re-run writes
                    // into the same place and overwrites files with the same names.
                    Directory.CreateDirectory(dir);

                    // download the text body part and save it to a file in our msgdir directory...
                    if (item.TextBody != null)
                    {
                        // GetBodyPart returns a general MimeEntity; the as-cast gives null when it
                        // is not a text part, and then no body.txt is written.
                        var text = client.Inbox.GetBodyPart(item.UniqueId, item.TextBody) as TextPart;
                        if (text != null)
                            File.WriteAllText(Path.Combine(dir, "body.txt"), text.Text);
                    }

                    // download any attachments and save them to the msgdir directory too...
                    foreach (var attachment in item.Attachments)
                    {
                        var entity = client.Inbox.GetBodyPart(item.UniqueId, attachment);

                        // An attached email is written whole as an .eml file named by its part
                        // specifier, such as 2.eml.
                        if (entity is MessagePart)
                        {
                            var rfc822 = (MessagePart)entity;
                            var path = Path.Combine(dir, attachment.PartSpecifier + ".eml");

                            rfc822.Message.WriteTo(path);
                        }
                        else
                        {
                            var part = (MimePart)entity;
                            // A part without a file name falls back to its part specifier;
                            // GetFileName then strips any directory components given in the name.
                            var fileName = Path.GetFileName(string.IsNullOrEmpty(part.FileName) ? attachment.PartSpecifier : part.FileName);
                            var filePath = Path.GetFullPath(Path.Combine(dir, fileName));
                            // The trailing separator makes the prefix match only paths inside dir,
                            // not a sibling directory such as 42x beside 42.
                            var dirPrefix = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                            // A name that still resolves outside dir is skipped; for example, a
                            // file name of .. combines to the parent directory, which lacks the
                            // prefix.
                            if (!filePath.StartsWith(dirPrefix, StringComparison.Ordinal))
                                continue;

                            // File.Create overwrites a file of the same name, and DecodeTo writes
                            // the content after undoing its transfer encoding, such as base64.
                            using (var stream = File.Create(filePath))
                                part.Content.DecodeTo(stream);
                        }
                    }
                }

                client.Disconnect(true);
            }
        }

        /// <summary>
        /// Sets the Seen flag by UID, in the folder the message came from; nothing is done when
        /// the message has no local path. Errors are not caught.
        /// </summary>
        public static void SignAsRead(MailMessage message, string provider, string username, string password, int port = 993)
        {
            using (var client = new ImapClient())
            {
                if (!string.IsNullOrEmpty(message.MessagePath))
                {
                    client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                    client.Authenticate(username, password);

                    // The folder the message was downloaded from, found as DownloadMessages finds it.
                    IMailFolder folder = message.Folder == FolderAttributes.Inbox ? client.Inbox : client.GetFolders(client.PersonalNamespaces[0]).FirstOrDefault(e => e.Attributes.HasFlag(message.Folder));
                    // Flags can only be changed in a folder opened read-write; SetFlags fails on a
                    // read-only folder.
                    folder.Open(FolderAccess.ReadWrite);

                    // With silent set to false, the server replies with the updated flags instead
                    // of leaving that reply out.
                    folder.SetFlags(message.uid, MessageFlags.Seen, false);

                    client.Disconnect(true);
                }
            }
        }

        /// <summary>
        /// Sets the Deleted flag on the server and returns true when that succeeds; no expunge is
        /// issued here, so the message is only marked. A null message, an empty MessagePath or any
        /// exception gives false.
        /// </summary>
        public static bool SignAsDeleted(MailMessage message, string provider, string username, string password, int port = 993)
        {
            bool result = false;

            using (var client = new ImapClient())
            {
                try
                {
                    // The null-conditional makes a null message count as nothing to delete, so the
                    // method returns false.
                    if (!string.IsNullOrEmpty(message?.MessagePath))
                    {
                        client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                        client.Authenticate(username, password);

                        // The folder the message was downloaded from, found as DownloadMessages finds it.
                        IMailFolder folder = message.Folder == FolderAttributes.Inbox ? client.Inbox : client.GetFolders(client.PersonalNamespaces[0]).FirstOrDefault(e => e.Attributes.HasFlag(message.Folder));
                        folder.Open(FolderAccess.ReadWrite);

                        folder.SetFlags(message.uid, MessageFlags.Deleted, false);

                        client.Disconnect(true);
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
