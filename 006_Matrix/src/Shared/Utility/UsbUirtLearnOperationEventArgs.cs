/*
 * Event data for a learn operation: received and result codes, a cancelled flag, a user state
 * object and any error.
 */
using System;

namespace Matrix.Shared.Utility
{
	public class UsbUirtLearnOperationEventArgs : EventArgs
	{
		public string ReceiveCode { get; set; }

		public string Code { get; set; }
		public bool Cancelled { get; set; }
		public Object UserState { get; set; }
		public Exception Error { get; set; }
	}
}
