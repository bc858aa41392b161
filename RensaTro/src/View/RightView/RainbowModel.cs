/*
 * Holds a list of brushes and a default flag; both are set once in the constructor and can't be
 * replaced.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// 彩虹分支配色：一组依次用于各分支的颜色
    /// </summary>
    public class RainbowModel
    {
        public RainbowModel(List<Brush> brushes, bool isDefault)
        {
            Brushes = brushes;
            IsDefault = isDefault;
        }

        public List<Brush> Brushes { get; }

        public bool IsDefault { get; }
    }
}
