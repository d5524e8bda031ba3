/*
 * Declares the native PlaySound entry in CoreDll.DLL, taking sound bytes, a module handle and
 * flags.
 */
using System;
using System.Runtime.InteropServices;

class CWavePlayerExternalInvokes
{
    // declare interop signature
    [DllImport( "CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true )]
    public static extern int PlaySound(byte[] szSound, IntPtr hMod, int flags);
}
