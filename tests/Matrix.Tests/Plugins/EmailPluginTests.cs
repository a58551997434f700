using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Autofac;
using MailKit;
using MailKit.Search;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.EmailHelper;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DEmail.EmailPreview;
using Matrix.View.Controls.IControls.DEmail.EmailReader;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>
    /// The user's mail server: Debian's Dovecot, this user's own instance on a free loopback port, IMAP with TLS from the first
    /// byte; its certificate is trusted by this machine's user (the user's root store), as a user's machine trusts its mail
    /// server's. One user, whose inbox is empty until messages are delivered, and whose Sent folder (the special-use \Sent one)
    /// is empty until another mail program saves a message there.
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        public const string Address = "me@example.org", Password = "right";
        public readonly string Port = HeadTests.FreePort();
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly string maildir, config;
        readonly X509Certificate2 certificate;
        readonly Process dovecot;

        public MailServer()
        {
            using var key = RSA.Create(2048);
            // Named by its port: the machine's chain finds a root by its name, so it takes no other server's for this one's.
            var request = new CertificateRequest($"CN=localhost, OU=Mail {Port}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            // Its own authority: the machine's chain takes it as the root it trusts.
            request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromSubjectKeyIdentifier(new X509SubjectKeyIdentifierExtension(request.PublicKey, false)));
            certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            File.WriteAllText(Path.Combine(folder, "cert.pem"), certificate.ExportCertificatePem());
            File.WriteAllText(Path.Combine(folder, "key.pem"), key.ExportPkcs8PrivateKeyPem());
            using (var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                trusted.Open(OpenFlags.ReadWrite);
                trusted.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
            }
            File.WriteAllText(Path.Combine(folder, "passwd"), $"{Address}:{{PLAIN}}{Password}::::\n");

            // The user's maildir, open to the mail's owner: Dovecot serves no mail, and runs no login, as root, so run by root its
            // own users log in and the mail is nobody's.
            maildir = Path.Combine(folder, "home", Address, "Maildir");
            foreach (var dir in new[] { folder, Path.Combine(folder, "home"), Path.Combine(folder, "home", Address), maildir }.Concat(new[] { "new", "cur", "tmp" }.Select(d => Path.Combine(maildir, d))))
            {
                Directory.CreateDirectory(dir);
                File.SetUnixFileMode(dir, (UnixFileMode)0x1FF);
            }
            var root = Id("-u") == "0";
            config = Path.Combine(folder, "dovecot.conf");
            File.WriteAllText(config, $@"base_dir = {folder}/run
state_dir = {folder}/state
log_path = {folder}/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = required
ssl_cert = <{folder}/cert.pem
ssl_key = <{folder}/key.pem
{(root ? "" : $"default_internal_user = {Id("-un")}\ndefault_internal_group = {Id("-gn")}\ndefault_login_user = {Id("-un")}")}
passdb {{
  driver = passwd-file
  args = {folder}/passwd
}}
userdb {{
  driver = static
  args = {(root ? "uid=nobody gid=nogroup" : $"uid={Id("-un")} gid={Id("-gn")}")} home={folder}/home/%u
}}
mail_location = maildir:~/Maildir
namespace inbox {{
  inbox = yes
  mailbox Sent {{
    auto = create
    special_use = \Sent
  }}
}}
service imap-login {{
  chroot =
  inet_listener imap {{
    port = 0
  }}
  inet_listener imaps {{
    port = {Port}
    ssl = yes
  }}
}}
service anvil {{
  chroot =
}}
");
            dovecot = Process.Start("dovecot", "-F -c " + config);
            for (int i = 0; i < 100; i++)
            {
                try { using var client = new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(Port)); return; }
                catch (System.Net.Sockets.SocketException) { System.Threading.Thread.Sleep(100); }
            }
        }

        static string Id(string option)
        {
            using var id = Process.Start(new ProcessStartInfo("id", option) { RedirectStandardOutput = true });
            return id.StandardOutput.ReadToEnd().Trim();
        }

        /// <summary>The user's account on this server as the settings hold it.</summary>
        public EMailSettings Account => new EMailSettings { Server = "127.0.0.1", Port = int.Parse(Port), UserEmail = Address, UserPassword = Password, IMAP = true };

        /// <summary>
        /// A message delivered to the user's inbox (with the headers given, each ending its line); with flags (as "RS": answered,
        /// seen), one the user has already handled in another mail program.
        /// </summary>
        public void Deliver(string from, string subject, string date, string body, string headers = "", string flags = null) =>
            File.WriteAllText(flags == null ? Path.Combine(maildir, "new", Guid.NewGuid().ToString("N")) : Path.Combine(maildir, "cur", $"{Guid.NewGuid():N}:2,{flags}"),
                $"From: {from}\r\nTo: {Address}\r\nSubject: {subject}\r\nDate: {date}\r\nMessage-ID: <{Guid.NewGuid():N}@example.org>\r\n{headers}\r\n{body}\r\n");

        int Logged(string what) => File.ReadLines(Path.Combine(folder, "dovecot.log")).Count(l => l.Contains(what));

        /// <summary>What another mail program of the user's does in the inbox (or the folder named), in a session of its own.</summary>
        public T Inbox<T>(Func<IMailFolder, T> work, string name = "INBOX")
        {
            using var client = new MailKit.Net.Imap.ImapClient();
            client.Connect("127.0.0.1", int.Parse(Port), MailKit.Security.SecureSocketOptions.SslOnConnect);
            client.Authenticate(Address, Password);
            var folder = client.GetFolder(name);
            folder.Open(FolderAccess.ReadWrite);
            try { return work(folder); }
            finally { client.Disconnect(true); }
        }

        /// <summary>The user's sessions the server has ended.</summary>
        public int Sessions => Logged("Logged out");

        /// <summary>No session open: each login has ended.</summary>
        public bool Idle => Logged("Login:") == Sessions;

        public void Dispose()
        {
            // Stopped as its administrator stops it: its processes end with it.
            Process.Start("dovecot", $"-c {config} stop").WaitForExit();
            dovecot.WaitForExit();
            using var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            trusted.Remove(certificate);
        }
    }

    /// <summary>The user's inbox, downloaded from the user's mail server by cells in the player.</summary>
    [Collection("Process environment")]
    public class EmailPluginTests : IClassFixture<MailServer>
    {
        const string PreviewType = "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview";
        readonly MailServer mail;

        public EmailPluginTests(MailServer mail) => this.mail = mail;

        [Fact]
        public async Task Inbox_DownloadedByItsCell_IsShownInThePreviews_AndAMessageTouchedIsOpenedInTheReader()
        {
            await using var job = await PluginJob.Choosing("Email", "DE_Download", "Add", settings => settings.EmailSettings = mail.Account);
            var previews = new[] { await job.AddCell(PreviewType, new EmailPreviewConfiguration()), await job.AddCell(PreviewType, new EmailPreviewConfiguration()) };
            // Each preview cell gets its default action, as the grid editor gives it.
            foreach (var preview in previews)
                App.Container.Resolve<PluginsManager>().AddListItemIControlDefaultPlugin(preview, PreviewType);
            var delete = await job.AddPluginCell("Email", "DE_DeleteMessage");
            Assert.True(await PluginJob.Until(() => job.Created.Count == 4));
            await job.AddCell("Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader", new EmailReaderConfiguration());
            var player = await job.OpenPlayer();
            // The player shows a preview in each preview cell as it opens.
            Func<Matrix.Shared.Models.Cell, EmailPreview> shownIn = cell => PluginJob.Tree(player).OfType<EmailPreview>()
                .SingleOrDefault(p => ((EmailPreviewViewModel)p.BindingContext)?.Current?.Cell_ID == cell.ID);
            Assert.True(await PluginJob.Until(() => previews.All(cell => shownIn(cell) != null)));
            // The player has read the inbox, empty, as it opened: its sessions have ended, and no other has begun for a second.
            for (int sessions = -1; sessions != mail.Sessions; await Task.Delay(1000))
            {
                Assert.True(await PluginJob.Until(() => mail.Sessions > 0 && mail.Idle));
                sessions = mail.Sessions;
            }

            mail.Deliver("Anna <anna@example.org>", "Lunch", "Mon, 14 Dec 2026 10:00:00 +0000", "At noon?", flags: "RS");
            // Another mail program of the user's sees Anna's message before Bruno's comes, so the server numbers hers first.
            mail.Inbox(inbox => inbox.Count);
            mail.Deliver("Bruno <bruno@example.org>", "Tickets", "Mon, 14 Dec 2026 11:00:00 +0000", "Two for Friday.");
            await job.SelectCell();

            // Newest first, one a cell.
            var shown = previews.Select(shownIn).ToArray();
            Func<int, string[]> texts = i => PluginJob.Tree(shown[i]).OfType<Label>().Select(l => l.Text).ToArray();
            Assert.True(await PluginJob.Until(() => texts(0).SequenceEqual(new[] { "Bruno", "Tickets" }) && texts(1).SequenceEqual(new[] { "Anna", "Lunch" })),
                string.Join(", ", Enumerable.Range(0, 2).SelectMany(texts)));
            // Anna's, read and answered already, is shown as read; Bruno's as new.
            Assert.Equal(new[] { true, false }, shown.Select(p => ((MailMessage)((EmailPreviewViewModel)p.BindingContext).CurrentValue.AssociatedItem).ToRead));

            await job.SelectCell(previews[1]);
            var reader = PluginJob.Tree(player).OfType<EmailReader>().Single();
            Assert.True(await PluginJob.Until(() => reader.FindByName<Label>("SubjectLabel").FormattedText.Spans[0].Text == "Lunch"));
            Assert.False(reader.FindByName<Xamarin.Forms.View>("NoMessageSelectedInfoView").IsVisible);

            // The newest message, opened and deleted, leaves the previews: the other takes the first.
            await job.SelectCell(previews[0]);
            Assert.True(await PluginJob.Until(() => reader.FindByName<Label>("SubjectLabel").FormattedText.Spans[0].Text == "Tickets"));
            // Meanwhile the other mail program deletes Anna's message for good, so Bruno's moves up a place on the server.
            mail.Inbox(inbox => { inbox.AddFlags(inbox.Search(SearchQuery.SubjectContains("Lunch")), MessageFlags.Deleted, true); inbox.Expunge(); return 0; });
            await job.SelectCell(delete);
            Assert.True(await PluginJob.Until(() => texts(0).SequenceEqual(new[] { "Anna", "Lunch" }) && !texts(1).Contains("Tickets")),
                string.Join(", ", Enumerable.Range(0, 2).SelectMany(texts)));
            // On the server Bruno's message, and no other, is the one deleted.
            Assert.Equal(new[] { "Tickets" }, mail.Inbox(inbox => inbox.Fetch(inbox.Search(SearchQuery.Deleted), MessageSummaryItems.Envelope).Select(m => m.Envelope.Subject)));
        }

        [Fact]
        public async Task SentFolder_ShownByItsCell_TheMessageDeletedThere_IsTheOneFlaggedDeleted()
        {
            // A mailbox of its own: one message in the inbox, one in the Sent folder, each the first of its folder (the same UID).
            using var server = await Task.Run(() => new MailServer());
            server.Deliver("Anna <anna@example.org>", "Lunch", "Mon, 14 Dec 2026 10:00:00 +0000", "At noon?");
            server.Inbox(sent => sent.Append(new MimeKit.MimeMessage(new[] { MimeKit.MailboxAddress.Parse(MailServer.Address) }, new[] { MimeKit.MailboxAddress.Parse("bruno@example.org") },
                "Tickets", new MimeKit.TextPart("plain") { Text = "Two for Friday." }), MessageFlags.Seen), "Sent");
            await using var job = await PluginJob.Choosing("Email", "DE_ShowMessages", "Configure", settings => settings.EmailSettings = server.Account);
            PluginJob.Tree(PluginJob.Top).OfType<Picker>().Single().SelectedItem = Matrix.Shared.Enums.EmailFolders.SentEmailFolder;
            PluginJob.Tap(PluginJob.EditorButton(PluginJob.Top, "SendConfigurationCommand"));
            var preview = await job.AddCell(PreviewType, new EmailPreviewConfiguration());
            App.Container.Resolve<PluginsManager>().AddListItemIControlDefaultPlugin(preview, PreviewType);
            var delete = await job.AddPluginCell("Email", "DE_DeleteMessage");
            Assert.True(await PluginJob.Until(() => job.Created.Count == 3));
            await job.AddCell("Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader", new EmailReaderConfiguration());
            var player = await job.OpenPlayer();
            Func<string[]> texts = () => PluginJob.Tree(player).OfType<EmailPreview>().SelectMany(p => PluginJob.Tree(p)).OfType<Label>().Select(l => l.Text).ToArray();
            Assert.True(await PluginJob.Until(() => texts().Contains("Lunch")), string.Join(", ", texts()));

            // The Sent folder shown, its message opened and deleted.
            await job.SelectCell();
            try
            {
                Assert.True(await PluginJob.Until(() => texts().Contains("Tickets")), string.Join(", ", texts()));
                await job.SelectCell(preview);
                var reader = PluginJob.Tree(player).OfType<EmailReader>().Single();
                Assert.True(await PluginJob.Until(() => reader.FindByName<Label>("SubjectLabel").FormattedText.Spans[0].Text == "Tickets"));
                await job.SelectCell(delete);
                Assert.True(await PluginJob.Until(() => !texts().Contains("Tickets")), string.Join(", ", texts()));
                // On the server the inbox's message is kept, and the sent one is the one deleted.
                Func<IMailFolder, IEnumerable<string>> deleted = folder => folder.Fetch(folder.Search(SearchQuery.Deleted), MessageSummaryItems.Envelope).Select(m => m.Envelope.Subject).ToArray();
                Assert.Empty(server.Inbox(deleted));
                Assert.Equal(new[] { "Tickets" }, server.Inbox(deleted, "Sent"));
            }
            // The player's mail, kept for the next player the app opens, shows the inbox again, as it did before.
            finally { AppViewModel.App.PlayerService.CurrentEmailsHelper.CurrentFolderAttributeRsequested = FolderAttributes.Inbox; }
        }

        [Fact]
        public async Task Pop3_MailReadInAnEarlierSession_IsShownAsRead_NewMailAsNew()
        {
            await HeadTests.SharedApp.Value;
            // Kept by an earlier session of a POP3 account: a message read (moved into the inbox's Read folder), one not read yet.
            var read = Path.Combine(AppViewModel.Folder, "Inbox", "Read", Guid.NewGuid().ToString("N") + ".msg");
            var unread = Path.Combine(AppViewModel.Folder, "Inbox", "New", Guid.NewGuid().ToString("N") + ".msg");
            foreach (var (file, subject) in new[] { (read, "Picnic"), (unread, "Concert") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, $"From: Anna <anna@example.org>\r\nSubject: {subject}\r\nDate: Mon, 14 Dec 2026 10:00:00 +0000\r\n\r\nSee you.\r\n");
            }
            try
            {
                // The account's server does not answer now: the player shows the mail kept, paged by the next-mails cell.
                await using var job = await PluginJob.Choosing("Email", "ShowNextMails", "Add", settings => settings.EmailSettings =
                    new EMailSettings { Server = "127.0.0.1", Port = int.Parse(HeadTests.FreePort()), UserEmail = MailServer.Address, UserPassword = MailServer.Password, IMAP = false });
                Assert.True(await PluginJob.Until(() => job.Created.Count == 1));
                var preview = await job.AddCell(PreviewType, new EmailPreviewConfiguration());
                var player = await job.OpenPlayer();
                Func<MailMessage> shown = () => PluginJob.Tree(player).Select(e => e.BindingContext).OfType<EmailPreviewViewModel>()
                    .FirstOrDefault(m => m.Current?.Cell_ID == preview.ID)?.CurrentValue?.AssociatedItem as MailMessage;
                var toRead = new Dictionary<string, bool>();
                for (int i = 0; toRead.Count < 2 && i < 10; i++)
                {
                    await job.SelectCell();
                    if (await PluginJob.Until(() => shown() is { Subject: "Picnic" or "Concert" } mail && !toRead.ContainsKey(mail.Subject), 3))
                        toRead[shown().Subject] = shown().ToRead;
                }
                Assert.Equal(new Dictionary<string, bool> { ["Picnic"] = false, ["Concert"] = true }, toRead);
            }
            finally
            {
                File.Delete(read);
                File.Delete(unread);
            }
        }

        [Fact]
        public async Task MessageForwardedAsAnAttachment_OpenedInTheReader_ShowsTheAttachedMessage()
        {
            await using var job = await PluginJob.Choosing("Email", "DE_Download", "Add", settings => settings.EmailSettings = mail.Account);
            var previews = new List<Matrix.Shared.Models.Cell>();
            for (int i = 0; i < 3; i++)
            {
                previews.Add(await job.AddCell(PreviewType, new EmailPreviewConfiguration()));
                App.Container.Resolve<PluginsManager>().AddListItemIControlDefaultPlugin(previews[i], PreviewType);
            }
            Assert.True(await PluginJob.Until(() => job.Created.Count == 4));
            await job.AddCell("Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader", new EmailReaderConfiguration());
            var player = await job.OpenPlayer();
            Func<Matrix.Shared.Models.Cell, EmailPreview> shownIn = cell => PluginJob.Tree(player).OfType<EmailPreview>()
                .SingleOrDefault(p => ((EmailPreviewViewModel)p.BindingContext)?.Current?.Cell_ID == cell.ID);
            Assert.True(await PluginJob.Until(() => previews.All(cell => shownIn(cell) != null)));
            for (int sessions = -1; sessions != mail.Sessions; await Task.Delay(1000))
            {
                Assert.True(await PluginJob.Until(() => mail.Sessions > 0 && mail.Idle));
                sessions = mail.Sessions;
            }

            // Older than the other messages of the inbox, so it takes a preview of its own.
            mail.Deliver("Carla <carla@example.org>", "Fwd: Minutes", "Sun, 13 Dec 2026 09:00:00 +0000",
                "--b\r\nContent-Type: text/plain\r\n\r\nSee below.\r\n--b\r\nContent-Type: message/rfc822\r\nContent-Disposition: attachment; filename=minutes.eml\r\n\r\n" +
                "From: Dario <dario@example.org>\r\nSubject: Minutes\r\n\r\nRead them.\r\n--b--",
                "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b\r\n");
            await job.SelectCell();
            Func<Matrix.Shared.Models.Cell, bool> showsIt = cell => PluginJob.Tree(shownIn(cell)).OfType<Label>().Any(l => l.Text == "Fwd: Minutes");
            Assert.True(await PluginJob.Until(() => previews.Any(showsIt)));

            await job.SelectCell(previews.First(showsIt));
            var reader = PluginJob.Tree(player).OfType<EmailReader>().Single();
            Assert.True(await PluginJob.Until(() => PluginJob.Tree(reader).OfType<Label>().Any(l => l.Text == "minutes.eml")));
        }
    }
}
