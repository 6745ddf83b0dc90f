/*
 * Decides whether a file carries a valid signature from one approved publisher. VerifyCertificates
 * lets ProcessSecurity.SkipSecurity bypass the whole check. Otherwise it asks GetAppCertificates
 * for the signer's certificate chain. That method first calls VerifyFileSignature, which runs
 * WinVerifyTrust on the file, and only when that returns 0 does it load the embedded signer
 * certificate and build its chain. VerifyCertificates then walks the chain elements and accepts
 * the file on the first certificate that passes Verify and whose subject contains the fixed
 * organisation name.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Brimerix.UiCommon
{
    using System;

    public class CertificateVerifier

    {
        private static readonly string TAG = typeof(CertificateVerifier).Name;

        /// <summary>
        /// Returns true when checks are skipped, or when some chain element both verifies and names
        /// the organisation. It returns false when no chain was obtained, when no element
        /// qualifies, or when reading an element throws a CryptographicException.
        /// </summary>
        public static bool VerifyCertificates(string fileName)
        {
            if (ProcessSecurity.SkipSecurity("'" + fileName + "' certificate validation"))
            {
                return true;
            }
            X509Certificate2Collection certsCollection = GetAppCertificates(fileName);
            // Null covers both a failed WinVerifyTrust check and a certificate that could not be
            // parsed; GetAppCertificates has already logged which one it was.
            if (certsCollection == null)
            {
                Logger.Log(level_enum.Error, "No approved certificates were found in " + fileName);
                return false;
            }

            // Iterate through each certificate using an IEnumerator, and
            // display information.
            Logger.Log(level_enum.Info, string.Format("WinVerifyTrust for {0} returned {1}", fileName, certsCollection.Count));
            X509Certificate2Enumerator enumerator = certsCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                X509Certificate2 x509 = enumerator.Current;
                try
                {
                    Logger.Log(string.Format("Subject: {0}", x509.Subject));
                    // Verify builds a fresh chain under the default policy, so unlike the chain in
                    // GetAppCertificates it does not ignore expired certificates. The subject test
                    // is a case-sensitive ordinal substring match.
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
                    // A CryptographicException on any element ends the whole check with false
                    // instead of moving on to the next element.
                    Logger.Log(level_enum.Warning, "Information could not be written out for this certificate.");
                    return false;
                }
            }
            Logger.Log(level_enum.Error, "No approved certificates were found in " + fileName);

            return false;
        }

        private static X509Certificate2Collection GetAppCertificates(string fileName)
        {

            try
            {
                // The file's signature over its content must hold first: the embedded signer
                // certificate alone says nothing of bytes changed after signing.
                int trustResult = VerifyFileSignature(fileName);
                // Any nonzero WinVerifyTrust result rejects the file; the code is logged as eight
                // hex digits, e.g. -1 prints as 0xFFFFFFFF.
                if (trustResult != 0)
                {
                    Logger.Log(level_enum.Error, string.Format("WinVerifyTrust for {0} failed with 0x{1:X8}", fileName, trustResult));
                    return null;
                }

                //Load the certificate from the local file
                X509Certificate2 authenticode = new X509Certificate2(fileName);

                // The chain starts from the signer certificate that the X509Certificate2
                // constructor read out of the signed file; a file with no readable certificate has
                // already thrown CryptographicException into the catch below.
                X509Chain chain = new X509Chain();
                // IgnoreNotTimeValid lets the chain build even when a certificate in it has
                // expired, so an expired signer certificate still yields its elements here.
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
                // Elements are collected whether or not Build succeeded, so a partial or untrusted
                // chain still reaches the per-certificate tests in VerifyCertificates.
                foreach (X509ChainElement cert in chain.ChainElements)
                {
                    fromLocalFile.Add(cert.Certificate);
                }
                return fromLocalFile;
            }
            catch (CryptographicException ex)
            {
                Logger.Log(level_enum.Error, string.Format("Error {0} : {1}", ex.GetType(), ex.Message));
                Logger.Log(level_enum.Error, string.Format("Couldn’t parse the certificate.Be sure it is a X.509 certificate"));
            }
            return null;
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and widths must match the native structure, because WinVerifyTrust reads it
        /// by offset; cbStruct tells the API which size the caller passed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// 0 when the file's Authenticode signature matches its content and chains to a trusted
        /// root; otherwise the WinVerifyTrust error.
        /// </summary>
        private static int VerifyFileSignature(string fileName)
        {
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = fileName };
            // WINTRUST_DATA holds only a pointer to the file info, so the info is copied into
            // unmanaged memory that stays allocated for the whole call.
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile
                };
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
            }
            finally
            {
                // DestroyStructure frees the unmanaged path string that StructureToPtr allocated.
                // It must run before FreeHGlobal releases the block that holds that pointer.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
