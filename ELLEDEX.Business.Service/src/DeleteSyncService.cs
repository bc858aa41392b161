/*
 * Keeps a list of map deletion records as one JSON string in configuration, so it can be merged
 * with later deletions and cleared. SaveAllRecords reads the stored list through GetAllRecords,
 * adds the new records and writes the whole list back; ClearAndSaveRecords empties it.
 */
using ELLEDEX.Business.Model.Sync;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Business.Service
{
    public class DeleteSyncService
    {
        private static DeleteSyncService _instance;

        public static DeleteSyncService Instance{
            get{
                if(_instance == null){
                    _instance = new DeleteSyncService();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// 获取所有记录
        /// </summary>
        /// <returns></returns>
        public List<MapDelRecord> GetAllRecords()
        {
            // Starts empty, so missing content or a parse failure yields an empty list.
            var list = new List<MapDelRecord>();
            var content = ConfigHelper.GetDelRecords();
            try{
                if (!string.IsNullOrEmpty(content))
                {
                    list = JsonConvert.DeserializeObject<List<MapDelRecord>>(content);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MapDelRecord反序列化失败！", ex);
            }
            if (list != null && list.Any())
            {
                // Every loaded record is stamped with the current user's email and the Area type,
                // replacing whatever was stored.
                foreach(var item in list)
                {
                    item.userId = User.Instance.Email;
                    item.delType = DelType.Area;
                }
            }
            return list;
        }


        /// <summary>
        /// 保存删除记录
        /// </summary>
        /// <param name="delRecords"></param>
        public void SaveAllRecords(List<MapDelRecord> delRecords)
        {
            var content = "";
            try
            {
                if (delRecords != null && delRecords.Any())
                {
                    // Merges into the stored list, so the saved records carry the userId and
                    // delType that GetAllRecords stamped on them.
                    var allRecords = GetAllRecords();
                    foreach(var item in delRecords)
                    {
                        // Duplicate checks use MapDelRecord's own equality.
                        if (!allRecords.Contains(item))
                        {
                            allRecords.Add(item);
                        }
                    }
                    content = JsonConvert.SerializeObject(allRecords);
                    if (!string.IsNullOrEmpty(content))
                    {
                        ConfigHelper.SaveDelRecords(content);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MapDelRecord序列化失败！", ex);
            }
        }

        public void ClearAndSaveRecords(){
            // Stores an empty string, which GetAllRecords reads as an empty list.
            ConfigHelper.SaveDelRecords("");
        }
    }
}
