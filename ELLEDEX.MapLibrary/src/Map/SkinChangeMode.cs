using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.MapLibrary.Map
{
    /// <summary>
    /// How a skin change treats existing styles: load, apply the skin, or keep custom settings.
    /// </summary>
    public enum SkinChangeMode
    {
        Load = 0,
        UseSkin = 1,
        KeepCus = 2,
        // the settings pages' names: a skin shown without restyling, the skin over every style,
        // the skin keeping the nodes' own styles
        Preview = Load,
        ChangeImmediately = Load,
        Force = UseSkin,
        Global = UseSkin,
        SkinConfigLayout = KeepCus,
        Child = KeepCus,
    }

    
}
