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
    }

    
}
