/*
 * Groups a mail message's index, MailKit unique identifier and message flags into one mutable
 * record.
 */
namespace Matrix.Shared.Utility
{
    using MailKit;
    using System;

    public class MessageInfo
    {
        public int Index { get; set; }

        public UniqueId UniqueId { get; set; }

        public MessageFlags Flags { get; set; }
    
    }
}
