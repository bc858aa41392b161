/*
 * Compares maps by identifier alone: two nulls, or two maps with null identifiers, are equal, and
 * null consistently hashes to 0.
 */
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 按 identifier 比较导图
    /// </summary>
    public class MapComparer : IEqualityComparer<MapModel>
    {
        public bool Equals(MapModel x, MapModel y)
        {
            return x?.identifier == y?.identifier;
        }

        public int GetHashCode(MapModel obj)
        {
            return obj?.identifier?.GetHashCode() ?? 0;
        }
    }
}
