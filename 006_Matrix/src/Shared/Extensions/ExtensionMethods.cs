/*
 * Helpers shared across the app for collections, search, colour formatting, passphrase-based
 * string encryption, hashing, mail copying and stream reading. Each method stands alone and keeps
 * no shared state. EncryptString and DecryptString only round-trip if both derive the key the same
 * way and use the same mode and padding.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Matrix.Shared.Extensions
{
    public static class ExtensionMethods
    {

        /// <summary>
        /// A null source gives null rather than an empty collection, so callers must check the
        /// result.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            if (items == null)
                return null;
            ObservableCollection<T> collection = new ObservableCollection<T>();
            items.ToList().ForEach(i => collection.Add(i));
            return collection;
        }

        /// <summary>
        /// Steps one position forward and wraps at the end when reverse is true. With three items
        /// and index 2, the result is item 0. With reverse false it stays on the last item. An
        /// index below the end simply gives the item at index + 1, so index 0 gives item 1.
        /// </summary>
        public static object GetNextItem<T>(this IEnumerable<T> items, int index = 0, bool reverse = true)
        {
            if (index >= items.Count() - 1 & reverse)
                return items.ToList().FirstOrDefault();
            else if (index >= items.Count() - 1 && !reverse)
                return items.ToList().LastOrDefault();
            index++;
            return items.ToList()[index];
        }

        /// <summary>
        /// Mirrors GetNextItem: with reverse true, index 0 becomes -1 and wraps to the last item.
        /// With reverse false, it stays on the first item.
        /// </summary>
        public static object GetPreviousItem<T>(this IEnumerable<T> items, int index = 0, bool reverse = true)
        {
            index--;
            if (index < 0 & reverse)
                return items.ToList().LastOrDefault();
            else if (index < 0 && !reverse)
                return items.ToList().FirstOrDefault();
            return items.ToList()[index];
        }

        public static IEnumerable<T> GetSearchResultByName<T>(this IEnumerable<T> items, string searchText, IEnumerable<T> originalSource = null)
        {
            // A blank search restores the full original list, but only when the current items are
            // not already that same instance.
            if ((string.IsNullOrEmpty(searchText) || string.IsNullOrWhiteSpace(searchText)) && (items != originalSource))
                return (originalSource ?? items).ToList();
            var searchPlaces = originalSource ?? items;
            // Items are read dynamically, so each must expose a Name member. If any item lacks
            // one, the exception is swallowed and the unfiltered source is returned.
            try
            {
                // Matching is a case-insensitive substring test, so "ma" matches "Matrix".
                searchPlaces = searchPlaces?.Where(i => ((dynamic)i).Name.ToString().ToLower().Contains(searchText.ToLower())).ToList();
            }
            catch (Exception ex)
            {

            }

            return searchPlaces.ToList();
        }

        /// <summary>
        /// Builds the colour in alpha-first order, so opaque red (0xFFFF0000) gives "#FFFF0000".
        /// The string is returned as its character sequence.
        /// </summary>
        public static IEnumerable<char> HexFromArgb(this IEnumerable<char> items, int argb)
        {
            var color = System.Drawing.Color.FromArgb(argb);
            var r = color.R;
            var g = color.G;
            var b = color.B;
            var a = color.A;
            var HexStr = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
            return HexStr;
        }
        
        /// <summary>
        /// Sorts a copy of the collection, then moves each element into position i. Earlier slots
        /// are already final, so the collection ends in sorted order without being replaced.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }

        public static string EncryptString(this string message,string passphrase)
        {
            //Passed via UTF8
            var utf8encoder = new System.Text.UTF8Encoding();
            //Getting the bytes of the MD5 hash of the passphrase as the key
            var md5 = System.Security.Cryptography.MD5.Create();
            // MD5 always yields 16 bytes, which fits the two-key TripleDES key size.
            byte[] securityKeyArray = md5.ComputeHash(utf8encoder.GetBytes(passphrase));
            //Using TripleDES
            var tdesalgo = System.Security.Cryptography.TripleDES.Create();
            //The hash byte[] array containing 16 bytes is used as a two-key TripleDES key
            tdesalgo.Key = securityKeyArray;
            //Electronic Code Book mode 
            tdesalgo.Mode = System.Security.Cryptography.CipherMode.ECB;
            //Padding schemes. You can us ISO10126, Zeroes, None
            tdesalgo.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            //The message we passed to this function is encoded using the utf8encoder
            byte[] keyArrayData = utf8encoder.GetBytes(message);
            // With 8-byte blocks and PKCS7 padding, a 5-byte message becomes 8 cipher bytes, which
            // Base64 turns into 12 characters.
            byte[] results;
            try
            {
                //Using the transformer to transform the given input parameter
                results = tdesalgo.CreateEncryptor().TransformFinalBlock(keyArrayData, 0, keyArrayData.Length);
                return Convert.ToBase64String(results);

            }
            //finally block clears the TripleDES cache and the md5 cache too 
            finally
            {
                tdesalgo.Clear();
                md5.Clear();

            }

        }

        /// <summary>
        /// Reverses EncryptString: the same MD5 key derivation, ECB mode and PKCS7 padding must
        /// match, or the padding check fails.
        /// </summary>
        public static string DecryptString(this string message, string passphrase)
        {
            var utf8encoder = new System.Text.UTF8Encoding();
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] securityKeyArray = md5.ComputeHash(utf8encoder.GetBytes(passphrase));
            var tdesalgo = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            tdesalgo.Key = securityKeyArray;
            tdesalgo.Mode = System.Security.Cryptography.CipherMode.ECB;
            tdesalgo.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            // Input that is not valid Base64 throws here, before the try block is reached.
            byte[] keyArrayData = Convert.FromBase64String(message);
            byte[] results;
            try
            {
                results = tdesalgo.CreateDecryptor().TransformFinalBlock(keyArrayData, 0, keyArrayData.Length);
            }
            catch (Exception ex)
            {
                // When decryption fails, the decoded input bytes are turned back into text instead
                // of an exception being thrown.
                results = keyArrayData;
            }
            finally
            {
                // Clear the TripleDes and Md5 cryptography services
                tdesalgo.Clear();
                md5.Clear();
            }
            return utf8encoder.GetString(results);
        }

        /// <summary>
        /// Produces lowercase hex with two characters per byte, so a 32-byte SHA-256 digest gives
        /// 64 characters. The caller owns the algorithm instance and its disposal.
        /// </summary>
        public static string HashString(this string input, System.Security.Cryptography.HashAlgorithm hashAlgorithm)
        {
            byte[] hash = hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the subject, body and the From, To, Cc and Bcc lists are set on the new message. A
        /// null message gives null.
        /// </summary>
        public static MimeMessage Clone(this MimeMessage message)
        {
            MimeMessage clone = null;

            if (message != null)
            {
                clone = new MimeMessage
                {
                    Subject = message.Subject,
                    Body = message.Body
                };

                clone.From.AddRange(message.From);
                clone.To.AddRange(message.To);
                clone.Cc.AddRange(message.Cc);
                clone.Bcc.AddRange(message.Bcc);
            }

            return clone;
        }

        /// <summary>
        /// Reads from the stream's current position in 16 KB chunks until Read returns 0, so a
        /// partly read stream yields only its remaining bytes.
        /// </summary>
        public static byte[] ToByteArray(this Stream inputStream)
        {
            byte[] buffer = new byte[16384];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
