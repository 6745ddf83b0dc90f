using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Brimerix.UiCommon
{
    using System;

    public class CertificateVerifier

    {
        private static readonly string TAG = typeof(CertificateVerifier).Name;

        public static bool VerifyCertificates(string fileName)
        {
            if (ProcessSecurity.SkipSecurity("'" + fileName + "' certificate validation"))
            {
                return true;
            }
            X509Certificate2Collection certsCollection = GetAppCertificates(fileName);
            if (certsCollection == null)
            {
                Logger.Log(level_enum.LL_ERROR, "No approved certificates were found in " + fileName);
                return false;
            }

            // Iterate through each certificate using an IEnumerator, and
            // display information.
            Logger.Log(level_enum.LL_INFO, string.Format("WinVerifyTrust for {0} returned {1}", fileName, certsCollection.Count));
            X509Certificate2Enumerator enumerator = certsCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 x509 = enumerator.Current;
                try
                {
                    byte[] rawData = x509.RawData;
                    Logger.Log(string.Format("Subject: {0}", x509.Subject));
                    var result = (x509.Verify() && x509.Subject.Contains("CN=BRIMERIX TECHNOLOGIES LTD"));
                    x509.Reset();
                    if (result)
                    {
                        Logger.Log("Certificate of " + fileName + " verified");
                        return true;
                    }
                    else
                    {
                        Logger.Log("Certificate of " + fileName + " found but not verified");
                    }

                }
                catch (CryptographicException)
                {
                    Logger.Log(level_enum.LL_WARNING, "Information could not be written out for this certificate.");
                    return false;
                }
            }
            Logger.Log(level_enum.LL_ERROR, "No approved certificates were found in " + fileName);

            return false;
        }

        private static X509Certificate2Collection GetAppCertificates(string fileName)
        {

            try
            {
                //Load the certificate from the local file
                X509Certificate2 authenticode = new X509Certificate2(fileName);

                X509Chain chain = new X509Chain();
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;

                if (!chain.Build(authenticode))
                {
                    foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                    {
                        if ((chainStatus.Status & X509ChainStatusFlags.UntrustedRoot) == X509ChainStatusFlags.UntrustedRoot)
                        {
                            continue;   // we'll get this since the chain will build only with a trusted root - it will be an element of a chain.
                        }
                    }

                }
                //Export X509Certificate2 object to X509Certificate2Collection
                X509Certificate2Collection fromLocalFile = new X509Certificate2Collection();
                foreach (X509ChainElement cert in chain.ChainElements)
                {
                    fromLocalFile.Add(cert.Certificate);
                }
                return fromLocalFile;
            }
            catch (CryptographicException ex)
            {
                Logger.Log(level_enum.LL_ERROR, string.Format("Error {0} : {1}", ex.GetType(), ex.Message));
                Logger.Log(level_enum.LL_ERROR, string.Format("Couldn’t parse the certificate.Be sure it is a X.509 certificate"));
            }
            return null;
        }
    }
}
