using System;
using System.Text;

namespace DorraVex.Licensing
{
    /// <summary>
    /// Base32 nach RFC 4648 (Alphabet A-Z, 2-7), für Lizenzschlüssel und die Evaluationsdatei.
    /// </summary>
    internal static class Base32Encoding
    {
        private static string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Decodes Base32 text. Trailing '=' padding is ignored, and bits left over that do not
        /// make a whole byte are dropped. Throws on any other character.
        /// </summary>
        public static byte[] ToBytes(string input)
        {
            input = input.TrimEnd('=');
            byte[] result = new byte[input.Length * 5 / 8];

            int buffer = 0;
            int bitsInBuffer = 0;
            int index = 0;
            foreach (char c in input)
            {
                int value = ALPHABET.IndexOf(c);
                if (value < 0)
                {
                    throw new ArgumentException("Ungültiges Zeichen in Base32-Text: " + c);
                }
                buffer = (buffer << 5) | value;
                bitsInBuffer += 5;
                if (bitsInBuffer >= 8)
                {
                    bitsInBuffer -= 8;
                    result[index++] = (byte)(buffer >> bitsInBuffer);
                    buffer &= (1 << bitsInBuffer) - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Encodes bytes as Base32 text, padded with '=' to a multiple of 8 characters.
        /// </summary>
        public static string ToString(byte[] input)
        {
            StringBuilder result = new StringBuilder((input.Length + 4) / 5 * 8);

            int buffer = 0;
            int bitsInBuffer = 0;
            foreach (byte b in input)
            {
                buffer = (buffer << 8) | b;
                bitsInBuffer += 8;
                while (bitsInBuffer >= 5)
                {
                    bitsInBuffer -= 5;
                    result.Append(ALPHABET[(buffer >> bitsInBuffer) & 31]);
                }
                buffer &= (1 << bitsInBuffer) - 1;
            }
            if (bitsInBuffer > 0)
            {
                result.Append(ALPHABET[(buffer << (5 - bitsInBuffer)) & 31]);
            }
            while (result.Length % 8 != 0)
            {
                result.Append('=');
            }
            return result.ToString();
        }
    }
}
