/*
 * Options for one sync run: whether the user started it by hand, which conflict handling mode
 * applies, and the conflicting maps. Each constructor sets only the values passed and the rest
 * keep their defaults, so ConflictMaps stays null until it is assigned.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;

namespace RensaTro.Data.Sync
{
    public class FileSyncInfo
    {
        public FileSyncInfo()
        {
            
        }

        public FileSyncInfo(bool isSyncByHand)
        {
            this.IsSyncByHand = isSyncByHand;
        }

        public FileSyncInfo(FileSyncConflictHandleType conflictHandleType)
        {
            this.ConflictHandleType = conflictHandleType;
        }

        public FileSyncInfo(FileSyncConflictHandleType conflictHandleType, bool isSyncByHand)
        {
            this.ConflictHandleType = conflictHandleType;
            this.IsSyncByHand = isSyncByHand;
        }
        public bool IsSyncByHand { get; set; }

        public FileSyncConflictHandleType ConflictHandleType { get; set; }

        public List<MapModel> ConflictMaps { get; set; }
    }
}
