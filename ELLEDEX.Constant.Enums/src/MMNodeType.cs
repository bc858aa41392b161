namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Kind of a map node, stored as its number (NodeTable.nodeType: 1 main node, 2 secondary).
    /// Order matters: pasting retypes kinds below Callout to one level under the target (capped
    /// at Common), and kinds below ShapesNodce carry text.
    /// </summary>
    public enum MMNodeType {
        Root = 0,
        RootNode = Root,
        Center = Root,
        CENTRAL_TOPIC = Root,
        MINDMASTER_ROOT_NODE_TYPE = Root,
        Normal = Root, // IsRootNode asks the root for Normal
        NORMAL = Root,
        MMNodeTypeNormal = Root,
        Main = 1,
        MainNode = Main,
        PrimaryNode = Main,
        MINDMASTER_FIRST_LEVEL_NODE_TYPE = Main,
        MainTheme = Main,
        Branch = Main,
        NormalTopic = Main,
        Sub = 2,
        SubNode = Sub,
        SecondaryNode = Sub,
        Common = Sub,
        TopicNode = Sub,
        TextNode = Sub,
        FreeNode = 3,
        Title = 4,
        MultiLine = 5,
        Callout = Label,
        Annotation = Callout,
        MMNodeTypeTag = Callout,
        RemarkNode = Callout,
        NOTE = Callout,
        NODE_SYMBOLS = Callout,
        MMDetailNode = Callout,
        Label = 7,
        LABEL = Label,
        LabelNode = Label,
        LabelTopic = Label,
        ASLabel = Label,
        TitleNode = Label, // dragged like a label: keeps LabelNodePosition
        Formula = 8,
        Math = Formula,
        NONE = Formula,
        Table = 9, // bracket (summary) node
        ShapesNodce = 10,
        ASShape = ShapesNodce,
        Image = 11,
        IMAGE = Image,
        ImageNode = Image,
        ImgNode = Image,
        MMImageNode = Image,
        MMNodeTypeImage = Image,
        PictureNoteNode = Image,
        TempNode = Image,
        ContentMapNode = 12,
        SubMap = ContentMapNode,
        ContentNode = ContentMapNode
    }
}
