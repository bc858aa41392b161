/*
 * Every tab page value is a distinct power of two, so the values can combine as bit flags.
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
        FlowChartSetting = 256,
    };
}
