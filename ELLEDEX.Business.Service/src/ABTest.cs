/*
 * Assigns each user a variant ("role") for every A/B experiment and keeps those assignments across
 * runs. Experiment definitions come from an online JSON configuration, with a bundled copy used
 * when the download is blank or fails. GetABTestInfoAsync merges the downloaded cases with roles
 * already saved through ConfigHelper, keeps the result on the shared Instance and writes it back.
 * GetRole later reads the saved roles, then that in-memory copy, and draws a new weighted random
 * role only when the experiment has none. Closed experiments are forced to their default role,
 * while open ones keep any role already assigned.
 */
using ELLEDEX.Business.Model.Adapter.Server;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ELLEDEX.Business.Service
{
    public class ABTest
    {
        public Dictionary<string, string> ABTestAllRoles { get; set; } = new Dictionary<string, string>();
        Random random = new Random();

        /// <summary>
        /// In-memory copy of the merged roles, filled on the shared Instance by GetABTestInfoAsync
        /// and used by GetRole and SaveLocalRole only when ConfigHelper returns no stored roles.
        /// </summary>
        public Dictionary<string, string> instalRolesDic = new Dictionary<string, string>();
        public const string url = @"http://scannerfeedback.example/RensaTro_ABTest.json";


        /// <summary>
        /// Read from the Resource folder under the application base directory whenever an ABTest is
        /// constructed, so every new instance (including the ones made in ConfigABTestRoleData,
        /// GetRole callers and HeaderDic) reads the file again; a missing file makes construction
        /// throw.
        /// </summary>
        readonly ABTestModel _defaultABTestModel = JsonConvert.DeserializeObject<ABTestModel>(File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resource/RensaTro_ABTest.json")));
               
        public static readonly string ABTestPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"RensaTro\1.0.0.0\RensaTro_ABTest.json");

        private static ABTest _instance;

        /// <summary>
        /// Created lazily on first access and then reused, so instalRolesDic set through it is
        /// visible to later GetRole and SaveLocalRole calls.
        /// </summary>
        public static ABTest Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ABTest();
                }
                return _instance;
            }
        }

        private volatile bool IsAssignedRole;

        public async Task GetABTestInfoAsync()
        {
            ABTestModel cloudABTestModel = await ReadOnlineABTestConfigurationAsync();                   
            // Roles are merged and saved only when the download or fallback actually lists test
            // cases; otherwise stored roles and instalRolesDic stay untouched.
            if (cloudABTestModel.TestCases != null && cloudABTestModel.TestCases.Count>0)
            {
                Dictionary<string, string> localABTestRoles = ConfigHelper.GetABTestRoles();              
                localABTestRoles = ConfigABTestRoleData(localABTestRoles, cloudABTestModel);
                Instance.instalRolesDic = localABTestRoles;
                ConfigHelper.WriteABTestRoles(localABTestRoles);
                IsAssignedRole = true;
            }            
        }

        /// <summary>
        /// 根据本地ABTest分流文件和云端ABTest配置文件共同组成的新ABTest测试分流文件
        /// </summary>
        /// <param name="LocalABTestRoles">本地ABTest分流文件集合</param>
        /// <param name="CloudABTestModel">云端ABTest配置文件集合</param>
        public static Dictionary<string,string> ConfigABTestRoleData(Dictionary<string, string> LocalABTestRoles, ABTestModel CloudABTestModel)
        {
            // Each entry of TestCases is itself a dictionary, so one entry may define several
            // experiments; all of its keys are processed.
            foreach (var testItemObj in CloudABTestModel.TestCases)
            {              
                foreach (var testItemString in testItemObj.Keys)
                {
                    //检验云端识别到的test case是不是全量
                    if (!testItemObj[testItemString].IsOpen)
                    {
                        string caseDefaultRole = testItemObj[testItemString].DefaultRole;
                        // Closed experiment: whatever was stored is replaced by the default role,
                        // and a null local dictionary becomes a new one holding just this case.
                        if (LocalABTestRoles != null && !LocalABTestRoles.ContainsKey(testItemString))
                        {
                            LocalABTestRoles.Add(testItemString, caseDefaultRole);
                        }
                        else
                        {
                            Dictionary<string, string> tempCase = new Dictionary<string, string>() { { testItemString, caseDefaultRole } };
                            if (LocalABTestRoles == null)
                            {
                                LocalABTestRoles = tempCase;
                            }
                            else if (LocalABTestRoles.ContainsKey(testItemString))
                            {
                                LocalABTestRoles.Remove(testItemString);
                                LocalABTestRoles.Add(testItemString, caseDefaultRole);
                            }
                            else
                            {
                                LocalABTestRoles.Add(testItemString, caseDefaultRole);
                            }
                        }
                    }
                    else
                    {
                        //忽略云端已经分配过的ABTest分流信息，将新识别的ABTest分流信息添加到本地
                        if (LocalABTestRoles == null || !LocalABTestRoles.ContainsKey(testItemString))
                        {
                            // Open experiment not yet assigned: a fresh instance draws the role,
                            // so an existing assignment for an open experiment is never redrawn.
                            ABTest abTest = new ABTest();
                            string caseRole = abTest.RoleAssignments(testItemObj[testItemString]);
                            if (LocalABTestRoles == null)
                            {
                                LocalABTestRoles = new Dictionary<string, string>() { { testItemString, caseRole } };
                            }else if (LocalABTestRoles.ContainsKey(testItemString))
                            {
                                LocalABTestRoles.Remove(testItemString);
                                LocalABTestRoles.Add(testItemString, caseRole);
                            }
                            else
                            {
                                LocalABTestRoles.Add(testItemString, caseRole);
                            }                            
                        }
                    }
                }
            }
            // Returns the same dictionary that was passed in, mutated, unless it was null; with
            // null input and no cases the result is still null.
            return LocalABTestRoles;
        }
        /// <summary>  
        /// 异步读取在线ABTest配置  
        /// </summary>  
        /// <returns>ABTest配置模型</returns>  
        public async Task<ABTestModel> ReadOnlineABTestConfigurationAsync()
        {
            // The download runs on a thread-pool thread; a blank response or any exception falls
            // back to the bundled model instead of failing.
            return await Task.Run(() =>
            {
                try
                {
                    ServerHelp serverHelp = new ServerHelp();
                    string jsonStr = serverHelp.GetHtmlStr(url);
                    if (!string.IsNullOrWhiteSpace(jsonStr))
                    {
                        return JsonConvert.DeserializeObject<ABTestModel>(jsonStr);
                    }
                    else
                    {
                        return _defaultABTestModel;
                    }
                }
                catch (Exception)
                {
                    return _defaultABTestModel;
                }
            });
        }


        /// <summary>
        /// 分配角色
        /// </summary>
        public string RoleAssignments(TestModel TestModel)
        {
            string defaultRole = TestModel.DefaultRole;           
            // Returns DefaultRole when the experiment is closed or has no weights.
            if(TestModel.ABConfig.Count>0&& TestModel.IsOpen)
            {
                int maxRandom = 0;
                //计算流量占比的最大范围
                foreach (var item in TestModel.ABConfig)
                {
                    // Each ABConfig entry contributes only its first key/value pair; the weight is
                    // scaled to whole hundredths, e.g. 0.3 and 0.7 give 30 and 70, so maxRandom is
                    // 100.
                    double rang = item.First().Value * 100;
                    maxRandom += (int)Math.Round(rang, 0);
                }               
                // Random.Next returns 0 to maxRandom−1; if every weight rounds to zero it returns
                // 0 and no bucket matches, so DefaultRole is returned.
                int randomNum = random.Next(0, maxRandom);
                int rangNum = 0;
                foreach (var item in TestModel.ABConfig)
                {
                    rangNum += (int)Math.Round(item.First().Value * 100, 0);                  
                    // Cumulative buckets: with weights 30 and 70 and a draw of 42, the first total
                    // 30 is not above 42, the second total 100 is, so the second key wins.
                    if (rangNum > randomNum)
                    {
                        return item.First().Key;                       
                    }
                }
            }
            return defaultRole;
        }


        public bool IsAllocateAll(Dictionary<string, string> localABTestRoles, List<Dictionary<string, TestModel>> aBTestList)
        {         
            if (localABTestRoles == null|| aBTestList==null)
            {
                return false;
            }
            // True only when the counts match and each list entry's first key has a stored role;
            // e.g. stored {a,b} against cases a and c gives false.
            if (localABTestRoles.Count == aBTestList.Count)
            {
                foreach (var item in aBTestList)
                {
                    if (!localABTestRoles.ContainsKey(item.First().Key))
                    {
                        return false;
                    }
                }               
                return true;
            }
            else
            {
                return false;
            }            
        }


        public string GetRole(string ExperimentName)
        {
            string role;
            Dictionary<string, string> result = ConfigHelper.GetABTestRoles();
            // The in-memory roles are used only when ConfigHelper has nothing stored, not to fill
            // gaps in a stored set.
            if (Instance.instalRolesDic != null && result == null)
            {
                result = Instance.instalRolesDic;
            }
            if (result != null && result.ContainsKey(ExperimentName))
            {
                return result[ExperimentName];
            }
            else
            {
                // The experiment must exist in the bundled default cases, since the role is drawn
                // from that definition rather than the online one.
                TestModel testModel = _defaultABTestModel.TestCases.Find(x => x.ContainsKey(ExperimentName)).First().Value;              
                role = RoleAssignments(testModel);
                result = new Dictionary<string, string>() { { ExperimentName, role } };
                // Writes a dictionary holding only this experiment; how it combines with other
                // stored roles depends on ConfigHelper.WriteABTestRoles.
                ConfigHelper.WriteABTestRoles(result);
                return role;
            }
        }

        public async void test()
        {
            Dictionary<string, int> temp = new Dictionary<string, int>();
            ABTestModel testModel = await ReadOnlineABTestConfigurationAsync();
            for (int i = 0; i < 1000; i++)
            {
                string test = RoleAssignments(testModel.TestCases.First().First().Value);
                if (temp.ContainsKey(test))
                {
                    temp[test]++;
                }
                else
                {
                    temp.Add(test, 1);
                }
            }
        }

        public static Dictionary<string, object> HeaderDic()
        {
            ABTest abTest = new ABTest();
            Dictionary<string, object> headers = new Dictionary<string, object>();
            headers.Add("test1", abTest.GetRole("test1"));
            // GetRole runs again for each test2 lookup, so an unassigned test2 gets drawn and
            // written on the first call and read back on the second.
            if (!string.IsNullOrEmpty(abTest.GetRole("test2")))
            {
                headers.Add("test2", abTest.GetRole("test2"));
            }
            return headers;
        }


        /// <summary>
        /// 将云端可能重启配置文件变动，导致角色分配变动的情况写到本地文件中
        /// </summary>
        public static void SaveLocalRole()
        {
            Dictionary<string, string> result = ConfigHelper.GetABTestRoles();
            // Persists the in-memory roles only when no stored roles exist, so it never overwrites
            // roles already written.
            if (Instance.instalRolesDic != null && result == null)
            {
                result = Instance.instalRolesDic;
                ConfigHelper.WriteABTestRoles(result);
            }
        }
    }
}
