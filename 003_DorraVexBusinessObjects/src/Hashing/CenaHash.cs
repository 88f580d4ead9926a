/*
 * Turns short strings into AES-encrypted Base64 text and back, with both the key and the IV cut
 * from one static key string. ReadOriginalDbHash reads the first line of a file and passes it
 * through Decrypt. PersistenceManager uses Encrypt and Decrypt for the stored installation date.
 * Nothing is stored alongside the ciphertext, so text can only be decrypted while the key string
 * stays the same as when it was encrypted.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DorraVexBusinessObjects.Hashing
{
    class CenaHash
    {
        /// <summary>
        /// Encrypt and Decrypt both take the first 32 characters as the key and the first 16 as the
        /// IV, so this string must be at least 32 characters long or Substring throws.
        /// </summary>
        private static string key = "PLACEHOLDER_ENCRYPTION_KEY_0123456789ABCDEF";



        /// <summary>
        /// Read the first line of the given hash file and return it decrypted.
        /// The value is the hashsum that is expected for the database.
        /// </summary>
        internal static string ReadOriginalDbHash(string filepath)
        {
            StreamReader sr = null;
            string hash = null;
            try
            {
                sr = new StreamReader(filepath);
                hash = sr.ReadLine();
            }
            catch (Exception)
            {
                // do nothing
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            // If the file is missing, unreadable or empty, hash stays null and Decrypt throws
            // ArgumentNullException, so the failure still reaches the caller.
            return Decrypt(hash);
        }



        internal static string Encrypt(string originalString)
		{
			if (String.IsNullOrEmpty(originalString))
			{
				throw new ArgumentNullException("The string which needs to be encrypted can not be null.");
			}

			// 32 ASCII bytes give a 256-bit AES key, and 16 bytes give an IV the size of one
			// 128-bit block.
			byte[] Key = Encoding.ASCII.GetBytes(CenaHash.key.Substring(0, 32));
			byte[] IV = Encoding.ASCII.GetBytes(CenaHash.key.Substring(0, 16));

			AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, aesProvider.CreateEncryptor(Key, IV), CryptoStreamMode.Write);
			StreamWriter streamWriter = new StreamWriter(cryptoStream);


			streamWriter.Write(originalString);
			streamWriter.Flush();
			// FlushFinalBlock pads and writes the last block. Without it the Base64 output would
			// lack that block and could not be decrypted.
			cryptoStream.FlushFinalBlock();
			streamWriter.Flush();

			// GetBuffer may return more bytes than were written, so only the first Length bytes
			// are encoded.
			return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
		}

		
		internal static string Decrypt(string cryptedString)
		{
			if (String.IsNullOrEmpty(cryptedString))
			{
				throw new ArgumentNullException("The string which needs to be decrypted can not be null.");
			}

			byte[] Key = Encoding.ASCII.GetBytes(CenaHash.key.Substring(0, 32));
			byte[] IV = Encoding.ASCII.GetBytes(CenaHash.key.Substring(0, 16));


			AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
			// Text that is not valid Base64 throws FormatException here. Ciphertext made with
			// another key fails with a CryptographicException while ReadToEnd runs.
			MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
			CryptoStream cryptoStream = new CryptoStream(memoryStream, aesProvider.CreateDecryptor(Key, IV), CryptoStreamMode.Read);
			StreamReader streamReader = new StreamReader(cryptoStream);


			return streamReader.ReadToEnd();
		}
		
    }
}
