/*
 * Holds an opaque native pointer in a HandleRef for interop calls, and getCPtr turns a null
 * wrapper into a zero pointer.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_CPRC_sc_audio {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_CPRC_sc_audio(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_CPRC_sc_audio() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_CPRC_sc_audio obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
