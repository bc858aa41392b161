namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Group of a node icon; its number orders the icon keys.
    /// </summary>
    public enum IconVisualKindEnum {
        ImportantMark,
        Schedule,
        Label,
        Priority,
        Mood,
        Banner,
        Star,
        Portrait,
        Arrow,
        Academic,
        SocialContact,
        Symbol,
        Month,
        Week,
        Business,
        Educate
    }
}
