/*
 * One call-history record: the contact, when the call happened, how long it lasted and its
 * PhoneCallTypes value.
 */
using System;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility.Phone
{
    public class LoggedCall
    {
        public CallContact Contact { get; set; }
        
        public DateTime DateTime { get; set; }
        
        public TimeSpan Duration { get; set; }
        
        public PhoneCallTypes CallType { get; set; }
    }
}
