/*
 * Tracks a 30-day evaluation period for the database that sits in the working directory.
 * CheckEvaluationPhase hashes that database file with SHA-1. It takes the first 32 hex characters
 * of the hash as the AES key, and the first 16 of those as the IV. If the licence file exists, it
 * decrypts the stored date, matches it against the caller's installation date and counts the days
 * left. Otherwise, if the hash matches the caller's pre-access hash, it encrypts today's date into
 * a new licence file. Encrypt and Decrypt must stay exact mirrors, because the stored file is only
 * readable with the same key and layering.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;



namespace DorraVex.Licensing
{
    internal class CLLEvaluationLicense
    {

        private static string DATABASE_DIRECTORYNAME = "DorraVex";
        private static string DATABASE_FILENAME = "DorraVex_DB.sdf";
        private static string DATABASE_BASE_PATH;

        private static string EVALUATION_LICENSE_DIRECTORYNAME = "DorraVex";
        private static string EVALUATION_LICENSE_FILENAME = "cle.lic";
        private static string EVALUATION_LICENSE_BASE_PATH;

        /// <summary>
        /// Length of the evaluation period; it is returned as-is on the first run and added to the
        /// installation date on later runs.
        /// </summary>
        private static int MAX_EVALUATION_DAYS = 30;
      
        /// <summary>
        /// Returns the days remaining, or -1 on a hash or date mismatch or on any exception, so -1
        /// cannot be told apart from "expired one day ago".
        /// </summary>
        public static int CheckEvaluationPhase(string DbHashBeforeAccess, string DateOfDBInstallation)
        {
            int retVal;
            try
            {
                string d1Path = GetOriginalDatabaseFilePath();
                string sdHashBefore = DbHashBeforeAccess;
                string sdHash = GetDatabaseHashValue(d1Path);
                // A SHA-1 hex string is 40 characters, and 32 ASCII characters give a 32-byte key,
                // so AES runs with a 256-bit key; any change to the database file changes the key
                // and makes an existing licence file undecryptable.
                string key = sdHash.Substring(0,32);

                bool sdHashOk = (sdHash == sdHashBefore);

                if (System.IO.File.Exists(GetEvaluationLicenseFilePath()))
                {
                    string el = Decrypt(ReadEvaluationLicenseFile(GetEvaluationLicenseFilePath()), key);

                    // The decrypted date must equal the caller's installation date exactly as
                    // strings, so both must use the same date format.
                    if (el != DateOfDBInstallation)
                    {
                        return -1;
                    }
                    return CheckEvaluationLicense(el, MAX_EVALUATION_DAYS);
                }
                else
                {
                    //Ansonsten: el ist nicht vorhanden
                    //wenn dieSHA-Werte gleich sind, dann neue el erzeugen und heutige Zeit schreiben
                    if (sdHashOk)
                    {
                        // Only reached when no licence file exists and the database is unchanged
                        // since before access, so the first run records today as the start of the
                        // period.
                        string valToWrite = Encrypt(string.Format("{0:d}", DateTime.Today), key);
                        string filepath = GetEvaluationLicenseFilePath();
                        WriteEvaluationLicenseFile(valToWrite, filepath);

                        return MAX_EVALUATION_DAYS;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch
            {
                // Covers a missing database file, an unreadable or undecryptable licence file and
                // an unparsable date alike.
                retVal = -1;
            }

            return retVal;
        }

        private static int CheckEvaluationLicense(string dateOfInstallationAsString, int maxDays)
        {
            // Expects the stored text to be in day.month.year form; ParseExact throws on anything
            // else, and CheckEvaluationPhase then returns -1.
            DateTime dateOfInstallation = DateTime.ParseExact(dateOfInstallationAsString, "dd.MM.yyyy", null);
            // Installation date plus maxDays minus today; for example, installed 25 days ago with
            // 30 gives 5, and installed 31 days ago gives -1.
            return (int) (dateOfInstallation.AddDays(maxDays).Subtract(DateTime.Today).TotalDays);
        }

        private static string GetOriginalDatabaseFilePath()
        {
            string sdFilePath = Environment.CurrentDirectory + "\\" + DATABASE_FILENAME;
            return sdFilePath;
        }

        /// <summary>
        /// Overwrites any existing file and reports failure as false instead of throwing.
        /// </summary>
        private static Boolean WriteEvaluationLicenseFile(string encryptedValue, string filepath)
        {
            StreamWriter file = null;
            try
            {
                file = new System.IO.StreamWriter(filepath);
                file.WriteLine(encryptedValue);

            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                if(file != null)
                    file.Close();
            }
            return true;

        }

        /// <summary>
        /// Returns only the first line, or null if opening or reading fails; Decrypt then throws on
        /// null.
        /// </summary>
        private static string ReadEvaluationLicenseFile(string filepath)
        {
            string strValue = null;
            StreamReader file = null;

            try
            {
                file = new System.IO.StreamReader(filepath);
                strValue = file.ReadLine();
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

        private static string GetEvaluationLicenseFilePath()
        {
            // Recomputed on each call; the path is built under the machine-wide application data
            // folder, and null is returned if that folder is unavailable.
            EVALUATION_LICENSE_BASE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (EVALUATION_LICENSE_BASE_PATH != null && EVALUATION_LICENSE_BASE_PATH != "")
            {
                return EVALUATION_LICENSE_BASE_PATH + "\\" + EVALUATION_LICENSE_DIRECTORYNAME + "\\" + EVALUATION_LICENSE_FILENAME;
            }
            return null;
        }

        private static string GetDatabaseHashValue(string filePath)
        {
            return SHA1StringHash(filePath);
        }

        

        private static string SHA1StringHash(string filepath)
        {
            SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            
            string hash = String.Empty;
            string hashPartial = String.Empty;
            
            using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                cryptoTransformSHA1.ComputeHash(fs);
                fs.Close();
            }

            // Builds lowercase hex two characters per byte; a byte of 10 gives "a", which is
            // padded to "0a", so the result is always 40 characters.
            foreach (byte b in cryptoTransformSHA1.Hash)
            {
                hashPartial = Convert.ToString(b, 16);
                if (hashPartial.Length == 1) hashPartial = "0" + hashPartial;

                hash += hashPartial;
            }

            return hash;
        }

       
        
      
        private static string Encrypt(string originalString, string key)
        {            
            if (String.IsNullOrEmpty(originalString))
            {
                throw new ArgumentNullException("The string which needs to be encrypted can not be null.");
            }

            // The IV is the key's first 16 ASCII bytes, so key and IV are derived from the same
            // hash.
            byte[] bytes = Encoding.ASCII.GetBytes(key);
            byte[] iv = Encoding.ASCII.GetBytes(key.Substring(0,16));

            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            MemoryStream memStream = new MemoryStream();

            CryptoStream cryptoStream = new CryptoStream(memStream, aes.CreateEncryptor(bytes, iv), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            // FlushFinalBlock writes the final padded block; without it the last block would be
            // missing from memStream.
            cryptoStream.FlushFinalBlock();
            writer.Flush();

            // GetBuffer can be larger than the written data, so only memStream.Length bytes are
            // encoded.
            string base64String = Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);

            // The Base64 text is turned into ASCII bytes and passed through
            // Base32Encoding.ToString; Decrypt undoes these steps in reverse order.
            return Base32Encoding.ToString(new ASCIIEncoding().GetBytes(base64String));

        }

        private static string Decrypt(string cryptedString, string key)
        {
            if (String.IsNullOrEmpty(cryptedString))
            {
                throw new ArgumentNullException("The string which needs to be decrypted can not be null.");
            }


            byte[] bytes = Encoding.ASCII.GetBytes(key);
            byte[] iv = Encoding.ASCII.GetBytes(key.Substring(0, 16));

            // Reverses Encrypt: Base32Encoding back to Base64 text, Base64 to ciphertext, then AES
            // with the same key and IV.
            byte [] result = Base32Encoding.ToBytes(cryptedString);
            cryptedString = new ASCIIEncoding().GetString(result);
            
            AesCryptoServiceProvider cryptoProvider = new AesCryptoServiceProvider();
            
            StreamReader reader = new StreamReader(
               new CryptoStream(new MemoryStream(Convert.FromBase64String(cryptedString)),
               cryptoProvider.CreateDecryptor(bytes, iv), CryptoStreamMode.Read));
            string decryptedString = reader.ReadToEnd();

            return decryptedString;
        }

        
    }
}
