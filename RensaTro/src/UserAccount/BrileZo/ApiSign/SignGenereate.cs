using System.Collections.Generic;

namespace RensaTro.UserAccount.BrileZo.ApiSign
{
    public class SignGenereate
    {
        /// <summary>
        /// Signs a request for the account server: sign and signType and empty values are left
        /// out, the rest joined in key order as "k=v&amp;..." and signed RSA2 with the app's key.
        /// </summary>
        public static string CreateRequestMySign(SortedDictionary<string, string> sPara)
        {
            sPara.Remove("signType");
            return SignCore.Sign(SignCore.CreateLinkString(SignCore.FilterPara(sPara)), LyHelper.Key);
        }
    }
}
