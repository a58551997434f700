/*
 * Three infrared emitter kinds, numbered 0 to 2 in declaration order.
 */
namespace Matrix.Shared.Enums
{
    public enum EmittersEnum
    {
        UsbUirt,
        GeekLinkGt1,
        AmazonFireOs
    }
}
