/*
 * Event data for a scan step, carrying a text message and the accessibility button it concerns.
 */
using System;
using Matrix.Shared.Interfaces;
namespace Matrix.Shared.ViewModels
{
	public class ScanEventArgs : EventArgs
	{
        public string Message { get; set; }
        public IAccessibilityButton Button { get; set; }
	}
}
