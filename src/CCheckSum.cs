/*
 * Computes MD5 and SHA-1 digests of files or byte arrays and returns them as lowercase hex
 * strings, or null when anything throws. The file overloads go through one static mutex, taking it
 * before opening the file and releasing it on success or failure unless the caller passes
 * bSkipMutex. Initialize swaps in a caller-supplied mutex so other code can share the same lock.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Security.Cryptography;

internal class CCheckSum
{
    /// <summary>
    /// Shared lock for the file overloads; the default instance lets hashing work even if
    /// Initialize is never called.
    /// </summary>
    private static Mutex m_pMutex = new Mutex();

    /// <summary>
    /// Call before any hashing starts, because each file overload waits on and releases whatever
    /// m_pMutex holds at that moment.
    /// </summary>
    public static void Initialize(Mutex pMutex)
    {
        m_pMutex = pMutex;
    }

    public static String MD5Sum(String sFile)
    {
        return MD5Sum(sFile, false);
    }

    public static String MD5Sum(String sFile, bool bSkipMutex)
    {
        String sRet = null;
        FileStream toHash = null;

        try
        {
            // Passing true skips both this wait and the matching release on either path below.
            if (!bSkipMutex) m_pMutex.WaitOne();

            // FileShare.Read lets other readers open the file during hashing while writers are
            // refused.
            toHash = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            
            HashAlgorithm sum = new MD5CryptoServiceProvider();
            byte[] result = sum.ComputeHash(toHash);

            StringBuilder sbHash = new StringBuilder();
            // Each of the 16 digest bytes becomes two hex digits, giving 32 characters; for
            // example, byte 0x0A becomes 0a.
            for (int i = 0; i < result.Length; i++)
                sbHash.Append(result[i].ToString("x2"));

            sRet = sbHash.ToString().ToLower();

            toHash.Close();
            if (!bSkipMutex) m_pMutex.ReleaseMutex();
        }
        catch (Exception e)
        {
            // Any failure, such as a missing file, releases the lock and yields null; Close is
            // guarded because toHash is still null if opening failed.
            if (!bSkipMutex) m_pMutex.ReleaseMutex();
            try { toHash.Close(); } catch (Exception ee) {}
            sRet = null;
        }

        return sRet;
    }

    /// <summary>
    /// Hashes an in-memory buffer without the mutex; a null buffer makes ComputeHash throw, so the
    /// result is null.
    /// </summary>
    public static String MD5Sum(byte[] aBuffer)
    {
        String sRet = null;

        try
        {
            HashAlgorithm sum = new MD5CryptoServiceProvider();
            byte[] result = sum.ComputeHash(aBuffer);

            StringBuilder sbHash = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sbHash.Append(result[i].ToString("x2"));

            sRet = sbHash.ToString().ToLower();
        }
        catch (Exception e)
        {
            sRet = null;
        }

        return sRet;
    }


    public static String SHA1Sum(String sFile)
    {
        return SHA1Sum(sFile, false);
    }

    /// <summary>
    /// Same locking and cleanup as the MD5 file overload, but the 20-byte SHA-1 digest gives 40 hex
    /// characters.
    /// </summary>
    public static String SHA1Sum(String sFile, bool bSkipMutex)
    {
        String sRet = null;
        FileStream toHash = null;

        try
        {
            if (!bSkipMutex) m_pMutex.WaitOne();

            toHash = new FileStream(sFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            
            HashAlgorithm sum = new SHA1CryptoServiceProvider();
            byte[] result = sum.ComputeHash(toHash);

            StringBuilder sbHash = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sbHash.Append(result[i].ToString("x2"));

            sRet = sbHash.ToString().ToLower();

            toHash.Close();
            if (!bSkipMutex) m_pMutex.ReleaseMutex();
        }
        catch (Exception e)
        {
            if (!bSkipMutex) m_pMutex.ReleaseMutex();
            try { toHash.Close(); } catch (Exception ee) { }
            sRet = null;
        }

        return sRet;
    }

    /// <summary>
    /// Buffer counterpart with no locking; returns null if hashing throws.
    /// </summary>
    public static String SHA1Sum(byte[] aBuffer)
    {
        String sRet = null;

        try
        {
            HashAlgorithm sum = new SHA1CryptoServiceProvider();
            byte[] result = sum.ComputeHash(aBuffer);

            StringBuilder sbHash = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
                sbHash.Append(result[i].ToString("x2"));

            sRet = sbHash.ToString().ToLower();
        }
        catch (Exception e)
        {
            sRet = null;
        }

        return sRet;
    }
}
