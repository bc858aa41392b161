/*
 * Pairs the element a guide step points at with the side its hint appears on.
 */
using System.Windows;

namespace RensaTro.Model
{
    /// <summary>
    /// 新手引导的一步: 要指向的控件与提示框的位置
    /// </summary>
    public class GuidVo
    {
        public enum Placement
        {
            Bottom,
            Right
        }

        public FrameworkElement Uc { get; set; }

        public Placement ViewPlacement { get; set; }
    }
}
