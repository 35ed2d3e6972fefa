using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Alvorio
{
    static class Util
    {
        /// <summary>
        /// True only when assinatura is a PKCS#1 v1.5 RSA signature over the SHA-256 of dados made
        /// with the private half of the key in chaveXml; any error gives false.
        /// </summary>
        public static bool VerificarAssinatura(byte[] dados, byte[] assinatura, string chaveXml)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(chaveXml);
                    return rsa.VerifyData(dados, assinatura, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Stable id of this computer: lower-case hex SHA-256 of the upper-cased machine name.
        /// </summary>
        public static string IdDoPc()
        {
            using (SHA256 sha = SHA256.Create())
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant())));
        }

        /// <summary>
        /// Relative key of a path: "\" becomes "/" and leading slashes are dropped, so
        /// "\pack\a.eix" gives "pack/a.eix".
        /// </summary>
        public static string Normalizar(string caminho)
        {
            return caminho.Replace('\\', '/').TrimStart('/');
        }

        /// <summary>
        /// False for an empty, rooted or drive path and for any ".." part, so a manifest path can
        /// never leave the game folder.
        /// </summary>
        public static bool CaminhoSeguro(string caminho)
        {
            if (string.IsNullOrWhiteSpace(caminho)) return false;
            string c = caminho.Replace('\\', '/');
            if (c.StartsWith("/") || c.Contains(":")) return false;
            foreach (string parte in c.Split('/'))
                if (parte.Trim() == "..") return false;
            return true;
        }

        /// <summary>
        /// Lower-case hex SHA-256 of the file's bytes.
        /// </summary>
        public static string Sha256Arquivo(string arquivo)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(arquivo))
                return Hex(sha.ComputeHash(fs));
        }

        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant(); }
    }
}
