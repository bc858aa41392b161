/*
 * Allows editing only on a local database, and deletes the selected relationship lines inside one
 * undo transaction.
 */
using ELLEDEX.Business.Undo;
using ELLEDEX.MapLibrary.Line;
using System.Collections.Generic;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// Only DatabaseType.Local allows editing; every other type returns false.
        /// </summary>
        private bool IsEditEnable()
        {
            if (DatabaseType != Constant.Enums.DatabaseType.Local)
            {
                return false;
            }
            return true;
        }

        //删除相对线条
        private void DeleteSelectedLines()
        {
            if (CurrentSelectedLines == null)
            {
                return;
            }
            if (CurrentSelectedLines.Count == 0)
            {
                return;
            }

            RunUndoTransection(() => { deleteLine(CurrentSelectedLines); });
        }

        private void deleteLine(List<MindLine> lines)
        {
            if (lines == null)
            {
                return;
            }
            // Walks from the end so the indices stay valid if Delete removes the line from this
            // same list. Lines that fail canDelete stay in place.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                if (lines[i].canDelete())
                {
                    lines[i].Delete(true);
                }
            }
        }
    }
}
