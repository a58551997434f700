/*
 * Pairs an integer error code with a native user pointer.
 */
using System;

namespace VALMETRO.NET.SDK
{
    public struct tDSCallback
    {
        public int iError;
        public IntPtr pUser;
    }
}
