using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace MapOperator.Runtime.Providers.Downloaders
{
    /// <summary>
    /// Accepts a server certificate only if it parses, an X509 chain can be built for it and it is
    /// issued for the host the request goes to.
    /// </summary>
    public class BypassCertificate : CertificateHandler
    {
        private readonly string _host;

        public BypassCertificate(string host)
        {
            _host = host;
        }

        protected override bool ValidateCertificate(byte[] certificateData)
        {
            // Empty or missing certificate data is rejected without parsing.
            if (certificateData == null || certificateData.Length == 0)
                return false;

            try
            {
                var certificate = new X509Certificate2(certificateData);
                using var chain = new X509Chain();
                return chain.Build(certificate) && certificate.MatchesHostname(_host);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
