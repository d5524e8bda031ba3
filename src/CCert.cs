/*
 * Installs a process-wide server certificate callback through ServicePointManager, guarded by a
 * static flag so it is set only once. The callback and the policy class both accept a certificate
 * only when no problem is reported.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

public class TrustAllCertificatePolicy
{
    public TrustAllCertificatePolicy()
    { }

    public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
    {
        // Accepts only when the reported problem code is zero.
        return certificateProblem == 0;
    }
}

class CCert
{
    public static string m_sLastError;

    static bool m_bCertificateValidationsDisabled;
    public static void DisableCertificateValidations()
    {
        if (!m_bCertificateValidationsDisabled)
        {
            ServicePointManager.ServerCertificateValidationCallback = ValidationCallback;

            m_bCertificateValidationsDisabled = true;
        }
    }

    private static bool ValidationCallback(object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // Any SslPolicyErrors flag, such as a name mismatch or a chain error, makes the callback
        // reject the certificate.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
