namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Outline shape of a node, stored as its number (NodeTable.borderType); 0..5 follow the
    /// shape buttons of the node settings page. None draws the default rounded rectangle.
    /// </summary>
    public enum MMBorderType {
        None = 0,
        RoundRect = None,
        MMBorderDefault = None,
        RoundedRectangle = None,
        Rectangle = None,
        BORDER_ROUNDRECTANGLE = None,
        Ellipse = 1,
        MMBorderEllipse = Ellipse,
        Border_OVALNODE = Ellipse,
        Circle = 2,
        MMBorderCircle = Circle,
        CircleRect = 3,
        CircleRectangle = CircleRect,
        MMBorderCircleRect = CircleRect,
        SDtreo = CircleRect,
        RoundedRectangleExtended = CircleRect,
        Capsule = CircleRect,
        Doc = 4,
        MMBorderDoc = Doc,
        Document = Doc,
        BORDER_DOCUMENT = Doc,
        Paper = Doc,
        Diamond = 5,
        MMBorderDiamond = Diamond,
        BORDER_DIAMOND = Diamond,
        Rhombus = Diamond,
        Bone = 6, // fishbone head
        FishBone = Bone,
        Fold = 7,
        Dashed = 8,
        Octagon = 9,
        Parallelogram = 10
    }
}
