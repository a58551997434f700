/*
 * Pairs encrypted script file names with the websites they belong to, and decrypts such a file
 * into text. DecryptFile reads the whole file into memory, passes it through an AES decryptor and
 * returns the result as one string. ScriptList has exactly one entry for each Website value, and
 * callers look up the file name there.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Matrix.Shared.Utility
{
    public class JavascriptClass
    { 
        public enum Website
        {
            whatsapp,
            youtube,
            youtube_Search,
            spatial_navigation,
            instagram_home,
            facebook_home,
            facebook_messages,
            telegram,
            tiktok,
            
        }
        public string ScriptName { get; set; }
        public Website website { get; set; }

        public static string DecryptFile(string inputFilePath, string key)
        {
            using (AesManaged aes = new AesManaged())
            {
                // The key string's UTF-8 bytes are used directly, so they must total 16, 24 or 32
                // bytes; any other length makes this assignment throw. For example, a 16-character
                // ASCII key gives a 128-bit key.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // This mode uses no initialization vector, so none is set on the object.
                aes.Mode = CipherMode.ECB;
                // With PKCS7 padding, a wrong key usually shows up as a CryptographicException
                // when the final block is read.
                aes.Padding = PaddingMode.PKCS7;

                using (var memoryStream = new MemoryStream(File.ReadAllBytes(inputFilePath)))
                using (var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var streamReader = new StreamReader(cryptoStream))
                {
                    // StreamReader decodes the plaintext as UTF-8 by default, and honours a byte
                    // order mark if one is present.
                    return streamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Only file names are stored here. The folder each file is read from comes from the path
        /// the caller passes to DecryptFile.
        /// </summary>
        public static readonly List<JavascriptClass> ScriptList = new List<JavascriptClass>()
        { 
            new JavascriptClass { ScriptName = "youtube_search.encrypted", website = Website.youtube_Search },
            new JavascriptClass { ScriptName = "youtube.encrypted", website = Website.youtube },
            new JavascriptClass { ScriptName = "whatsapp.encrypted", website = Website.whatsapp },
            new JavascriptClass { ScriptName = "spatial_navigation.encrypted", website = Website.spatial_navigation },
            new JavascriptClass { ScriptName = "instagram_home.encrypted", website = Website.instagram_home },
            new JavascriptClass { ScriptName = "facebook_home.encrypted", website = Website.facebook_home },
            new JavascriptClass { ScriptName = "facebook_messages.encrypted", website = Website.facebook_messages },
            new JavascriptClass { ScriptName = "telegram.encrypted", website = Website.telegram },
            new JavascriptClass { ScriptName = "tiktok.encrypted", website = Website.tiktok },
        };
        
    }
}
