using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>The user's contacts, typed, saved, browsed and removed by cells in the player.</summary>
    [Collection("Process environment")]
    public class ContactsPluginTests
    {
        const string EditorType = "Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditor";
        const string PreviewType = "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview";

        /// <summary>A new contact (the add cell touched), its fields typed in the contact editor, saved (the save cell touched).</summary>
        internal static async Task TypeContact(PluginJob job, Shared.Models.Cell save, string name, string phone, string email)
        {
            await job.SelectCell();
            var editor = PluginJob.Tree(job.Player).OfType<ContactEditor>().Single();
            editor.FindByName<Entry>("ContactNameEntry").Text = name;
            editor.FindByName<Entry>("ContactPhoneEntry").Text = phone;
            editor.FindByName<Entry>("ContactEmailEntry").Text = email;
            await job.SelectCell(save);
        }

        [Fact]
        public async Task Contacts_TypedAndSaved_AreBrowsedInThePreview_AndOneRemoved()
        {
            using var job = await PluginJob.Choosing("Contacts", "CO_AddContact", "Add");
            await job.AddCell(EditorType, new ContactEditorConfiguration());
            await job.AddCell(PreviewType, new ContactPreviewConfiguration());
            var save = await job.AddPluginCell("Contacts", "CO_SaveContact");
            var next = await job.AddPluginCell("Contacts", "ShowNextContacts");
            var previous = await job.AddPluginCell("Contacts", "ShowPreviousContacts");
            var remove = await job.AddPluginCell("Contacts", "CO_RemoveContact");
            await job.OpenPlayer();

            await TypeContact(job, save, "Anna", "5550001", "anna@example.org");
            await TypeContact(job, save, "Bruno", "5550002", "");
            Assert.True(await PluginJob.Until(() => Stored(job).Count() == 2));
            Assert.Equal(new[] { "Anna", "Bruno" }, Stored(job).Select(c => c.ContactName));
            Assert.Equal(new[] { "anna@example.org", "" }, Stored(job).Select(c => c.ContactEmailAddress));

            // One preview cell for two contacts: the cells browse them one at a time, from the first again after the last.
            var shown = PluginJob.Tree(PluginJob.Tree(job.Player).OfType<ContactPreview>().Single()).OfType<Label>().Single();
            foreach (var (cell, name) in new[] { (next, "Anna"), (next, "Bruno"), (previous, "Anna") })
            {
                await job.SelectCell(cell);
                Assert.True(await PluginJob.Until(() => shown.Text == name), "shown " + shown.Text + ", not " + name);
            }

            // The contact last saved is the current one.
            await job.SelectCell(remove);
            Assert.True(await PluginJob.Until(() => Stored(job).Count() == 1));
            Assert.Equal("Anna", Stored(job).Single().ContactName);
        }

        /// <summary>The contacts of the user's settings as the database holds them.</summary>
        static System.Collections.Generic.IEnumerable<UserContact> Stored(PluginJob job) =>
            JsonConvert.DeserializeObject<UserSettings>(App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == job.User.ID).UserSettings).UserContactsList;
    }
}
