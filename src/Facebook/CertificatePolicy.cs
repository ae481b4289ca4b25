/*
 * Singleton certificate policy whose CheckValidationResult accepts a server certificate only when
 * the reported problem code is zero, meaning validation found no error.
 */
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace LORROLIO.Facebook
{
    internal class CertificatePolicy : ICertificatePolicy
    {
        private CertificatePolicy()
        {
        }

        public static CertificatePolicy getInstance()
        {
            return s_instance;
        }
        
        #region ICertificatePolicy Members

        public bool CheckValidationResult(ServicePoint sp,
            X509Certificate cert, WebRequest req, int problem)
        {
            return problem == 0;
        }

        #endregion

        /// <summary>
        /// Created eagerly when the type is first used, so getInstance never returns null.
        /// </summary>
        private static CertificatePolicy s_instance = new CertificatePolicy();
    }
}
