// Stand-in for the parts of the host HMI's library (namespace Calleno.MMICommon) that 002 calls:
// TripleDES encrypts with System.Security.Cryptography, Log shows an operation-log entry as a line.
using System.Security.Cryptography;
using System.Text;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public static class TripleDES
    {
        public class TripleDESKey
        {
            public byte[] byteIV;
            public byte[] byteKEY;
        }

        /// <summary>the UTF-8 bytes of szText encrypted with Triple DES (CBC, PKCS7 padding)</summary>
        public static byte[] EncryptStringToBytes(string szText, TripleDESKey key)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(key.byteKEY, key.byteIV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(szText);
                return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }
    }

    public static class Log
    {
        /// <summary>an operation-log entry as one line: its date and time, then its text</summary>
        public static string GetLogDisplay(TOPLog log)
        {
            return log.Time.ToString("yyyy/MM/dd HH:mm:ss") + " " + log.Text;
        }
    }
}
