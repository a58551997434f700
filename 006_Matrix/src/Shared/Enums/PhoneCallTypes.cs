/*
 * Four phone call kinds; LostCall is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum PhoneCallTypes
    {
        LostCall,
        OutgoingCall,
        IncomingCall,
        UnansweredCall
    }
}
