/*
 * Tab page kinds whose values are distinct powers of two, so bitwise combinations stay
 * distinguishable.
 */
namespace RensaTro.View.RightView
{
    public enum TabPageType
    {
        NodeSetting = 1,
        GlobalSetting = 2,
        LineSetting = 4,
        CellSetting = 8,
        CellNodeSetting = 16,
        BracketSetting = 32,
        FlowChartSetting = 256,
    }
}
