/*
 * Runs email plugin actions: Execute gates on the parameter and current configuration, then
 * RunConfig turns a "DE_ShowMessages" action into a MailKit folder attribute broadcast through
 * MessagingCenter, and hands any other action to PluginBase.
 */
using System;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using SkiaSharp;

namespace Matrix.Shared.Plugins.Email
{
    public class DEmailPlugin : PluginBase
    {
        public override async Task Execute(object parameter)
        {
            // CanRunConfig is checked against the name "EmailConfiguration"; if it fails or no
            // configuration is current, the call returns quietly.
            if (!CanRunConfig(parameter, "EmailConfiguration") || CurrentConfiguration == null)
                return;
            await RunConfig(CurrentConfiguration);
        }
        public override async Task RunConfig(object conf)
        {
            // A non-DEmailConfiguration argument, or one without work item data, ends the call
            // with no action or error.
            var ec = conf as DEmailConfiguration;
            if (ec == null)
                return;
            if (ec.PluginWorkItemData == null)
                return;
            if (ec.PluginWorkItemData.ActionValue == "DE_ShowMessages")
            {
                // The switch overwrites the zero start in every case, and unlisted folder values
                // fall back to Inbox.
                MailKit.FolderAttributes fa = 0;
                switch (ec.SelectedFolderAttribute)
                {
                    case EmailFolders.InboxEmailFolder:
                        fa = MailKit.FolderAttributes.Inbox;
                        break;
                    case EmailFolders.SentEmailFolder:
                        fa = MailKit.FolderAttributes.Sent;
                        break;
                    case EmailFolders.JunkEmailFolder:
                        fa = MailKit.FolderAttributes.Junk;
                        break;
                    case EmailFolders.TrashEmailFolder:
                        fa = MailKit.FolderAttributes.Trash;
                        break;
                    case EmailFolders.DraftsEmailFolder:
                        fa = MailKit.FolderAttributes.Drafts;
                        break;
                    case EmailFolders.FlaggedEmailFolder:
                        fa = MailKit.FolderAttributes.Flagged;
                        break;
                    case EmailFolders.ImportantEmailFolder:
                        fa = MailKit.FolderAttributes.Important;
                        break;
                    default:
                        fa = MailKit.FolderAttributes.Inbox;
                        break;

                }
                // Receivers must subscribe with this exact message text, DEmailPlugin as sender
                // and a FolderAttributes argument.
                Xamarin.Forms.MessagingCenter.Send(this, "ShowEmailMessagesByFolderAttributes", fa);
            }
            else
            {
                await base.RunConfig(conf);
            }
        }
    }
}
