/*
 * Manages A/B test assignment: it loads test policies from the server, or from encrypted local
 * records when the server returns nothing, and gives the user a label for each unit in
 * ABTestUnits. The single instance builds its state in the constructor: it fetches the policies
 * first and then resolves the labels, so both lists are ready before any lookup.
 * GetPolicyForTestName then joins the two, matching a test's name and the user's label to a policy
 * entry. Policies and labels are written back to configuration on the WPF dispatcher.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ELLEDEX.Business.Service
{
    public class ABTestName
    {
        public static string Test_Pay1 = "Test_Pay1";
        public static string Test_Pay2 = "Test_Pay2";
        public static string Test_Pay3 = "Test_Pay3";
        public static string Test_Pay4 = "Test_Pay4";
        public static string Test_Pay5 = "Test_Pay5";
        public static string Test_Pay6 = "Test_Pay6";
        public static string Test_Pay7 = "Test_Pay7";
        public static string Test_Pay8 = "Test_Pay8";
        public static string Test_Pay9 = "Test_Pay9";
        public static string Test_Pay10 = "Test_Pay3";
    }

    public class ABTestManager
    {
        /// <summary>
        /// Set to true by GetABTestTagFromFile and never reset, so once the local fallback has run,
        /// later RequestTestInfo calls discard the server data and load from the file again.
        /// </summary>
        private static bool _usingLocal = false;

        /// <summary>
        /// 加载测试规则对应的组
        /// </summary>
        public static List<string> ABTestUnits = new List<string> { ABTestName.Test_Pay1 };

        private static ABTestManager Instance;
        /// <summary>
        /// Creates the instance lazily on first call, and that runs the server request and label
        /// setup.
        /// </summary>
        public static ABTestManager GetInstance()
        {
            if (Instance == null)
            {
                Instance = new ABTestManager();
            }
            return Instance;
        }

        /// <summary>
        /// 每组对应的标签，初始化时制定每组对应的名称，如果不关注某组则之后不会获取该组配置信息
        /// </summary>
        private Dictionary<string, string> TestLabels = new Dictionary<string, string>();

        /// <summary>
        /// 从服务器获取的测试用户配置
        /// </summary>
        public List<ABTestInfo> TestInfos { get; set; } = new List<ABTestInfo>();

        private ABTestManager()
        {
            // 优先从服务器获取测试信息
            RequestTestInfo();
            InitUserLabel();
        }

        /// <summary>
        /// 发送请求从服务器上加载测试信息
        /// </summary>
        public void RequestTestInfo()
        {
            // When _usingLocal is true, the server is still called but its result is thrown away.
            var data = new ServerHelp().GetABTestInfos();
            if(_usingLocal)
            {
                data = null;
            }
            if (data != null)
            {
                TestInfos = data;
                // Saving runs only when a WPF Application exists; without one the fetched data is
                // kept in memory but never recorded.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    RecordABTestInfoToFile();
                });
            }
            else
            {
                // 如果请求失败，尝试从以前的记录加载
                GetABTestTagFromFile();
            }
        }

        /// <summary>
        /// 初始化用户标签
        /// </summary>
        private void InitUserLabel()
        {
            // 检测新增的测试组
            var needToSave = false;

            foreach (var unit in ABTestUnits)
            {
                var tag = ConfigHelper.GetABTestMark(unit);
                if (string.IsNullOrEmpty(tag))
                {
                    needToSave = true;
                    //不存在则请求
                    tag = new ServerHelp().GetABTestType();

                    //还是不存在则使用默认标签
                    if(string.IsNullOrEmpty(tag))
                    {
                        // Fallback label when neither configuration nor the server gives one, so
                        // every listed unit always ends up with a non-empty label.
                        tag = "Z";
                    }
                }
                TestLabels.Add(unit, tag);
            }
            
            //如果存在新的标签，重新保存
            if (needToSave)
            {
                // Saved asynchronously on the dispatcher, so the labels are written after the
                // constructor returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RecordABTestLabelToFile();
                }));
            }
        }

        /// <summary>
        /// 根据用户配置和服务器上的配置获取相关配置信息
        /// </summary>
        public int GetPolicyForTestName(string testName)
        {
            var title = "";
            // -1 means no policy was found: the name is empty or not a listed unit, or no entry
            // matches.
            var policyValue = -1;
            if (!string.IsNullOrEmpty(testName) && TestLabels != null && TestLabels.ContainsKey(testName))
            {
                title = TestLabels[testName];
                if (TestInfos != null)
                {
                    try
                    {
                        // Both name and label must match; for example, label "Z" for Test_Pay1 and
                        // an entry {name "Test_Pay1", label "Z", value 2} gives 2. An entry with a
                        // null name throws, is logged, and gives -1.
                        var find = TestInfos.Find((s) => { return s.name.Equals(testName) && s.label.Equals(title); });
                        if (find != null)
                        {
                            policyValue = find.value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("获取测试信息出错！", ex);
                    }
                }
            }
            return policyValue;
        }

        public string GetLabelForTestName(string testName)
        {
            if (!string.IsNullOrEmpty(testName) && TestLabels != null && TestLabels.ContainsKey(testName))
            {
                return TestLabels[testName];
            }
            return "";
        }

        /// <summary>
        /// Appends to TestInfos instead of replacing it, so entries already in the list stay.
        /// </summary>
        public void GetABTestTagFromFile()
        {
            _usingLocal = true;
            var localRecords = ConfigHelper.GetABTestRecords();
            if (localRecords != null && localRecords.Count > 0)
            {
                try
                {
                    foreach (var record in localRecords)
                    {
                        // Each record is decrypted and then deserialized; if one record throws,
                        // the loop stops, and records added before it are kept.
                        var abTest = Newtonsoft.Json.JsonConvert.DeserializeObject<ABTestInfo>(Utils.Decrypt(record));
                        if (abTest != null)
                        {
                            TestInfos.Add(abTest);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("解析用户信息失败！", ex);
                }
            }
        }

        public void RecordABTestInfoToFile()
        {
            try
            {
                var tags = new List<string>();
                // Each policy is serialized and encrypted on its own, one stored string per entry,
                // which is the format GetABTestTagFromFile reads back.
                foreach (var item in TestInfos)
                {
                    var desStr = Newtonsoft.Json.JsonConvert.SerializeObject(item);
                    desStr = Utils.Encrypt(desStr);
                    tags.Add(desStr);
                }

                ConfigHelper.SetABTestRecords(tags);
            }
            catch (Exception e)
            {
                Logger.LogException("记录用户信息出错！", e);
            }
        }

        public void RecordABTestLabelToFile()
        {
            if (TestLabels == null)
            {
                return;
            }
            try
            {
                // Writes one mark per unit key, including labels that were already stored.
                foreach (var key in TestLabels.Keys)
                {
                    ConfigHelper.SetABTestMark(key, TestLabels[key]);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("保存用户信息出错！", e);
            }
        }
    }
}
