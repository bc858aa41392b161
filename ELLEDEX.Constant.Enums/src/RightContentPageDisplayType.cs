namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Page shown in the right panel, or the panel folded away.
    /// </summary>
    public enum RightContentPageDisplayType {
        None,
        Font,
        Theme,
        Search,
        Cloud,
        Icon,
        Clip,
        Folded,
        HideAll = None,
        SettingFormulaAssociate = Font, // page shown when the panel unfolds
        Skin = Theme,
        RightViewFolded = Folded
    }
}
