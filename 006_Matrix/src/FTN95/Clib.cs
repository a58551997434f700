/*
 * Declares an empty sealed class, visible only inside its assembly, in the FTN95 namespace.
 */
using Interop = System.Runtime.InteropServices;
using FTN95;

namespace FTN95
{
   sealed internal class Clib
   {
   }
}
