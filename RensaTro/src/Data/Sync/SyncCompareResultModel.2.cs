/*
 * Collects the maps a sync comparison assigned to local save, upload, recycle-bin save or
 * deletion, plus conflicting pairs. AddNeedSaveMap and AddNeedUploadMap keep the save and upload
 * lists from holding different objects with the same identifier, and Disctinct later removes
 * duplicates within each list.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;

namespace RensaTro.Data.Sync
{
    public class SyncCompareResultModel
    {
        public List<MapModel> NeedSaveMaps { get; private set; }
        /// <summary>
        /// Built anew on every read by filtering NeedSaveMaps on IsCloudFile, so it is a snapshot
        /// that later additions do not change.
        /// </summary>
        public ReadOnlyCollection<MapModel> NeedSaveCloudMaps => NeedSaveMaps.FindAll(p => p.IsCloudFile).AsReadOnly();
        public List<MapModel> NeedUploadMaps { get; private set; }
        public List<MapModel> NeedSaveRecycleMaps { get; private set; }
        public List<MapModel> NeedDeleteMaps { get; private set; }
        /// <summary>
        /// Same snapshot behaviour as NeedSaveCloudMaps, taken over NeedSaveRecycleMaps.
        /// </summary>
        public ReadOnlyCollection<MapModel> NeedSaveCloudRecycleMaps => NeedSaveRecycleMaps.FindAll(p => p.IsCloudFile).AsReadOnly();
        public Dictionary<MapModel, MapModel> ConflictMaps { get; private set; }

        public FileSyncConflictHandleType ConflictHandleType { get; set; }


        public bool _cloudUpdateExist;
        public bool CloudUpdateExist
        {
            get
            {
                return _cloudUpdateExist;
            }
            // False is ignored, so through this property the flag only goes from false to true,
            // and a later step setting false does not undo an earlier true.
            set
            {
                if (value)
                {
                    _cloudUpdateExist = value;
                }
            }
        }

        public SyncCompareResultModel()
        {
            this.NeedSaveMaps = new List<MapModel>();
            // Typed as List but holding an ObservableList instance.
            this.NeedUploadMaps = new ObservableList<MapModel>();
            this.NeedSaveRecycleMaps = new List<MapModel>();
            this.ConflictMaps = new Dictionary<MapModel, MapModel>();
            this.NeedDeleteMaps = new List<MapModel>();
        }

        public void AddNeedSaveMap(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            // Different objects with the same identifier are dropped from the upload list, so the
            // latest call decides the action: a queued upload with id "a" leaves that list when
            // another "a" object is saved here. The very same object may still sit in both lists.
            var existMaps = NeedUploadMaps.FindAll(s => s.identifier.Equals(mapModel.identifier));
            foreach (var existMap in existMaps)
            {
                if (existMap != mapModel)
                {
                    NeedUploadMaps.Remove(existMap);
                }
            }
            NeedSaveMaps.Add(mapModel);
        }
        public void AddNeedSaveMaps(List<MapModel> maps)
        {
            if (maps == null)
            {
                return;
            }
            foreach (var mapModel in maps)
            {
                AddNeedSaveMap(mapModel);
            }
        }

        public void AddNeedUploadMap(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return;
            }
            // Mirror of AddNeedSaveMap: objects with the same identifier are removed from
            // NeedSaveMaps.
            var existMaps = NeedSaveMaps.FindAll(s => s.identifier.Equals(mapModel.identifier));
            foreach (var existMap in existMaps)
            {
                if (existMap != mapModel)
                {
                    NeedSaveMaps.Remove(existMap);
                }
            }
            NeedUploadMaps.Add(mapModel);
        }
        public void AddNeedUploadMaps(List<MapModel> maps)
        {
            if (maps == null)
            {
                return;
            }
            foreach (var mapModel in maps)
            {
                AddNeedUploadMap(mapModel);
            }
        }

        /// <summary>
        /// 去重
        /// </summary>
        public void Disctinct()
        {
            // MapComparer decides what counts as a duplicate; ConflictMaps is left unchanged.
            var disctNeedSaveMaps = NeedSaveMaps.Distinct(new MapComparer()).ToList();
            var disctNeedUploadMaps = NeedUploadMaps.Distinct(new MapComparer()).ToList();
            var disctNeedSaveRecycleMaps = NeedSaveRecycleMaps.Distinct(new MapComparer()).ToList();
            var disctNeedDeleteMaps = NeedDeleteMaps.Distinct(new MapComparer()).ToList();

            // Clear and AddRange refill the existing lists instead of replacing them, so
            // references held elsewhere stay valid and NeedUploadMaps keeps its ObservableList
            // instance.
            NeedSaveMaps.Clear();
            NeedSaveMaps.AddRange(disctNeedSaveMaps);

            NeedUploadMaps.Clear();
            NeedUploadMaps.AddRange(disctNeedUploadMaps);

            NeedSaveRecycleMaps.Clear();
            NeedSaveRecycleMaps.AddRange(disctNeedSaveRecycleMaps);

            NeedDeleteMaps.Clear();
            NeedDeleteMaps.AddRange(disctNeedDeleteMaps);
        }
    }
}
