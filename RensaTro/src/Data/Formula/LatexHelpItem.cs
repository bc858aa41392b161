using PList;

namespace RensaTro.Data.Formula
{
    public partial class LatexHelpItem
    {
        /// <summary>
        /// An absent key returns def; a present one must hold an integer.
        /// </summary>
        public static long ReadPListDict(PListDict dic, string key, long def)
        {
            if (dic.ContainsKey(key))
            {
                return ((PListInteger)dic[key]).Value;
            }
            return def;
        }

        /// <summary>
        /// An absent key returns def; a present one must hold a real.
        /// </summary>
        public static double ReadPListDict(PListDict dic, string key, double def)
        {
            if (dic.ContainsKey(key))
            {
                return ((PListReal)dic[key]).Value;
            }
            return def;
        }
    }
}
