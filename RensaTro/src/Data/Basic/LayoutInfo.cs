/*
 * Keeps one shared layout-information manager object, and defines a plain record pairing a line
 * type with a layout type.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;

namespace RensaTro.Data.Basic
{
    /// <summary>
    /// 布局信息管理类
    /// </summary>
    public class LayoutInfoManager
    {
        private static LayoutInfoManager Instance;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static LayoutInfoManager GetInstance()
        {
            if (Instance == null)
            {
                Instance = new LayoutInfoManager();
            }
            return Instance;
        }

        private void InitData()
        {
        }

        public LayoutInfoManager()
        {
        }
    }

    /// <summary>
    /// 布局信息类
    /// </summary>
    public class LayoutInfo
    {
        /// <summary>
        /// 线的类型
        /// </summary>
        public MMLineType LineType;

        public LayoutType LayoutType;
    }
}
