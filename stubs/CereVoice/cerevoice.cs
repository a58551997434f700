// Stand-in for the CereProc CereVoice SDK's SWIG wrappers (cerevoice_eng, cerevoice_aud and their pointer types), which
// the SDK generates into the project that uses it: compiled into the UWP head beside its own SWIGTYPE files. No CereVoice
// engine runs here, so no voice loads (its licence files cannot be checked) and no channel speaks.
using System;
using System.Runtime.InteropServices;

public enum CPRC_VOICE_LOAD_TYPE { CPRC_VOICE_LOAD = 0, CPRC_VOICE_LOAD_EMB = 1, CPRC_VOICE_LOAD_EMB_AUDIO = 2, CPRC_VOICE_LOAD_TP = 3 }
public enum CPRC_ABUF_TRANS_TYPE { CPRC_ABUF_TRANS_PHONE = 0, CPRC_ABUF_TRANS_WORD = 1, CPRC_ABUF_TRANS_MARK = 2, CPRC_ABUF_TRANS_ERROR = 3 }

public class SWIGTYPE_p_CPRCEN_engine
{
    private HandleRef swigCPtr;
    internal SWIGTYPE_p_CPRCEN_engine(IntPtr cPtr, bool futureUse) { swigCPtr = new HandleRef(this, cPtr); }
}

public class SWIGTYPE_p_CPRC_abuf
{
    private HandleRef swigCPtr;
    internal SWIGTYPE_p_CPRC_abuf(IntPtr cPtr, bool futureUse) { swigCPtr = new HandleRef(this, cPtr); }
}

public class SWIGTYPE_p_CPRC_abuf_trans
{
    private HandleRef swigCPtr;
    internal SWIGTYPE_p_CPRC_abuf_trans(IntPtr cPtr, bool futureUse) { swigCPtr = new HandleRef(this, cPtr); }
}

public class cerevoice_eng
{
    public delegate void ChannelCallback(IntPtr abufp, IntPtr userdatap);

    /// <summary>
    /// Wraps a null pointer here, whereas the real call returns a handle to a newly created engine.
    /// </summary>
    public static SWIGTYPE_p_CPRCEN_engine CPRCEN_engine_new() => new SWIGTYPE_p_CPRCEN_engine(IntPtr.Zero, false);

    /// <summary>0: the voice did not load.</summary>
    public static int CPRCEN_engine_load_voice(SWIGTYPE_p_CPRCEN_engine eng, string voicef, string configf, CPRC_VOICE_LOAD_TYPE type, string licensef, string root_certf, string certf, string keyf) => 0;

    /// <summary>
    /// Always 0 here, which is the value the real SDK returns when no channel could be opened.
    /// </summary>
    public static int CPRCEN_engine_open_channel(SWIGTYPE_p_CPRCEN_engine eng, string iso_language_code, string iso_region_code, string voice_name, string srate) => 0;

    public static string CPRCEN_channel_get_voice_info(SWIGTYPE_p_CPRCEN_engine eng, int chan, string key) => "0";

    public static void SetChannelCallback(SWIGTYPE_p_CPRCEN_engine eng, int chan, ChannelCallback callback) { }

    public static int CPRCEN_engine_channel_speak(SWIGTYPE_p_CPRCEN_engine eng, int chan, string text, int textlen, int flush) => 0;

    public static int CPRC_abuf_wav_mk(SWIGTYPE_p_CPRC_abuf abuf) => 0;
    /// <summary>
    /// Returns -1 here against wav_mk's 0, so a loop from mk up to done adds no samples. In the
    /// real SDK the two give the bounds of the audio just produced.
    /// </summary>
    public static int CPRC_abuf_wav_done(SWIGTYPE_p_CPRC_abuf abuf) => -1;
    public static int CPRC_abuf_added_wav_sz(SWIGTYPE_p_CPRC_abuf abuf) => 0;
    public static short CPRC_abuf_wav(SWIGTYPE_p_CPRC_abuf abuf, int i) => 0;
    public static int CPRC_abuf_trans_mk(SWIGTYPE_p_CPRC_abuf abuf) => 0;
    public static int CPRC_abuf_trans_done(SWIGTYPE_p_CPRC_abuf abuf) => -1;
    public static SWIGTYPE_p_CPRC_abuf_trans CPRC_abuf_get_trans(SWIGTYPE_p_CPRC_abuf abuf, int i) => new SWIGTYPE_p_CPRC_abuf_trans(IntPtr.Zero, false);
    public static string CPRC_abuf_trans_name(SWIGTYPE_p_CPRC_abuf_trans trans) => "";
    public static float CPRC_abuf_trans_start(SWIGTYPE_p_CPRC_abuf_trans trans) => 0;
    public static float CPRC_abuf_trans_end(SWIGTYPE_p_CPRC_abuf_trans trans) => 0;
    public static CPRC_ABUF_TRANS_TYPE CPRC_abuf_trans_type(SWIGTYPE_p_CPRC_abuf_trans trans) => CPRC_ABUF_TRANS_TYPE.CPRC_ABUF_TRANS_ERROR;
}

public class cerevoice_aud
{
    public static SWIGTYPE_p_CPRC_sc_player CPRC_sc_player_new(int sample_rate) => new SWIGTYPE_p_CPRC_sc_player(IntPtr.Zero, false);
    public static int CPRC_sc_audio_stop(SWIGTYPE_p_CPRC_sc_player player) => 0;
    public static int CPRC_sc_audio_busy(SWIGTYPE_p_CPRC_sc_player player) => 0;
    public static void CPRC_sc_sleep_msecs(int msecs) => System.Threading.Thread.Sleep(msecs);
    public static int CPRC_sc_player_delete(SWIGTYPE_p_CPRC_sc_player player) => 0;
}
