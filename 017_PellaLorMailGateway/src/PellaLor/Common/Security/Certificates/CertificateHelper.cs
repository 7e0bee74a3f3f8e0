namespace PellaLor.Common.Security.Certificates
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Reads the certificates of an uploaded PFX (PKCS#12) file and checks that it can serve as a
    /// TLS certificate.
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// The result of <see cref="ValidateCertificate"/>; it travels over the administration IPC.
        /// </summary>
        public enum CertificateValidationResultEnum
        {
            passed,
            ValidationFailed
        }

        /// <summary>
        /// The certificates of the PFX data. The keys are kept in the machine key set and stay
        /// exportable, as the certificate store import needs them. A wrong password throws.
        /// </summary>
        public static X509Certificate2Collection GetCertificate(byte[] pfxData, string password)
        {
            X509Certificate2Collection collection = new X509Certificate2Collection();
            collection.Import(pfxData, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            return collection;
        }

        /// <summary>
        /// The first certificate of the collection that holds a private key, or null.
        /// </summary>
        public static X509Certificate2 GetCertificateContainingPrivateKey(X509Certificate2Collection collection)
        {
            if (collection != null)
            {
                foreach (X509Certificate2 certificate in collection)
                {
                    if (certificate.HasPrivateKey)
                    {
                        return certificate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Passed when the PFX data opens with the password and holds a certificate with its private
        /// key that is valid now; otherwise errorMessage tells why. A wrong password throws.
        /// </summary>
        public static CertificateValidationResultEnum ValidateCertificate(byte[] pfxCertificate, string password, out string errorMessage)
        {
            X509Certificate2 certificate = GetCertificateContainingPrivateKey(GetCertificate(pfxCertificate, password));
            if (certificate == null)
            {
                errorMessage = "The file holds no certificate with a private key.";
                return CertificateValidationResultEnum.ValidationFailed;
            }

            DateTime now = DateTime.Now;
            if (now < certificate.NotBefore || now > certificate.NotAfter)
            {
                errorMessage = "The certificate is not valid at this time.";
                return CertificateValidationResultEnum.ValidationFailed;
            }

            errorMessage = string.Empty;
            return CertificateValidationResultEnum.passed;
        }
    }
}
