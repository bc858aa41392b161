/*
 * Collects the outcome of comparing local and cloud projects into lists of maps to save locally,
 * upload, save to the recycle bin, or delete, plus cloud–local conflict pairs. The Add methods
 * keep the save and upload lists apart by identifier: adding to one drops other objects with the
 * same identifier from the other. Disctinct can remove remaining duplicates afterward.
 * CloudUpdateExist only ever latches to true through its property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ELLEDEX.Business.Model.Map;
using ELLEDEX.Infrastructure;
using ELLEDEX.Constant.Enums;
using RensaTro;
using System.Windows;

namespace RensaTro.Data.Sync
{
    /// <summary>
    /// 本地与云端项目数据同步比较结果。
    /// </summary>
    public class SyncCompareResultModel
    {
        /// <summary>
        /// Every collection is created here and the setters are private, so none is ever null.
        /// </summary>
        public SyncCompareResultModel()
        {
            NeedSaveMaps = new List<MapModel>();
            // Assigned to a List<MapModel> property, so ObservableList must derive from
            // List<MapModel>.
            NeedUploadMaps = new ELLEDEX.Infrastructure.ObservableList<MapModel>();
            NeedSaveRecycleMaps = new List<MapModel>();
            ConflictMaps = new Dictionary<MapModel, MapModel>();
            NeedDeleteMaps = new List<MapModel>();
        }

        /// <summary>
        /// 本地所有需要保存到本地数据库的项目数据。
        /// </summary>
        public List<MapModel> NeedSaveMaps { get; private set; }

        /// <summary>
        /// 本地所有需要保存到本地数据库的云项目数据。
        /// </summary>
        public ReadOnlyCollection<MapModel> NeedSaveCloudMaps
        {
            get
            {
                // Builds a new filtered read-only copy on each read; later changes to NeedSaveMaps
                // do not show in an earlier result.
                return NeedSaveMaps.FindAll(p => p.IsCloudFile).AsReadOnly();
            }
        }

        /// <summary>
        /// 本地所有需要上传到云端的项目数据。
        /// </summary>
        public List<MapModel> NeedUploadMaps { get; private set; }

        /// <summary>
        /// 本地所有需要保存到本地数据库的回收站项目数据。
        /// </summary>
        public List<MapModel> NeedSaveRecycleMaps { get; private set; }

        /// <summary>
        /// 本地所有需要从数据库中逻辑删除(ConfigState=-1)的数据。
        /// </summary>
        public List<MapModel> NeedDeleteMaps { get; private set; }

        /// <summary>
        /// 本地所有需要保存到本地数据库的回收站云项目数据。
        /// </summary>
        public ReadOnlyCollection<MapModel> NeedSaveCloudRecycleMaps
        {
            get
            {
                return NeedSaveRecycleMaps.FindAll(p => p.IsCloudFile).AsReadOnly();
            }
        }

        /// <summary>
        /// 本地与云端有冲突的项目数据集合。
        /// 存储格式：Key-云端项目，Value-本地项目。
        /// </summary>
        public Dictionary<MapModel, MapModel> ConflictMaps { get; private set; }

        public FileSyncConflictHandleType ConflictHandleType { get; set; }

        /// <summary>
        /// The property setter never clears this value; only a direct write to this public field
        /// can set it back to false.
        /// </summary>
        public bool _cloudUpdateExist;

        /// <summary>
        /// 是否存在云更新
        /// </summary>
        public bool CloudUpdateExist
        {
            get
            {
                return _cloudUpdateExist;
            }
            // false is ignored, so once set true the value stays true. For example, setting true
            // and then false still reads true.
            set
            {
                if (value)
                {
                    _cloudUpdateExist = value;
                }

            }
        }

        /// <summary>
        /// 添加到本地需要保存的数据。
        /// 重写以识别重复数据，并且转移上传队列相同的Map。
        /// </summary>
        /// <param name="mapModel"></param>
        public void AddNeedSaveMap(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            // 同一个文件可能上传/保存都要做的情况。
            var needUploadMaps = NeedUploadMaps.FindAll(s => s.identifier.Equals(mapModel.identifier));
            // Only other objects with the same identifier are removed. The very same instance
            // stays in the upload list, so one object can sit in both lists. For example, if
            // uploads hold A1 (id x) and A2 (id x) is added here, A1 is dropped and A2 is appended
            // to the save list.
            foreach (var item in needUploadMaps)
            {
                if (item != mapModel)
                {
                    NeedUploadMaps.Remove(item);
                }
            }
            // NeedSaveMaps itself is not checked, so repeated adds create duplicates; Disctinct
            // removes them.
            NeedSaveMaps.Add(mapModel);
        }

        /// <summary>
        /// 批量添加到本地需要保存的数据。
        /// 采用遍历列表+AddNeedSaveMap() sop。
        /// </summary>
        /// <param name="maps"></param>
        public void AddNeedSaveMaps(List<MapModel> maps)
        {
            // A null list is ignored, and null entries are skipped by AddNeedSaveMap.
            if (maps == null)
            {
                return;
            }
            foreach (var map in maps)
            {
                AddNeedSaveMap(map);
            }
        }

        /// <summary>
        /// 添加到上传队列的数据。
        /// 重写以识别重复数据，转移本地保存队列相同的Map。
        /// </summary>
        /// <param name="mapModel"></param>
        public void AddNeedUploadMap(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            // 同一个文件可能上传/保存都要做的情况。
            var needSaveMaps = NeedSaveMaps.FindAll(s => s.identifier.Equals(mapModel.identifier));
            // Mirror of AddNeedSaveMap, so whichever list a map was added to last keeps it.
            foreach (var item in needSaveMaps)
            {
                if (item != mapModel)
                {
                    NeedSaveMaps.Remove(item);
                }
            }
            NeedUploadMaps.Add(mapModel);
        }

        /// <summary>
        /// 批量添加到上传队列的数据。
        /// 采用遍历列表+AddNeedUploadMap() sop。
        /// </summary>
        /// <param name="maps"></param>
        public void AddNeedUploadMaps(List<MapModel> maps)
        {
            // A null list is ignored, and null entries are skipped by AddNeedUploadMap.
            if (maps == null)
            {
                return;
            }
            foreach (var map in maps)
            {
                AddNeedUploadMap(map);
            }
        }

        /// <summary>
        /// 自定义排重方法。
        /// 应为添加的时候做过了排重，如果作为最终文件同步结果，避免资源浪费，可手动进行排重。
        /// </summary>
        public void Disctinct()
        {
            // ToList materializes each result before the Clear below. Distinct is lazy and would
            // otherwise read a list that had already been emptied. Equality is whatever
            // MapComparer defines, and the first occurrence keeps its position. ConflictMaps is
            // left unchanged.
            var needSaveMaps = NeedSaveMaps.Distinct(new MapComparer()).ToList();
            var needUploadMaps = NeedUploadMaps.Distinct(new MapComparer()).ToList();
            var needSaveRecycleMaps = NeedSaveRecycleMaps.Distinct(new MapComparer()).ToList();
            var needDeleteMaps = NeedDeleteMaps.Distinct(new MapComparer()).ToList();
            this.NeedSaveMaps.Clear();
            this.NeedSaveMaps.AddRange(needSaveMaps);
            this.NeedUploadMaps.Clear();
            this.NeedUploadMaps.AddRange(needUploadMaps);
            this.NeedSaveRecycleMaps.Clear();
            this.NeedSaveRecycleMaps.AddRange(needSaveRecycleMaps);
            this.NeedDeleteMaps.Clear();
            this.NeedDeleteMaps.AddRange(needDeleteMaps);
        }
    }
}
