/*
 * Extension methods for converting between strings, bytes, hex and Base64, for hashing with MD5,
 * SHA-256 and HMAC, for gzip compression, and for symmetric encryption with AES and DES. Several
 * methods chain: the string hash overloads encode through ToUTF8Bytes and return null when it
 * does, the case-specific hex methods build on ToHexString, and the AES methods derive their IV
 * from ToMD5Bytes of the key. Null or empty input is answered with null by some methods and handed
 * to the framework by others, so each method's own guard decides the outcome.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace System
{
    /// <summary>
    /// 类型转化Extension，对类型进行类型之间的转化
    /// </summary>
    public static class StringExtensions
    {
        public static Byte[] ToUTF8Bytes(this String val)
        {
            // Null and empty both give null rather than an empty array; the string hash overloads
            // rely on this to return null instead of hashing nothing.
            if (!String.IsNullOrEmpty(val))
            {
                return UTF8Encoding.UTF8.GetBytes(val);
            }

            return null;
        }

        public static String ToUTF8String(this Byte[] bytes)
        {
            // Mirrors ToUTF8Bytes: a null or zero-length array gives null, not an empty string.
            if (bytes != null && bytes.Length > 0)
            {
                return UTF8Encoding.UTF8.GetString(bytes);
            }

            return null;
        }


        /// <summary>
        /// 获取字符串的Hex编码
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            // BitConverter yields upper-case pairs joined by dashes, e.g. {0x0A, 0xFF} becomes
            // 0A-FF, and removing the dashes gives 0AFF.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// 获取字符串的小写Hex编码
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToLHexString(this byte[] bytes)
        {
            // The null-conditional keeps the null result that ToHexString gives for null or empty
            // input.
            return bytes.ToHexString()?.ToLower();
        }

        /// <summary>
        /// 获取字符串的大写Hex编码
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToUHexString(this byte[] bytes)
        {
            // BitConverter output is already upper case, so ToUpper leaves the text unchanged.
            return bytes.ToHexString()?.ToUpper();
        }

        /// <summary>
        /// 将Hex编码字符串转化为字节数组
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string hexStr)
        {
            if (string.IsNullOrEmpty(hexStr))
                return null;
            // Integer division drops a trailing odd character: 0aF gives s = 1 and the single byte
            // 0x0A. Convert.ToByte with base 16 accepts either letter case and throws
            // FormatException on a pair that is not hex.
            int s = hexStr.Length / 2;
            var bytes = new byte[s];
            for (var i = 0; i < s; i++)
            {
                bytes[i] = Convert.ToByte(hexStr.Substring(2 * i, 2), 16);
            }

            return bytes;
        }


        /// <summary>
        /// SHA256字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToSHA256Bytes(this byte[] bytes)
        {
            return new SHA256Managed().ComputeHash(bytes);
        }

        /// <summary>
        /// SHA256哈希
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToSHA256Bytes(this string str)
        {
            var bytes = str.ToUTF8Bytes();
            // A null or empty string yields null here, so no hash is computed for it.
            if (bytes == null) return null;

            return ToSHA256Bytes(bytes);
        }

        /// <summary>
        /// MD5字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToMD5Bytes(this byte[] bytes)
        {
            // The length guard means an empty array gives null instead of the MD5 of zero bytes.
            if (bytes == null || bytes.Length == 0)
                return null;
            return new MD5CryptoServiceProvider().ComputeHash(bytes);
        }

        /// <summary>
        /// MD5哈希
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToMD5Bytes(this string str)
        {
            var bytes = str.ToUTF8Bytes();
            if (bytes == null) return null;

            return ToMD5Bytes(bytes);
        }

        /// <summary>
        /// TOBase64String
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToBase64String(this byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// FromBase64String
        /// </summary>
        /// <param name="base64Str"></param>
        /// <returns></returns>
        public static byte[] ToBase64Bytes(this string base64Str)
        {
            return Convert.FromBase64String(base64Str);
        }

        /// <summary>
        /// 获取HMACSHA1签名
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA1(this byte[] bytes, byte[] secretKey)
        {
            // The using disposes the HMAC instance once its single hash is computed; HMAC accepts
            // a key of any length.
            using (var hmacsha1 = new HMACSHA1(secretKey))
            {
                return hmacsha1.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// 获取HMACSHA256签名
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA256(this byte[] bytes, byte[] secretKey)
        {
            using (var hmacsha256 = new HMACSHA256(secretKey))
            {
                return hmacsha256.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Bytes数组转字符串
        /// </summary>
        /// <param name="msgBytes"></param>
        /// <returns></returns>
        public static String GetUtf8String(this Byte[] msgBytes)
        {
            string message = null;
            // The fallback text is returned whenever GetString throws, for example when msgBytes
            // is null.
            try
            {
                message = System.Text.Encoding.UTF8.GetString(msgBytes);
            }
            catch (Exception)
            {
                message = "非UTF8字符串";
            }

            return message;
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static String GetHexString(this Byte[] bytes)
        {
            string returnStr = string.Empty;
            if (bytes != null)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // The x2 format gives two lower-case digits per byte, so {0x0A, 0xFF} gives
                    // 0aff. Unlike ToLHexString, a null array gives an empty string rather than
                    // null.
                    sb.Append(bytes[i].ToString("x2"));
                }
                returnStr = sb.ToString();
            }
            return returnStr;
        }

        /// <summary>
        /// 压缩字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToCompressBytes(this Byte[] bytes)
        {
            byte[] result;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                //使用MemoryStream做底层存储，并不会进行File操作。
                GZipStream GZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);

                //使用GZipStream进行Compress(压缩)操作。
                GZipStream.Write(bytes, 0, bytes.Length);
                // Closing the gzip stream writes its last block and footer, so it must come before
                // ToArray. The leaveOpen argument true keeps memoryStream readable after this
                // Close.
                GZipStream.Close();

                //返回压缩后的byte[]
                result = memoryStream.ToArray();
            }
            return result;
        }

        /// <summary>
        /// GZipStream解压缩字符串
        /// </summary>
        /// <param name="compressBytes"></param>
        /// <returns>byte[]</returns>
        public static byte[] ToDecompressBytes(this byte[] compressBytes)
        {
            byte[] bytes = null;
            //创建目标流
            using (MemoryStream memoryStream = new MemoryStream())
            {
                //创建原始流
                using (MemoryStream mStream = new MemoryStream(compressBytes))
                {
                    // Any failure while decompressing, such as input that is not gzip data, is
                    // caught and gives null. The MemoryStream built from compressBytes is created
                    // outside this try, so a null array still throws.
                    try
                    {
                        GZipStream GZipStream = new GZipStream(mStream, CompressionMode.Decompress);
                        GZipStream.CopyTo(memoryStream);

                        GZipStream.Close();
                        bytes = memoryStream.ToArray();
                    }
                    catch(Exception)
                    {
                        bytes = null;
                    }                
                }
            }

            return bytes;
        }

        /// <summary>
        /// 使用AES密钥加密
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="aesKey">16字节密钥（32位字符串）</param>
        /// <returns></returns>
        public static byte[] ToAESEncryptBytes(this Byte[] bytes, Byte[] aesKey)
        {
            if (bytes == null)
                return null;
            byte[] encryptedBytes = null;
            try
            {
                using (var aes = Aes.Create())
                {
                    // The Key setter accepts only 16, 24 or 32 bytes and throws otherwise; the
                    // catch below rethrows that exception unchanged.
                    aes.Key = aesKey;
                    // An MD5 digest is 16 bytes, which matches the AES block size that the IV
                    // setter requires.
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;

                    ICryptoTransform encrypt = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Disposing the CryptoStream flushes the final block with PKCS7 padding,
                        // which is why ms.ToArray is read only after this using ends. A 20-byte
                        // input becomes 32 bytes, and a 16-byte input also becomes 32 because a
                        // full block of padding is added.
                        using (CryptoStream cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                        {
                            cs.Write(bytes, 0, bytes.Length);
                        }
                        encryptedBytes = ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return encryptedBytes;
        }

        /// <summary>
        /// AES密钥解密
        /// </summary>
        /// <param name="encryptBytes"></param>
        /// <param name="aesKey">16字节密钥（32位字符串）</param>
        /// <returns></returns>
        public static byte[] ToAESDecryptBytes(this Byte[] encryptBytes, Byte[] aesKey)
        {
            // A null array passes a count of 0, but the overload below returns null for it before
            // the count is used.
            return encryptBytes.ToAESDecryptBytes(aesKey, 0, encryptBytes?.Length ?? 0);
        }

        /// <summary>
        /// Decrypts only count bytes starting at index, so a caller can skip a header or trailer
        /// without copying the array. The slice must be a whole number of 16-byte blocks.
        /// </summary>
        public static byte[] ToAESDecryptBytes(this Byte[] encryptBytes, Byte[] aesKey, int index, int count)
        {
            if (encryptBytes == null)
                return null;
            byte[] encryptedBytes = null;
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = aesKey.ToMD5Bytes();
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;

                    ICryptoTransform encrypt = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Padding is checked and stripped when the CryptoStream is disposed, so a
                        // wrong key or a truncated slice surfaces as a CryptographicException at
                        // the end of this using and is rethrown.
                        using (CryptoStream cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                        {
                            cs.Write(encryptBytes, index, count);
                        }
                        encryptedBytes = ms.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return encryptedBytes;
        }

        /// <summary>
        /// AES/ECB/PKCS7解密
        /// </summary>
        /// <param name="enBytes"></param>
        /// <param name="keyBytes"></param>
        /// <returns></returns>
        public static byte[] ToAESDecryptECB_PKCS7(this Byte[] enBytes, Byte[] keyBytes)
        {
            byte[] decryptBytes = null;
            try
            {
                // No IV is set here, and the whole input goes through one TransformFinalBlock
                // call, which also strips the PKCS7 padding. The length of enBytes must be a
                // multiple of 16.
                var mAesServiceProvider = new RijndaelManaged
                {
                    Key = keyBytes,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                var ICryptoTransform = mAesServiceProvider.CreateDecryptor();
                decryptBytes = ICryptoTransform.TransformFinalBlock(enBytes, 0, enBytes.Length);
            }
            catch (Exception)
            {
                throw;
            }
            return decryptBytes;
        }

        /// <summary>
        /// DES/CBC/PKCS5解密
        /// </summary>
        /// <param name="enBytes"></param>
        /// <param name="keyBytes"></param>
        /// <returns></returns>
        public static byte[] ToDESDecryptCBC_PKCS5(this Byte[] enBytes, Byte[] keyBytes)
        {
            byte[] decryptBytes = null;
            // Key and IV are both keyBytes, so the key must be exactly 8 bytes. The encrypt method
            // below uses the same setup, so data round-trips between these two. With DES's 8-byte
            // block, PKCS7 padding is byte for byte the PKCS5 named in the summary.
            DES des = new DESCryptoServiceProvider
            {
                Key = keyBytes,
                IV = keyBytes,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
            ICryptoTransform desDecrypt = des.CreateDecryptor();
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, desDecrypt, CryptoStreamMode.Write))
                {
                    cs.Write(enBytes, 0, enBytes.Length);
                }
                decryptBytes = ms.ToArray();
            }
            return decryptBytes;
        }

        /// <summary>
        /// DES/CBC/PKCS5加密
        /// </summary>
        /// <param name="msgBytes"></param>
        /// <param name="keyBytes"></param>
        /// <returns></returns>
        public static byte[] ToDESEncryptCBC_PKCS5(this Byte[] msgBytes, Byte[] keyBytes)
        {
            byte[] encryptedBytes = null;
            // Uses the same Key, IV, mode and padding as the decrypt method above. The output is
            // the input length rounded up to the next multiple of 8, with a full extra block when
            // the input is already a multiple, so 8 bytes in give 16 out.
            DES des = new DESCryptoServiceProvider
            {
                Key = keyBytes,
                IV = keyBytes,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
            ICryptoTransform desEncrypt = des.CreateEncryptor();
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, desEncrypt, CryptoStreamMode.Write))
                {
                    cs.Write(msgBytes, 0, msgBytes.Length);
                }
                encryptedBytes = ms.ToArray();
            }
            return encryptedBytes;
        }

        public static string GetPrefixUrl(this string val)
        {
            if (val.Length < 9)
            {
                return val;
            }
            var ind = val.IndexOf('/', 8);
            if (ind < 0)
            {
                return val;
            }

            return val.Substring(0, ind);
        }
    }
}
