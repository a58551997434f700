/*
 * Wraps a native pointer so interop code can pass it along without reading it.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_CPRC_sc_player {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_CPRC_sc_player(IntPtr cPtr, bool futureUse) {
    // Naming this object as the wrapper keeps it from being collected while a native call uses the
    // pointer.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_CPRC_sc_player() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_CPRC_sc_player obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
