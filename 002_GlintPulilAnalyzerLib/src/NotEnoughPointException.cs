using System;
using System.Linq;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Thrown when a target has too few usable samples to calibrate.
    /// </summary>
    [Serializable]
    public class NotEnoughPointException : Exception
    {
        /// <summary>
        /// Holds "used / required", for example "12 / 20".
        /// </summary>
        public string pointData { get; }

        public NotEnoughPointException()
        {
        }

        /// <summary>
        /// The second argument is not an inner exception, unlike the next overload.
        /// </summary>
        public NotEnoughPointException(string message, string pointData)
            : base(message)
        {
            this.pointData = pointData;
        }

        public NotEnoughPointException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client.
        protected NotEnoughPointException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
