/*
 * Encrypts a string with DES to Base64 text and decrypts it back. Both methods take the key and IV
 * from the same sKey and convert text with Encoding.Default. They only undo each other while both
 * of these stay the same between encrypting and decrypting.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;

namespace ELLEDEX.Infrastructure
{
    /// <summary>
    /// DES加密
    /// </summary>
    public class DESEncrypt
    {
        /// <summary>
        /// Its eight ASCII characters give the 8-byte key DES requires and also serve as the IV.
        /// Changing it makes strings produced earlier undecryptable.
        /// </summary>
        private static string sKey = "ABCDabcd";
        #region ========加密========
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str"></param> 
        /// <returns></returns>
        public static string Encrypt(string str)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.Default.GetBytes(str);
            //建立加密对象的密钥和偏移量
            des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock pads and writes the last block under the provider's default CBC mode
            // and PKCS7 padding; without it the output would lack that block.
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
        #endregion

        #region ========解密========
        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <returns></returns>
        public static string Decrypt(string pToDecrypt)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Text that is not valid Base64 throws FormatException here. A wrong key or altered
            // data usually fails later at FlushFinalBlock with a CryptographicException.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
            //建立加密对象的密钥和偏移量，此值重要，不能修改
            des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
            MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            return Encoding.Default.GetString(ms.ToArray());
        }
        #endregion

    }

}
