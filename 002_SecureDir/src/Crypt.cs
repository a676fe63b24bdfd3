using System;
using System.Security.Cryptography;
using System.Text;

namespace Security
{
    /// <summary>
    /// Keeps the FTP and user passwords in ht.xml unreadable: TripleDES with the key of this class,
    /// written as Base64 so that an XML attribute can hold it.
    /// </summary>
    public class Crypt
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("seHPdi:ht.xml/FTP-Pwd#24");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("SecurDir");

        public string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (TripleDES des = TripleDES.Create())
            {
                return Convert.ToBase64String(des.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (TripleDES des = TripleDES.Create())
            {
                return Encoding.UTF8.GetString(des.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
