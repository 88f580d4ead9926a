using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using DorraVex.Licensing;

namespace DrareNo.Licensing
{
    /// <summary>
    /// Reads license keys in the format of DorraVex (DorraVex.Licensing.CLLicense), whose class is part of
    /// the DorraVex program and cannot be used here.
    /// </summary>
    public class CLLicense
    {
        private static byte[] bytes = Encoding.ASCII.GetBytes("CHANGEME");

        /// <summary>
        /// Returns the first line of the file, null if the file does not exist or cannot be read.
        /// </summary>
        public static string ReadLicenseFile(string filepath)
        {
            string strValue = null;
            StreamReader file = null;

            try
            {
                if (File.Exists(filepath))
                {
                    file = new System.IO.StreamReader(filepath);
                    strValue = file.ReadLine();
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
            return strValue;
        }

        /// <summary>
        /// The release number of the key ("1", "2" or "3"), null if the key cannot be read.
        /// </summary>
        public static string GetReleaseNumberFromLicenseKey(string key)
        {
            if (key == null)
                return null;

            try
            {
                return Decrypt(buildEncryptedStringFromKey(key)).Substring(4, 1);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The two-digit release year of the key (e.g. "14"), null if the key cannot be read.
        /// </summary>
        public static string GetReleaseYearNumberFromLicenseKey(string key)
        {
            if (key == null)
                return null;

            try
            {
                return Decrypt(buildEncryptedStringFromKey(key)).Substring(5, 2);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string buildEncryptedStringFromKey(string licenseKey)
        {
            licenseKey = licenseKey.Replace("8", "O");//wegen fehlender 'O' in Base32-Kodierung
            return licenseKey.Replace("-", "") + "====";
        }

        private static string Decrypt(string cryptedString)
        {
            byte[] result = Base32Encoding.ToBytes(cryptedString);
            cryptedString = new ASCIIEncoding().GetString(result);

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            StreamReader reader = new StreamReader(
               new CryptoStream(new MemoryStream(Convert.FromBase64String(cryptedString)),
               cryptoProvider.CreateDecryptor(bytes, bytes), CryptoStreamMode.Read));
            return reader.ReadToEnd();
        }
    }
}
