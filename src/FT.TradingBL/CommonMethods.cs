using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace FT.TradingBL
{
    public class SITemplate
    {
    }

    public static class CommonMethods
    {
        /// <summary>
        /// Decrypts the session token under the key OCTOKEN_TDES_KEY of App.config
        /// </summary>
        public static string DecryptPwdToken(string strToken)
        {
            return DecryptTDES(strToken, ConfigurationManager.AppSettings["OCTOKEN_TDES_KEY"]);
        }

        /// <summary>
        /// Base64 text decrypted by Triple DES (ECB, PKCS7) under the MD5 hash of the key
        /// </summary>
        public static string DecryptTDES(string strCipherText, string strKey)
        {
            byte[] arrCipher = Convert.FromBase64String(strCipherText);
            using (MD5 md5 = MD5.Create())
            using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(strKey));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = tdes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(arrCipher, 0, arrCipher.Length));
                }
            }
        }
    }
}
