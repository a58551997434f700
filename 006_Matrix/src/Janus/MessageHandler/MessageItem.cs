/*
 * Describes one outgoing message for the MessageHandler queue: the payload, an optional tag and
 * block position, the timeout, retry count and priority, and the regex patterns with callbacks
 * that recognise its reply. Most public constructors feed a private one that fills every setting.
 * They pass -1 for a timeout or retry count that isn't given and 0 for priority. markAsQueued and
 * getQueueAge record when the item entered a queue and report its age in whole seconds. Each item
 * registers its own debug printer through Manager.
 */
using System;
namespace Janus.MessageHandler
{
    using Crestron.SimplSharp;
    using System.Collections.Generic;
    using Janus.Debug;


    internal class MessageItem
    {
        Janus.Debug.Printer _debug;
        /// <summary>
        /// Ticks when we were queued - negative when never queued
        /// </summary>
        private long _queueTimestamp = -1;

        [field: NonSerialized()] public MessageTimedOutDelegate OnTimeout;

        /// <summary>
        /// Unlike the other constructors, this leaves Timeout and Priority at 0 and Message, Tag
        /// and ResponseExpectedWithFunction null; only Retries is set to -1.
        /// </summary>
        public MessageItem()
        {
            InhibitTimer = false;
            // This constructor assigns _debug as well, so DebugSystem can be read on an item built
            // this way.
            _debug = Manager.CreatePrinter(this);
            this.Retries = -1;
        }

        public string DebugSystem
        {
            get { return _debug.Name; }
        }

        /// <summary>
        /// Copies the message, tag, block position, timeout and retry count, plus the same response
        /// dictionary instance, so pattern changes on one item show up in the copy. Priority is
        /// reset to 0, and OnTimeout, InhibitTimer and the queue time are not carried over.
        /// </summary>
        public MessageItem(MessageItem messageItem)
            : this(messageItem.Message, messageItem.Tag, messageItem.TagBlock, messageItem.Timeout, messageItem.ResponseExpectedWithFunction, messageItem.Retries, 0)
        {

        }

        public MessageItem(object message)
            : this(message, null, BlockTagsType.NONE, -1, null, -1, 0)
        {

        }

        private MessageItem(object message, string tag, BlockTagsType tagBlock, int timeout,
            Dictionary<string, Action<string>> responseExpectedWithFunction, int retries, int priority)
        {
            // With Manager.UseHashCodeByDefault set, each item gets a name containing its hash
            // code; otherwise all items share one name under the MessageItem type.
            _debug = Manager.CreatePrinter(this);
            this.Message = message;
            this.Tag = tag;
            this.TagBlock = tagBlock;
            this.ResponseExpectedWithFunction = responseExpectedWithFunction;
            this.Timeout = timeout;
            this.Retries = retries;
            this.Priority = priority;
        }
        /// <summary>
        /// Constructor for message item
        /// </summary>
        public MessageItem(object message, int timeout)
            : this(message, null, BlockTagsType.NONE, timeout, null, -1, 0)
        {

        }

        public MessageItem(object message, int timeout, int retries)
            : this(message, null, BlockTagsType.NONE, timeout, null, retries, 0)
        {

        }

        public MessageItem(object message, string tag)
            : this(message, tag, BlockTagsType.NONE, -1, null, -1, 0)
        {
        }

        public MessageItem(object message, string tag, int timeout)
            : this(message, tag, BlockTagsType.NONE, timeout, null, -1, 0)
        {
        }

        public MessageItem(object message, string tag, int timeout, int retries)
            : this(message, tag, BlockTagsType.NONE, timeout, null, retries, 0)
        {
        }

        public MessageItem(object message, string tag, BlockTagsType Position, int timeout)
            : this(message, tag, Position, timeout, null, -1, 0)
        {

        }

        public MessageItem(object message, string tag, BlockTagsType Position, int timeout, int retries)
            : this(message, tag, Position, timeout, null, retries, 0)
        {

        }

        /// <summary>
        /// The priority argument is passed on and sets Priority.
        /// </summary>
        public MessageItem(object message, string tag, BlockTagsType Position, int timeout, int retries, int priority)
            : this(message, tag, Position, timeout, null, retries, priority)
        {

        }

        /// <summary>
        /// Constructor to set up an expected response
        /// </summary>
        public MessageItem(object message, string tag, BlockTagsType Position, int timeout, Dictionary<string, Action<string>> responseExpectedWithFunction)
            : this(message, tag, Position, timeout, responseExpectedWithFunction, -1, 0)
        {

        }

        public MessageItem(object message, Dictionary<string, Action<string>> responseExpectedWithFunction)
            : this(message, null, BlockTagsType.NONE, -1, responseExpectedWithFunction, -1, 0)
        {

        }

        /// <summary>
        /// Flag when we are queued
        /// </summary>
        public void markAsQueued()
        {
            // Calling this again restarts the age count.
            this._queueTimestamp = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// How long have we been in the Queue (s)
        /// </summary>
        public long getQueueAge()
        {
            // Items never marked report 0.
            if (this._queueTimestamp < 0)
            {
                return 0;
            }
            // DateTime ticks are 100 ns, so there are 10,000,000 per second, and integer division
            // truncates: 25,000,000 ticks gives 2.
            return (System.DateTime.Now.Ticks - this._queueTimestamp) / 10000000;
        }

        public bool InhibitTimer;
        public object Message { get; set; }
        /// <summary>
        /// Keys are regex patterns tried against received input. AVSwitchMessageHandler passes the
        /// whole received buffer to the callback of the first matching key.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Action<string>> ResponseExpectedWithFunction { get; set; }
        public int Retries;
        public int Priority { get; set; }
        public string Tag { get; set; }
        public int Timeout { get; set; }
        public BlockTagsType TagBlock { get; set; }

    }
}
