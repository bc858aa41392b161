/*
 * Loads an XAML resource dictionary from a pack URI once, through a static Instance built in the
 * static constructor, and copies each entry whose value is an ImageSource into a string-keyed
 * dictionary. That dictionary is then sorted into OrderResourceList by a numeric rank built from
 * each key's kind and leading digits. Lookups go from key to image, from image to key, and from
 * image to a kind/name pair parsed from its key, and entries can be filtered by kind. All of them
 * read the dictionary filled by the constructor.
 */
using ELLEDEX.Constant.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.Infrastructure.Helper
{
    /// <summary>
    /// Static Icon Resource
    /// </summary>
    public class StaticIconResourceHelper
    {
        #region 必要字段
        /// <summary>
        /// 获取Icon词典uri
        /// </summary>
        private const string IconDictionUri = "pack://application:,,,/RensaTro;component/Resource/GeometryIcon.xaml";
        /// <summary>
        /// 为当前实例维护图标词典
        /// </summary>
        private ResourceDictionary _resourceDictionary;
        /// <summary>
        /// 图标命名规则 (Kind)_(Name)
        /// </summary>
        private const string IconNamePattern = @"Icon_(?<Kind>\w+)_(?<Name>\w+)\.";
        #endregion

        /// <summary>
        /// 为当前应了个提供全局访问点
        /// </summary>
        public static StaticIconResourceHelper Instance { get; private set; }

        /// <summary>
        /// 静态构造函数创建Instance
        /// </summary>
        static StaticIconResourceHelper()
        {
            // Runs before the first use of Instance; if loading the dictionary throws, the failure
            // surfaces as a TypeInitializationException.
            Instance = new StaticIconResourceHelper();
        }

        #region 构造函数
        /// <summary>
        /// 保护构造函数
        /// </summary>
        protected StaticIconResourceHelper()
        {
            //创建资源词典
            _resourceDictionary = new ResourceDictionary() { Source = new Uri(IconDictionUri, UriKind.Absolute) };
            //初始化词典
            this.ResourceDictionary = new Dictionary<string, ImageSource>();
            // Enumerating a ResourceDictionary yields DictionaryEntry items; entries of any other
            // value type are skipped.
            foreach (DictionaryEntry item in _resourceDictionary)
            {
                var geometryIcon = item.Value as ImageSource;
                if (geometryIcon != null)
                {
                    this.ResourceDictionary.Add(item.Key.ToString(), geometryIcon);
                }
            }
            //Order
            OrderResourceList = ResourceDictionary.OrderBy(v => OrderByRule(v.Key)).ToList();
        }

        /// <summary>
        /// 资源图片编号规则
        /// 图片种类英文序列号+图片固有序列号p或比如 6p5 等于6005
        /// color左0 plainback 左1 icongeometry 左2
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int OrderByRule(string key)
        {
            // These defaults are used when the kind does not parse or the name has no leading
            // digits.
            string result_int_left = "99";
            string result_int_right = "99";
            // Index 1 and index 2 are read, so a key with fewer than two underscores throws
            // IndexOutOfRangeException.
            string[] key_spilt_array = key.Split('_');
            IconVisualKindEnum visualRankKind;
            // For a key "Icon_K_12a" where K parses to enum value 2, left is "2" and right is
            // "12", giving 212; an unknown kind gives 9912, and no leading digits gives 299.
            if (Enum.TryParse(key_spilt_array[1], out visualRankKind)) result_int_left = ((int)visualRankKind).ToString();
            var if_number_regex = @"^(\d+)";
            var if_number_rMat = Regex.Match(key_spilt_array[2], if_number_regex);
            if (if_number_rMat.Success)
            {
                result_int_right = if_number_rMat.Value;
            }
            // The parts are joined as text, so the digit count matters: "2"+"5" is 25 but "2"+"50"
            // is 250. A long digit run overflows int.Parse.
            return int.Parse(result_int_left + result_int_right);
        }

        #endregion

        #region 常规测试用属性
        /// <summary>
        /// 根据逻辑序号获取的词典资源
        /// </summary>
        public List<KeyValuePair<string, ImageSource>> OrderResourceList { get; set; }

        /// <summary>
        /// 维护图标词典 (key,v)
        /// </summary>
        public Dictionary<string, ImageSource> ResourceDictionary { get; private set; }
        #endregion


        #region 资源获取/设置方式
        /// <summary>
        /// 通过图标的key获取Icon
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public ImageSource GetImageSourceByKey(string resourceName)
        {
            // Null and empty both throw, while a well-formed but unknown key returns null.
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }
            if (ResourceDictionary.ContainsKey(resourceName))
            {
                return ResourceDictionary[resourceName];
            }
            return null;
        }

        /// <summary>
        /// 通过图标的key获取Icon
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public ImageSource GetImageSourceByVisualKindAndVisualName(IconVisualKindEnum kind, string name)
        {           
            // The result follows GetImageSourceByKey's rules: null for an unknown key, and an
            // exception if the built key is empty.
            var key = VisualRankKindHelper.ToDictionaryKey(kind, name);
            return GetImageSourceByKey(key);
        }

        /// <summary>
        /// 通过图片获取key
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public string GetKeyByImageSource(ImageSource img)
        {
            // ContainsValue scans every value, and the loop scans again. When several keys share
            // an image, the first in enumeration order is returned.
            if (ResourceDictionary.ContainsValue(img))
            {
                foreach (var item in ResourceDictionary)
                {
                    if (item.Value != null && item.Value.Equals(img))
                    {
                        return item.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 通过图标资源得到 类别与名称
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        public Tuple<string, string> GetVisualRankKindAndNameByImageSource(ImageSource img)
        {
            var key = GetKeyByImageSource(img);
            if (!string.IsNullOrEmpty(key))
            {
                // The pattern needs an "Icon_" prefix and a trailing dot. Because \w also matches
                // underscores, in "Icon_A_B_C." Kind becomes "A_B" and Name becomes "C".
                Regex keyRegex = new Regex(IconNamePattern);
                var match = keyRegex.Match(key);
                if (match.Success)
                {
                    return new Tuple<string, string>(match.Groups["Kind"].Value.ToString(), match.Groups["Name"].Value.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// 为图标词典分类
        /// </summary>
        /// <param name="visualRankKind"></param>
        public Dictionary<string, ImageSource> CategorifyByVisualRankKind(IconVisualKindEnum visualRankKind)
        {
            // The prefix test uses the enum name with no trailing underscore, so longer kind names
            // sharing that prefix also match. ToDictionary throws if two matches share the same
            // last segment.
            return ResourceDictionary.Where(v => v.Key != null && v.Key.StartsWith(string.Format("Icon_{0}", visualRankKind))).
                                ToDictionary(v => v.Key.Split('_').Last(), v => v.Value);
        }
        #endregion
    }
}
