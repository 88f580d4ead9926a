/*
 * Reads, stores and validates a product key. The key is kept as a single line in cl.lic under the
 * machine-wide application data folder. To validate, the entered key is normalised, then passed
 * back through Base32Encoding, Base64 and DES decryption, with the bytes field as both key and IV.
 * Fixed character positions of the resulting text are then checked. During validation and release
 * lookup, any exception becomes false or null instead of propagating.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;

namespace DorraVex.Licensing
{
    internal class CLLicense
    {
        private static string LICENSE_DIRECTORYNAME = "DorraVex";
        private static string LICENSE_FILENAME = "cl.lic";
        private static string LICENSE_BASE_PATH;
        /// <summary>
        /// Eight ASCII bytes, the length DES needs for both key and IV.
        /// </summary>
        private static byte[] bytes = Encoding.ASCII.GetBytes("CHANGEME");

        public static string ReadLicenseKeyFromFile()
        {
            return ReadLicenseFile(GetEvaluationLicenseFilePath());
        }

        public static bool WriteLicenseKeyToFile(string key)
        {
            string filepath = GetEvaluationLicenseFilePath();
            return WriteLicenseFile(key, filepath);

        }

        /// <summary>
        /// The decrypted text must start with a number from 1 to 9999 in characters 0–3. Character
        /// 4 must be a digit no smaller than productNumber. Characters 5–6 must be a two-digit
        /// value from 10 to 99 that equals releaseYear. For example, "00423 24…" is laid out as
        /// "0042", "3", "24"; checked against productNumber "2" and releaseYear 24, it passes.
        /// </summary>
        public static bool ValidateLicenseKey(string key, string productNumber, int releaseYear)
        {
            if (key == null)
                return false;

            try
            {
                string decrypted = Decrypt(buildEncryptedStringFromKey(key));

                string resultstring = decrypted.Substring(0, 4);

                int result = 0;
                if (!int.TryParse(resultstring, out result))
                {
                    return false;
                }
                else
                {
                    if (result <= 0 || result >= 10000)
                        return false;
                }

                // int.Parse throws on a non-digit here or on a non-numeric productNumber, which
                // the catch turns into false.
                if (int.Parse(decrypted.Substring(4, 1)) < int.Parse(productNumber))
                    return false;

                string releasestring = decrypted.Substring(5, 2);

                int releaseresult = 0;
                if (!int.TryParse(releasestring, out releaseresult))
                {
                    return false;
                }
                else
                {
                    if (releaseresult <= 9 || releaseresult >= 100 || releaseresult != releaseYear)
                        return false;
                }

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the same character at index 4 that ValidateLicenseKey compares against the
        /// product number, or null on any decoding failure.
        /// </summary>
        public static string GetReleaseNumberFromProductKey(string key)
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

        private static string buildEncryptedStringFromKey(string licenseKey)
        {
            string encryptstring = null;

            if (licenseKey != null)
            { //licence eingelesen aus der Tastatur
                licenseKey = licenseKey.Replace("8", "O");//wegen fehlender 'O' in Base32-Kodierung
                encryptstring = licenseKey.Replace("-", "");
                // Four padding characters are appended whatever the key length, and dashes are
                // removed first, so grouping separators in the entered key do not matter.
                encryptstring = encryptstring + "====";
            }

            return encryptstring;
        }
        
        private static string GetEvaluationLicenseFilePath()
        {
            LICENSE_BASE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (LICENSE_BASE_PATH != null && LICENSE_BASE_PATH != "")
            {
                return LICENSE_BASE_PATH + "\\" + LICENSE_DIRECTORYNAME + "\\" + LICENSE_FILENAME;
            }
            return null;
        }

        private static Boolean WriteLicenseFile(string key, string filepath)
        {
            StreamWriter file = null;
            try
            {
                file = new System.IO.StreamWriter(filepath);
                file.WriteLine(key);

            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
            return true;

        }

        /// <summary>
        /// Returns null when the file is absent, otherwise its first line; other read errors also
        /// give null.
        /// </summary>
        private static string ReadLicenseFile(string filepath)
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
            catch (FileNotFoundException ex)
            {
                Debug.WriteLine("Key-File nicht vorhanden");
            }
            catch (Exception ex)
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
        /// Empty or null input yields null without decrypting; Base32, Base64 or DES padding errors
        /// throw to the caller.
        /// </summary>
        private static string Decrypt(string cryptedString)
        {
            string decryptedString = null;

            if (cryptedString != null && cryptedString != "")
            {
                byte[] result = Base32Encoding.ToBytes(cryptedString);
                cryptedString = new ASCIIEncoding().GetString(result);

                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

                StreamReader reader = new StreamReader(
                   new CryptoStream(new MemoryStream(Convert.FromBase64String(cryptedString)),
                   cryptoProvider.CreateDecryptor(bytes, bytes), CryptoStreamMode.Read));
                decryptedString = reader.ReadToEnd();
            }
            return decryptedString;
        }
    }
}
