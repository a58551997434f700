/*
 * Restores a license token's fields from its stored string form. DecryptStringAes base64-decodes
 * the text and takes the first 16 bytes as the AES IV. It decrypts the remaining bytes with a
 * fixed UTF-8 key and deserializes the resulting JSON into this class with Newtonsoft.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Matrix.Shared.Utility.PictogramLicense
{
    public class LicenseTokenPayload
    {
        public string? HardwareInfo { get; set; }
        public int LicenseId { get; set; }
        public string SoftwareName { get; set; }
        public DateTime ActivatedAt { get; set; }
        public DateTime? Expire { get; set; }

        public static LicenseTokenPayload? DecryptStringAes(string cipherTextBase64)
        {
            var cipherBytes = Convert.FromBase64String(cipherTextBase64);

            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_LICENSE_KEY");
                var ivLength = 16;

                var iv = new byte[ivLength];
                // Input shorter than 16 decoded bytes makes this copy throw; text that is not
                // valid base64 has already thrown above.
                Array.Copy(cipherBytes, 0, iv, 0, iv.Length);
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (var ms = new MemoryStream(cipherBytes, ivLength, cipherBytes.Length - ivLength))
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs))
                {
                    var plainJson = reader.ReadToEnd();
                    // Decryption failures and malformed JSON throw rather than return null, so
                    // callers must catch.
                    return JsonConvert.DeserializeObject<LicenseTokenPayload>(plainJson);
                }
            }
        }
    }
}
