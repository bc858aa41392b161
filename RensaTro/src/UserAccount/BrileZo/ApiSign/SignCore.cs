/*
 * Builds request signatures in two ways: an MD5 digest of a parameter string with a shared secret
 * appended, or an RSA SHA-256 signature made with a Base64 private key. For the MD5 path, a caller
 * runs FilterPara on a sorted dictionary, passes the result to CreateLinkString, and gives that
 * string to CreateSign. The RSA helpers parse the key with BouncyCastle and convert it to the XML
 * key format that the .NET RSA classes load.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace RensaTro.UserAccount.BrileZo.ApiSign
{
    // NuGet下载BouncyCastle.Crypto.dll
    public class SignCore
    {
        /// <summary>
        /// 除去数组中的空值和签名参数
        /// </summary>
        /// <param name="dicArrayPre">需要签名的参数</param>
        /// <returns>去掉空值与签名参数后的新签名参数组</returns>
        public static Dictionary<string, string> FilterPara(SortedDictionary<string, string> dicArrayPre)
        {
            Dictionary<string, string> dicArray = new Dictionary<string, string>();
            foreach (var temp in dicArrayPre)
            {
                // The sign key is dropped in any letter case, and so is any entry whose value is
                // null or empty. For example, {a=1, b=, Sign=x} keeps only a=1.
                if (temp.Key.ToLower() != "sign" && !string.IsNullOrEmpty(temp.Value))
                {
                    dicArray.Add(temp.Key, temp.Value);
                }
            }

            return dicArray;
        }


        /// <summary>
        /// 把参数拼接成"参数=参数值"并以&amp;连接的字符串
        /// </summary>
        /// <param name="dicArray">需要拼接的参数</param>
        /// <returns>拼接后的字符串</returns>
        public static string CreateLinkString(Dictionary<string, string> dicArray)
        {
            StringBuilder prestr = new StringBuilder();
            foreach (var temp in dicArray)
            {
                // Values are percent-escaped with Uri.EscapeDataString but keys are not. Each pair
                // ends with &, so the trailing one is trimmed below.
                prestr.Append(temp.Key + "=" + Uri.EscapeDataString(temp.Value) + "&");
            }

            // An empty dictionary yields an empty string.
            return prestr.ToString().TrimEnd('&');
        }

        /// <summary>
        /// 根据参数签名
        /// </summary>
        /// <param name="prestr">需要签名的字符串</param>
        /// <param name="appSecret">私钥</param>
        /// <returns>签名</returns>
        public static string CreateSign(string prestr, string appSecret, string charset = "utf-8")
        {
            // The secret is appended with no separator. A link string "a=1" with secret s is
            // hashed as "a=1secret=s".
            prestr = prestr + "secret=" + appSecret;
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter writes the 16 digest bytes as dash-separated hex. Dropping the
                // dashes and uppercasing gives a 32-character string. charset picks the encoding
                // of the hashed bytes.
                return BitConverter.ToString(md5.ComputeHash(Encoding.GetEncoding(charset).GetBytes(prestr))).Replace("-", "").ToUpper();
            }
        }
        /// <summary>
        /// RSA签名
        /// </summary>
        /// <param name="contentForSign">需要签名的payload</param>
        /// <param name="privateKey">应用私钥</param>
        /// <returns></returns>
        public static string Sign(string contentForSign, string privateKey)
        {
            // PrivateKeyFactory parses DER key bytes, and the cast throws unless the key is an RSA
            // private key with CRT parameters. The key is then exported as XML so
            // RSACryptoServiceProvider can load it.
            string privateKeyXml = DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey))).ToXmlString(true);
            RSACryptoServiceProvider providerPri = new RSACryptoServiceProvider();
            providerPri.FromXmlString(privateKeyXml);
            // Signs the UTF-8 bytes of the content with SHA-256 and PKCS#1 v1.5 padding and
            // returns the signature as Base64.
            return Convert.ToBase64String(providerPri.SignData(Encoding.UTF8.GetBytes(contentForSign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        ///rsa私钥格式转换（java--->.net）
        /// </summary>
        /// <param name="privateKey">java生成的rsa私钥</param>
        /// <returns>.net可用的rsa私钥</returns>
        public static string RSAPrivateKeyJava2DotNet(string privateKey)
        {
            // Parses the key the same way as Sign, so the same cast rule applies.
            RsaPrivateCrtKeyParameters privateKeyParam = (RsaPrivateCrtKeyParameters)PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));

            // Each big integer is written as unsigned big-endian bytes in Base64, the layout that
            // RSA.FromXmlString reads. D is the private exponent.
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                Convert.ToBase64String(privateKeyParam.Modulus.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.PublicExponent.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.P.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.Q.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.DP.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.DQ.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.QInv.ToByteArrayUnsigned()),
                Convert.ToBase64String(privateKeyParam.Exponent.ToByteArrayUnsigned()));

        }
    }

}
