using System;
using System.IO;
using System.Runtime.InteropServices;

class CWavePlayer
{
    public static int SND_SYNC = 0x0000;
    public static int SND_ASYNC = 0x0001;
    public static int SND_NODEFAULT = 0x0002;
    public static int SND_MEMORY = 0x0004;
    public static int SND_LOOP = 0x0008;
    public static int SND_NOSTOP = 0x0010;
    public static int SND_NOWAIT = 0x00002000;
    public static int SND_ALIAS = 0x00010000;
    public static int SND_ALIAS_ID = 0x00110000;
    public static int SND_FILENAME = 0x00020000;
    public static int SND_RESOURCE = 0x00040004;

    public static byte[] CreateSound(Stream pStream)
    {
        // Stays null when reading fails, so callers get null instead of an exception.
        byte[] _ReturnSound = null;

        try
        {
            // One array is sized from the stream's Length, so the stream must support Length and
            // its size must fit in an int.
            int _Len = (int)pStream.Length;

            _ReturnSound = new byte[_Len];

            pStream.Read(_ReturnSound, 0, _Len);
        }
        catch (System.Exception ex)
        {
            CDebug.Debug(ex.Message);
        }

        return _ReturnSound;
    }

    // The sound that plays now, pinned for as long as it may play.
    private static GCHandle m_pPlaying;

    public static void Play(byte[] aSound)
    {
        // see CWavePlayerExternalInvokes
        try
        {
            // SND_MEMORY makes the array itself the sound data, and SND_ASYNC returns without
            // waiting for playback to finish, so the array stays pinned until the next sound
            // stops this one.
            GCHandle pPrevious = m_pPlaying;
            m_pPlaying = GCHandle.Alloc(aSound, GCHandleType.Pinned);
            try
            {
                CWavePlayerExternalInvokes.PlaySound(aSound, IntPtr.Zero, SND_ASYNC | SND_MEMORY);
            }
            finally
            {
                if (pPrevious.IsAllocated) pPrevious.Free();
            }
        }
        catch (System.Exception ex)
        {
            CDebug.Debug(ex.Message);
        }
    }
}
