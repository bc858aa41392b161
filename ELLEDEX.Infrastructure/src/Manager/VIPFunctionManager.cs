/*
 * Tracks which paid features a non-VIP user may try once and keeps that state in configuration
 * between runs. GetInstance creates the single manager, loads saved records, then registers the
 * known features with their trial flags. Each record is serialized to JSON, encrypted with
 * Utils.Encrypt and stored as one entry of a string list through ConfigHelper; loading reverses
 * those steps. UseAndCheck is the entry point: VIP users pass, others pass only while a trial is
 * allowed, and passing stamps the trial time and saves all records.
 */
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ELLEDEX.Infrastructure.Manager
{
    public class VIPFunctionManager
    {
        public static readonly string VIPProductID = "0001";
        public static int VIPAdsTrailCount = 0;

        //记录VIP功能
        public List<VIPFunctionRecord> VIPFunctionRecords = new List<VIPFunctionRecord>();
        //记录数据筛选出来的文本
        public List<string> recordTexts = new List<string>();

        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static VIPFunctionManager instance;

        private VIPFunctionManager()
        {
        }

        public static VIPFunctionManager GetInstance()
        {
            if (instance == null)
            {
                instance = new VIPFunctionManager();
                // Loading must come before InitRecords: otherwise InitRecords would add fresh
                // records without LastTrialTime and its SaveRecords calls would overwrite the
                // stored list, giving every used trial back.
                instance.LoadRecords();
                instance.InitRecords();
            }
            return instance;
        }

        /// <summary>
        /// 加载所有的试用功能信息
        /// </summary>
        public void LoadRecords()
        {
            try
            {
                // Each entry is passed through Decrypt, which returns non-Base64 text unchanged,
                // so entries stored as plain JSON also load.
                recordTexts = ConfigHelper.GetVIPFunctionRecordList();
                // The list is replaced rather than appended to, so calling LoadRecords again
                // discards in-memory changes that were not saved.
                VIPFunctionRecords = new List<VIPFunctionRecord>();
                if (recordTexts != null && recordTexts.Count > 0)
                {
                    foreach (string recordText in recordTexts)
                    {
                        VIPFunctionRecord record = JsonConvert.DeserializeObject<VIPFunctionRecord>(Utils.Decrypt(recordText));
                        VIPFunctionRecords.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                // If one entry fails to decrypt or parse, the loop stops here: records read before
                // it stay in the list and later entries are not loaded.
                Logger.LogError("读取付费信息失败！", ex);
            }
        }

        /// <summary>
        /// 初始化需要记录的VIP功能
        /// </summary>
        public void InitRecords()
        {
            // Four features get a one-time trial; ImageHighQuality and FlowChart are registered
            // with trials off, so CanTrialVIPFunction refuses them for non-VIP users.
            AddVIPFunctionRecord(VIPFunctionIDs.ImageMidQualityID, true);
            AddVIPFunctionRecord(VIPFunctionIDs.NodeConnectorID, true);
            AddVIPFunctionRecord(VIPFunctionIDs.BracketID, true);
            AddVIPFunctionRecord(VIPFunctionIDs.TableInsertID, true);
            AddVIPFunctionRecord(VIPFunctionIDs.ImageHighQualityID, false);
            AddVIPFunctionRecord(VIPFunctionIDs.FlowChartID, false);
        }

        /// <summary>
        /// 新增功能记录
        /// </summary>
        /// <param name="funcID"></param>
        /// <param name="trialEnable"></param>
        public void AddVIPFunctionRecord(string funcID, bool trialEnable)
        {
            try
            {
                // Matching is by FuncID only; an existing record keeps its LastTrialTime and just
                // has its TrialEnable flag brought in line with the argument.
                VIPFunctionRecord record = VIPFunctionRecords.Find(s => s.FuncID.Equals(funcID));
                if (record != null)
                {
                    // Writing only when the flag differs avoids rewriting the configuration every
                    // time GetInstance first runs and nothing has changed.
                    if (record.TrialEnable != trialEnable)
                    {
                        record.TrialEnable = trialEnable;
                        SaveRecords();
                    }
                }
                else
                {
                    VIPFunctionRecord vipFuncRecord = new VIPFunctionRecord()
                    {
                        FuncID = funcID,
                        TrialEnable = trialEnable
                    };
                    VIPFunctionRecords.Add(vipFuncRecord);
                    // Each newly added record triggers a save of the whole list.
                    SaveRecords();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("新增付费信息失败！", ex);
            }
        }

        /// <summary>
        /// 使用并校验VIP功能
        /// </summary>
        /// <param name="funcID"></param>
        /// <returns></returns>
        public bool UseAndCheck(string funcID)
        {
            // VIP users are neither checked nor recorded; the method returns true for them without
            // touching the records.
            if (!User.Instance.IsVIP)
            {
                var canUse = CanTrialVIPFunction(funcID);
                if (canUse)
                {
                    // Stamping the trial uses it up: a first UseAndCheck("Bracket") by a non-VIP
                    // user returns true and sets LastTrialTime, and the next call finds that time,
                    // TrialValidate refuses it, and the result is false.
                    TrialVIPFunction(funcID);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 当前是否能试用VIP功能
        /// </summary>
        /// <param name="funcID"></param>
        /// <returns></returns>
        public bool CanTrialVIPFunction(string funcID)
        {
            try
            {
                foreach (VIPFunctionRecord record in VIPFunctionRecords)
                {
                    // Only the first record with this ID and trials enabled is checked; an unknown
                    // ID, a disabled trial or an exception all end in false.
                    if (record.FuncID.Equals(funcID) && record.TrialEnable)
                    {
                        return TrialValidate(record.LastTrialTime);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("校验付费信息失败！", ex);
            }
            return false;
        }

        /// <summary>
        /// 试用VIP功能
        /// </summary>
        /// <param name="funcID"></param>
        public void TrialVIPFunction(string funcID)
        {
            try
            {
                foreach (VIPFunctionRecord record in VIPFunctionRecords)
                {
                    if (record.FuncID.Equals(funcID) && record.TrialEnable)
                    {
                        // Stored as local time text in yyyy-MM-dd HH:mm:ss.fff form, which
                        // TrialValidate parses back with Convert.ToDateTime.
                        record.LastTrialTime = Utils.GetCurrentTimeStamp();
                        SaveRecords();
                        // Stopping at the first match means one save per trial.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("校验付费信息失败！", ex);
            }
        }

        /// <summary>
        /// 保存试用信息
        /// </summary>
        public void SaveRecords()
        {
            try
            {
                // The list is rebuilt from every record and handed to ConfigHelper in full, not
                // just the changed record.
                recordTexts = new List<string>();
                foreach (VIPFunctionRecord record in VIPFunctionRecords)
                {
                    var recordstring = JsonConvert.SerializeObject(record);
                    recordstring = Utils.Encrypt(recordstring);
                    recordTexts.Add(recordstring);
                }
                ConfigHelper.UpdateVIPFunctionRecordList(recordTexts);
            }
            catch (Exception ex)
            {
                Logger.LogError("缓存付费信息失败！", ex);
            }
        }

        /// <summary>
        /// 检测试用是否可用
        /// </summary>
        /// <param name="lastTrialTime"></param>
        /// <returns></returns>
        private bool TrialValidate(string lastTrialTime)
        {
            // A null or empty time means the feature was never tried, so the trial is allowed.
            if (!string.IsNullOrEmpty(lastTrialTime))
            {
                try
                {
                    var currentTime = Convert.ToDateTime(DateTime.Now);
                    var trialTime = Convert.ToDateTime(lastTrialTime);
                    // TimeSpan.Days truncates toward zero: a trial an hour ago gives 0 and a
                    // stored time half a day ahead also gives 0, both refusing the trial; only a
                    // stored time at least one full day in the future yields a negative count and
                    // allows it.
                    if (currentTime.Subtract(trialTime).Days >= 0)
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("时间间隔计算出错！", ex);
                    // A stored time that cannot be parsed allows the trial.
                    return true;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// VIP功能信息
    /// </summary>
    public class VIPFunctionRecord
    {
        /// <summary>
        /// Key for every lookup, compared with string.Equals, so it must match the VIPFunctionIDs
        /// value exactly, including case.
        /// </summary>
        public string FuncID { get; set; }              //功能ID
        public bool TrialEnable { get; set; }           //功能是否可以试用
        /// <summary>
        /// Empty until the first trial, then the GetCurrentTimeStamp text written by
        /// TrialVIPFunction.
        /// </summary>
        public string LastTrialTime { get; set; }       //上次试用时间
    }

    /// <summary>
    /// VIP功能集合
    /// </summary>
    public class VIPFunctionIDs
    {
        //试用1次 对应原来的价值演示一次
        public static readonly string ImageMidQualityID = "ImageMidQuality";                    //导出导图为中清图片
        public static readonly string ImageHighQualityID = "ImageHighQuality";                  //导出导图为高清图片
        public static readonly string ImportImageHighQualityID = "ImportImageHighQuality";      //导入图片为高清图片
        public static readonly string ImportImageOriginalQualityID = "ImportImageOriginalQuality";  //导入图片为原图质量
        public static readonly string FlowChartID = "FlowChart";                                //导出导图为流程图
        public static readonly string FishBornID = "FishBorn";                                  //导出导图为鱼骨图
        public static readonly string NodeConnectorID = "NodeConnector";                        //选中两个节点关联
        public static readonly string BracketID = "Bracket";                                    //一个节点下方构建 [] 的3种样式
        public static readonly string TableInsertID = "TableInsert";                            //选中主节点，插入表格

        /// <summary>
        /// Only six of these IDs are registered by InitRecords; for any other ID,
        /// CanTrialVIPFunction finds no record, and so returns false, unless one was added through
        /// AddVIPFunctionRecord or loaded from configuration.
        /// </summary>
        public static readonly string LogInfo = "登录页面";                                         //登录弹窗
        public static readonly string ExportPDFWithoutWatermarkID = "ExportPDFWithoutWatermark";    //导出PDF时，弹窗是否去水印
        public static readonly string SubMapCreateID = "SubMapCreate";                              //子导图的创建
        public static readonly string SubMapAddID = "SubMapAdd";                                    //子导图的节点添加
        public static readonly string SubMapMigrateID = "SubMapMigrate";                            //子导图的节点迁移
        public static readonly string SubMapRevokeID = "SubMapRevoke";                              //子导图的节点撤销
        public static readonly string CreateMap = "创建导图";                  //创建导图
        public static readonly string DataSynchronizationID = "数据同步";
        public static readonly string FirstVIPPopup = "首次Vip弹窗";       //首次Vip弹窗（埋点）
        public static readonly string VIPBtn = "工具栏Vip按钮";

        public static readonly string PasteNode = "粘贴节点";       //粘贴节点（埋点 127）
        public static readonly string ShortcutKeyNewNode = "快捷键新建节点";       //快捷键新建节点（埋点 176）
        public static readonly string CreateANewNodeUnderTheNode = "节点下方新建节点";       //节点下方新建节点（埋点 182）
        public static readonly string CreateANewNodeBtn = "工具栏创建子节点";       //工具栏创建子节点（埋点177）
        public static readonly string CreateANewTagging = "创建标注节点";      //创建标注节点（埋点181）
    }
}
