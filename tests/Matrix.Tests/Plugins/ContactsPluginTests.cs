/*
 * Tests that drive contact cells in the player through a PluginJob. Each job's user settings are
 * first given an empty contact list, then cells are added by content type or plugin action and the
 * player is opened. Typing a contact selects the job's own add cell, fills the editor's three
 * entries and selects the save cell. Stored reads the user's settings JSON straight from the
 * database without tracking, so every poll sees the latest save. The email test runs a minimal
 * SMTP server on a loopback listener that handles one session and returns the addresses it was
 * given.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Matrix.View.Controls.IControls.DEmail.EmailWriter;
using Matrix.View.Popup.WaitingPopups;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>The user's contacts, typed, saved, browsed and removed by cells in the player.</summary>
    [Collection("Process environment")]
    public class ContactsPluginTests
    {
        /// <summary>
        /// Internal, so other tests can add a contact editor cell.
        /// </summary>
        internal const string EditorType = "Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditor";
        const string PreviewType = "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview";

        /// <summary>A new contact (the add cell touched), its fields typed in the contact editor, saved (the save cell touched).</summary>
        internal static async Task TypeContact(PluginJob job, Shared.Models.Cell save, string name, string phone, string email)
        {
            // With no cell given, the job's own cell is selected, which here is the add cell.
            await job.SelectCell();
            var editor = PluginJob.Tree(job.Player).OfType<ContactEditor>().Single();
            // The entries are set directly; saving reads them when the save cell runs.
            editor.FindByName<Entry>("ContactNameEntry").Text = name;
            editor.FindByName<Entry>("ContactPhoneEntry").Text = phone;
            editor.FindByName<Entry>("ContactEmailEntry").Text = email;
            await job.SelectCell(save);
        }

        [Fact]
        public async Task Contacts_TypedAndSaved_AreBrowsedInThePreview_AndOneRemoved()
        {
            // NoContacts empties the list before the player runs, so Stored counts only contacts
            // saved here.
            await using var job = await PluginJob.Choosing("Contacts", "CO_AddContact", "Add", NoContacts);
            await job.AddCell(EditorType, new ContactEditorConfiguration());
            await job.AddCell(PreviewType, new ContactPreviewConfiguration());
            var save = await job.AddPluginCell("Contacts", "CO_SaveContact");
            var next = await job.AddPluginCell("Contacts", "ShowNextContacts");
            var previous = await job.AddPluginCell("Contacts", "ShowPreviousContacts");
            var remove = await job.AddPluginCell("Contacts", "CO_RemoveContact");
            await job.OpenPlayer();

            await TypeContact(job, save, "Anna", "5550001", "anna@example.org");
            await TypeContact(job, save, "Bruno", "5550002", "");
            // Bruno is stored even though his email is empty.
            Assert.True(await PluginJob.Until(() => Stored(job).Count() == 2));
            Assert.Equal(new[] { "Anna", "Bruno" }, Stored(job).Select(c => c.ContactName));
            Assert.Equal(new[] { "anna@example.org", "" }, Stored(job).Select(c => c.ContactEmailAddress));

            // One preview cell for two contacts: the cells browse them one at a time, from the first again after the last.
            var shown = PluginJob.Tree(PluginJob.Tree(job.Player).OfType<ContactPreview>().Single()).OfType<Label>().Single();
            // Next twice goes from Anna to Bruno, then previous goes back to Anna.
            foreach (var (cell, name) in new[] { (next, "Anna"), (next, "Bruno"), (previous, "Anna") })
            {
                await job.SelectCell(cell);
                // The failure message names both the shown and the expected contact.
                Assert.True(await PluginJob.Until(() => shown.Text == name), "shown " + shown.Text + ", not " + name);
            }

            // The contact last saved is the current one.
            await job.SelectCell(remove);
            // Removing takes Bruno, the contact last saved, and leaves Anna.
            Assert.True(await PluginJob.Until(() => Stored(job).Count() == 1));
            Assert.Equal("Anna", Stored(job).Single().ContactName);
        }

        [Fact]
        public async Task Email_ContactAddedToTheRecipientsByItsCell_ReceivesTheMessageSent()
        {
            // The app takes a port up to 32767.
            var port = HeadTests.FreePort();
            // The port is a string: it is parsed for the listener and passed unparsed as SMTPPort.
            var smtp = new TcpListener(IPAddress.Loopback, int.Parse(port));
            // Started before the job, so the listener is already open when the app connects.
            smtp.Start();
            try
            {
                await using var job = await PluginJob.Choosing("Contacts", "CO_AddContact", "Add", settings =>
                {
                    NoContacts(settings);
                    // The app signs in with these settings against the local server.
                    settings.EmailSettings = new EMailSettings { SMTPServer = "127.0.0.1", SMTPPort = port, UserEmail = "me@example.org", UserPassword = "secret" };
                });
                await job.AddCell(EditorType, new ContactEditorConfiguration());
                await job.AddCell("Matrix.View.Controls.IControls.DEmail.EmailWriter.EmailWriter", new EmailWriterConfiguration());
                var save = await job.AddPluginCell("Contacts", "CO_SaveContact");
                var addToTargets = await job.AddPluginCell("Contacts", "CO_AddToMailTargets");
                var send = await job.AddPluginCell("Email", "DE_SendMessage");
                await job.OpenPlayer();

                await TypeContact(job, save, "Anna", "5550001", "anna@example.org");
                await job.SelectCell(addToTargets);
                // A contact with no address is not added.
                await TypeContact(job, save, "Bruno", "5550002", "");
                // Bruno has no address, so this selection adds no recipient.
                await job.SelectCell(addToTargets);
                // The message written in the email writer.
                var writer = PluginJob.Tree(job.Player).OfType<EmailWriter>().Single();
                // The subject and body editors are found by the path of their Text binding.
                foreach (var (field, text) in new[] { ("MailSubjectText", "Hello"), ("MailBodyText", "Hello Anna") })
                    PluginJob.Tree(writer).OfType<Editor>().Single(e => e.GetBinding(Editor.TextProperty) is Binding b && b.Path == field).Text = text;
                // Started before the send, so the connection is already being awaited.
                var received = Receive(smtp);
                await job.SelectCell(send);

                Assert.True(await Task.WhenAny(received, Task.Delay(20000)) == received, "no message came");
                // Only Anna's address arrives, in angle brackets as it was sent.
                Assert.Equal(new[] { "<anna@example.org>" }, await received);
                // The sending popup closes.
                Assert.True(await PluginJob.Until(() => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any()));
            }
            finally { smtp.Stop(); }
        }

        /// <summary>
        /// Internal, shared by tests that need an empty contact list.
        /// </summary>
        internal static void NoContacts(UserSettings settings) => settings.UserContactsList = new ObservableCollection<UserContact>();

        /// <summary>An SMTP server taking one message from a client that signs in: the recipients it names.</summary>
        static async Task<string[]> Receive(TcpListener listener)
        {
            // Takes one client and ends after its QUIT.
            using var client = await listener.AcceptTcpClientAsync();
            using var reader = new StreamReader(client.GetStream());
            // CRLF line ends as SMTP needs them, with each reply flushed at once.
            using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var recipients = new List<string>();
            await writer.WriteLineAsync("220 localhost ESMTP");
            var signingIn = false;
            // Stops at QUIT or when the client closes the stream.
            for (var line = await reader.ReadLineAsync(); line != null && line != "QUIT"; line = await reader.ReadLineAsync())
            {
                var answer = "250 ok";
                // EHLO gets a two-line reply that offers AUTH PLAIN.
                if (line.StartsWith("EHLO"))
                    answer = "250-localhost\r\n250 AUTH PLAIN";
                else if (line == "AUTH PLAIN")
                    answer = "334 ";
                else if (line.StartsWith("AUTH PLAIN ") || signingIn)
                    answer = "235 welcome";
                else if (line.StartsWith("RCPT TO:"))
                    recipients.Add(line.Substring(8));
                else if (line == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    // The message body is read and dropped up to the lone "." line; "250 ok"
                    // follows.
                    while (await reader.ReadLineAsync() != ".") { }
                }
                // True only right after a bare "AUTH PLAIN", so the next line, carrying the
                // credentials, gets "235 welcome".
                signingIn = line == "AUTH PLAIN";
                await writer.WriteLineAsync(answer);
            }
            await writer.WriteLineAsync("221 bye");
            return recipients.ToArray();
        }

        /// <summary>The contacts of the user's settings as the database holds them.</summary>
        static System.Collections.Generic.IEnumerable<UserContact> Stored(PluginJob job) =>
            JsonConvert.DeserializeObject<UserSettings>(App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == job.User.ID).UserSettings).UserContactsList;
    }
}
