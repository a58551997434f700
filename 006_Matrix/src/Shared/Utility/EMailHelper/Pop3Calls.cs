/*
 * Static helpers that talk to a POP3 server through MailKit over an SSL-on-connect connection and
 * keep downloaded mail as .msg files in an Inbox folder under Folder. Authenticate and
 * AuthenticateAsync only check credentials by connecting, logging in and disconnecting.
 * DownloadMessages and DownloadAsync write each message on the server to disk, either in Inbox or
 * in its New subfolder, and log the protocol to pop3.log. DownloadAsync also raises EmailFileAdded
 * on the main thread for each saved file. SetAsRead and SetAsDeleted later move a saved message
 * file into another folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Security;
using MimeKit;
using static Matrix.Shared.ViewModels.AppViewModel;

namespace Matrix.Shared.Utility.EmailHelper
{
    public static class Pop3Calls
    {
        /// <summary>
        /// A static Event to notify that a new email has been downloaded.
        /// </summary>
        public static event EventHandler<string> EmailFileAdded;

        /// <summary>
        /// Runs connect, login and disconnect on a thread-pool thread; any failure, such as
        /// rejected credentials, faults the returned task with the original exception.
        /// </summary>
        public static Task AuthenticateAsync(string provider, string username, string password, int port)
        {
            return Task.Run(() =>
            {
                using (var client = new Pop3Client())
                {
                    try
                    {
                        client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                        client.Authenticate(username, password);
                        client.Disconnect(true);
                    }
                    catch
                    {
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Synchronous check that turns every exception, network or authentication, into false, so
        /// the cause is not reported to the caller.
        /// </summary>
        public static bool Authenticate(string provider, string username, string password, int port)
        {
            var result = false;
            using (var client = new Pop3Client())
            {
                try
                {
                    client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                    client.Authenticate(username, password);
                    client.Disconnect(true);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Downloads the messages.
        /// </summary>
        /// <param name="provider">Provider.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public static Task DownloadMessages(string provider, string username, string password, bool newMessages = false)
        {
            // Any failure ends the download and propagates through the returned task.
            return Task.Run(async () =>
            {
                // Folder comes from the statically imported AppViewModel.
                var inboxFolder = Path.Combine(Folder, "Inbox");
                try
                {
                    // File.Create truncates any earlier pop3.log, so the log holds only this
                    // session; the log file also sits in the Inbox folder and counts toward the
                    // file names below.
                    using (var sr = File.Create(Path.Combine(inboxFolder, "pop3.log")))
                    {
                        var logger = new ProtocolLogger(sr);
                        var client = new Pop3Client(logger);

                        // The port is fixed at 995, the standard POP3-over-SSL port, while
                        // DownloadAsync takes it as a parameter.
                        client.Connect(provider, 995, SecureSocketOptions.SslOnConnect);
                        client.Authenticate(username, password);
                        // Messages are fetched in index order from 0, and none are deleted from
                        // the server.
                        for (int i = 0; i < client.Count; i++)
                        {
                            var message = client.GetMessage(i);

                            DirectoryInfo directory = new DirectoryInfo(inboxFolder);

                            // Throws when the Inbox folder has no files, which ends the download
                            // and faults the returned task.
                            string[] newestFile = directory
                                .GetFiles()
                                .OrderByDescending(f => f.LastWriteTime)
                                .First().Name
                                .Split('.');

                            // A name is the Inbox file count plus the loop index. Example: with 3
                            // files and i = 0 the name is 3.msg; that file raises the count to 4,
                            // so i = 1 gives 5.msg. Files saved under New are not counted by this
                            // top-level GetFiles, so there the names run 3.msg, 4.msg.
                            var files = Directory.GetFiles(inboxFolder);
                            if (newMessages)
                            {
                                var path = Path.Combine(inboxFolder, "New", $"{files.Length + i}.msg");
                                message.WriteTo(path);
                            }
                            else
                            {
                                var path = Path.Combine(inboxFolder, $"{files.Length + i}.msg");
                                message.WriteTo(path);
                            }
                        }
                        client.Disconnect(true);
                        client.Dispose();
                    }
                }
                catch
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Downloads the Messages Asynchronously
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="provider">Provider.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public static Task DownloadAsync(string provider, string username, string password, int port, bool newMessages = false)
        {
            // Any failure ends the download and propagates through the returned task.
            return Task.Run(async () =>
            {
                var inboxFolder = Path.Combine(Folder, "Inbox");
                try
                {
                    using (var sr = File.Create(Path.Combine(inboxFolder, "pop3.log")))
                    {
                        var logger = new ProtocolLogger(sr);
                        var client = new Pop3Client(logger); 

                        client.Connect(provider, port, SecureSocketOptions.SslOnConnect);
                        client.Authenticate(username, password);

                        // Walks from the highest server index down to 0; the loop variable runs
                        // from count to 1, so i - 1 is the server index while i itself goes into
                        // the file name.
                        var count = client.GetMessageCount();
                        for (int i = count; i > 0; --i)
                        {
                            var message = client.GetMessage(i - 1);

                            DirectoryInfo directory = new DirectoryInfo(inboxFolder);

                            // Throws on an empty Inbox folder, which ends the download and
                            // faults the returned task.
                            string[] newestFile = directory
                                .GetFiles()
                                .OrderByDescending(f => f.LastWriteTime)
                                .First().Name
                                .Split('.');

                            // Same naming rule as DownloadMessages, but with the descending i:
                            // with 3 files and count 2, the first message saved is 5.msg.
                            var files = Directory.GetFiles(inboxFolder);
                            var path = "";
                            if (newMessages)
                            {
                                path = Path.Combine(inboxFolder, "New", $"{files.Length + i}.msg");
                                message.WriteTo(path);
                            }
                            else
                            {
                                path = Path.Combine(inboxFolder, $"{files.Length + i}.msg");
                                message.WriteTo(path);
                            }

                            // The handler call is posted to the main thread, and the await waits
                            // only for the posting, not for handlers to finish. The sender is the
                            // MimeMessage and the string argument is the saved path.
                            await Task.Run(() => {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                                    EmailFileAdded?.Invoke(message, path);
                                });
                            });
                        }
                        client.Disconnect(true);
                        client.Dispose();
                    }
                }
                catch
                {
                    throw;
                }
            });
        }

        /// <summary>
        /// Sets the Message as Read
        /// </summary>
        /// <param name="message">Message.</param>
        public static void SetAsRead(MailMessage message, string ReadFolder)
        {
            /**
             * 1. Get the name of the message using File Info
             * 2. Moves the Message from Inbox Folder to Read Folder
             */
            FileInfo fileInfo = new FileInfo(message.MessagePath);
            // Any failure, such as a missing source or a name already taken in ReadFolder, is
            // swallowed and the file stays where it was.
            try
            {
                File.Move(message.MessagePath, Path.Combine(ReadFolder, fileInfo.Name));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the message to the deleted folder.
        /// </summary>
        /// <returns><c>true</c>, if the message was moved, <c>false</c> otherwise.</returns>
        /// <param name="message">Message.</param>
        /// <param name="deletedFolderPath">Deleted folder path.</param>
        public static bool SetAsDeleted(MailMessage message, string deletedFolderPath)
        {
            var result = false;
            FileInfo fileInfo = new FileInfo(message.MessagePath);
            try
            {
                // The file keeps its name and only the folder changes; any failure, for example a
                // file of that name already in deletedFolderPath or a missing source, makes the
                // method return false.
                File.Move(message.MessagePath, Path.Combine(deletedFolderPath, fileInfo.Name));
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
