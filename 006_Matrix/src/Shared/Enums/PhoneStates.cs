/*
 * Phone connection and call states; Disconnected is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum PhoneStates
    {
        Disconnected,
        ConnectedWithoutInfo,
        IncomingCallStart,
        OutgoingCallStart,
        CallAcepted,
        CallEnded
    }
}
