namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Kind of map content: a mind map, a flowchart, or one of the special map kinds.
    /// </summary>
    public enum MMItemType {
        Map = 0,
        MindMap = Map,
        File = Map,
        FlowChart = 1,
        ChartFlow = FlowChart,
        Flowchart = FlowChart,
        FLOWCHART = FlowChart,
        MMItemTypeFlow = FlowChart,
        Topic = 2,
        Tag = Topic,
        TOPIC = Topic,
        RootTopic = 3,
        RootNode = RootTopic,
        Frame = RootTopic,
        Note = 4
    }
}
