// Stand-in for the servers' TLS certificates: a local certificate authority, kept beside the server stand-in
// and trusted in this user's Mono certificate store, that signs a certificate for each host asked for.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509.Extensions;
using MonoX509 = Mono.Security.X509;

namespace Stubs.Server
{
    /// <summary>
    /// Loads the authority from stub-ca.p12 beside the executable, or makes one, writes stub-ca.pem and
    /// adds it to the user's trust store with cert-sync. ForHost signs a certificate for a host name.
    /// </summary>
    public class TlsCertificates
    {
        readonly RSA m_caKey;
        readonly string m_caName;
        readonly RSA m_hostKey = HostKey();
        readonly Dictionary<string, X509Certificate2> m_hosts = new Dictionary<string, X509Certificate2>();

        public TlsCertificates(string dir)
        {
            string p12 = Path.Combine(dir, "stub-ca.p12");
            string pem = Path.Combine(dir, "stub-ca.pem");
            if (File.Exists(p12))
            {
                MonoX509.PKCS12 stored = MonoX509.PKCS12.LoadFromFile(p12, "");
                m_caKey = (RSA)stored.Keys[0];
                m_caName = stored.Certificates[0].SubjectName;
                return;
            }
            m_caKey = new RSACryptoServiceProvider(2048);
            m_caName = "CN=Server stand-in CA " + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            MonoX509.X509CertificateBuilder builder = Builder(m_caName, m_caKey, 10);
            BasicConstraintsExtension ca = new BasicConstraintsExtension();
            ca.CertificateAuthority = true;
            ca.Critical = true;
            builder.Extensions.Add(ca);
            byte[] raw = builder.Sign(m_caKey);
            File.WriteAllText(pem, "-----BEGIN CERTIFICATE-----\n" +
                Convert.ToBase64String(raw, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            Process sync = Process.Start(new ProcessStartInfo("cert-sync", "--user --quiet \"" + pem + "\"") { UseShellExecute = false });
            sync.WaitForExit();
            if (sync.ExitCode != 0)
                throw new IOException("cert-sync could not trust " + pem);
            Pkcs12(raw, m_caKey).SaveToFile(p12);
        }

        /// <summary>
        /// A key for the hosts' certificates. Mono's native TLS fails the handshake with a private key
        /// whose parts begin with a zero byte, so such a key is made again.
        /// </summary>
        static RSA HostKey()
        {
            while (true)
            {
                RSA key = new RSACryptoServiceProvider(2048);
                RSAParameters p = key.ExportParameters(true);
                if (p.D[0] != 0 && p.P[0] != 0 && p.Q[0] != 0 && p.DP[0] != 0 && p.DQ[0] != 0 && p.InverseQ[0] != 0)
                    return key;
            }
        }

        MonoX509.X509CertificateBuilder Builder(string subject, RSA key, int years)
        {
            MonoX509.X509CertificateBuilder builder = new MonoX509.X509CertificateBuilder(3);
            byte[] serial = Guid.NewGuid().ToByteArray();
            serial[0] &= 0x7f;
            builder.SerialNumber = serial;
            builder.IssuerName = m_caName;
            builder.SubjectName = subject;
            builder.SubjectPublicKey = key;
            builder.NotBefore = DateTime.UtcNow.AddDays(-1);
            builder.NotAfter = DateTime.UtcNow.AddYears(years);
            return builder;
        }

        static MonoX509.PKCS12 Pkcs12(byte[] certificate, RSA key)
        {
            MonoX509.PKCS12 p12 = new MonoX509.PKCS12();
            p12.Password = "";
            p12.AddCertificate(new MonoX509.X509Certificate(certificate));
            p12.AddPkcs8ShroudedKeyBag(key);
            return p12;
        }

        public X509Certificate2 ForHost(string host)
        {
            lock (m_hosts)
            {
                X509Certificate2 certificate;
                if (!m_hosts.TryGetValue(host, out certificate))
                {
                    MonoX509.X509CertificateBuilder builder = Builder("CN=" + host, m_hostKey, 1);
                    builder.Extensions.Add(new SubjectAltNameExtension(null, new string[] { host }, null, null));
                    certificate = new X509Certificate2(Pkcs12(builder.Sign(m_caKey), m_hostKey).GetBytes(), "");
                    m_hosts[host] = certificate;
                }
                return certificate;
            }
        }
    }
}
