// Stand-in for the maker's licence encryption library, which is not in the repository and cannot
// be had. It yields no licence: decryption always fails, as it would with a wrong key, so the
// licence gate stops the program. There is no key here and none is to be made.
using System;
using System.Security.Cryptography;

namespace TelmeMex_Library_for_encryption
{
    public class LANLALOREncDec
    {
        /// <summary>Hex text ("0A1B…") to bytes; throws FormatException on odd length or a non-hex digit.</summary>
        public byte[] StringToByteArray(string hex)
        {
            if (hex == null || hex.Length % 2 != 0) throw new FormatException("The licence is not a hexadecimal string.");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public string DecryptStringFromBytes(byte[] cipherText, string key)
        {
            throw new CryptographicException("The licence cannot be decrypted: the encryption library is not available.");
        }
    }
}
