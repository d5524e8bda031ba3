/*
 * Provides a certificate policy that accepts a server certificate only when its reported problem
 * code is zero.
 */
using System.Net;

internal class CCertExternalInvokes
{
}
internal class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
{
    public bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem)
    {
        return certificateProblem == 0;
    }
}
