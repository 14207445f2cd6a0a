using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace BelsaRen.Utils
{
    public static class CertUtils
    {
        /// <summary>
        /// Adds the code-signing CA embedded in the program to the current user's Root store,
        /// unless the store already holds it, so that the installer's signature can be trusted.
        /// </summary>
        public static void CheckAndInstallCodeSigningCA()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resName = assembly.GetManifestResourceNames().Single(x => x.EndsWith("CodeSigningCA.cer"));
            X509Certificate2 caCert;
            using (var resStream = assembly.GetManifestResourceStream(resName))
            using (var memoryStream = new MemoryStream())
            {
                resStream.CopyTo(memoryStream);
                caCert = new X509Certificate2(memoryStream.ToArray());
            }

            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, caCert.Thumbprint, false).Count == 0)
                {
                    store.Add(caCert);
                }
            }
            finally
            {
                store.Close();
            }
        }
    }
}
