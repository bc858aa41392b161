namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Shape of a bracket (summary), stored with the bracket; Default takes the skin's shape.
    /// 1..4 follow the shape picker of the bracket page.
    /// </summary>
    public enum MMBracketType {
        MultiType = -1, // the selected brackets differ
        Default = 0,
        Def = Default,
        Square = 1,
        Bracket = Square,
        CurlyBrace = 2,
        Brace = CurlyBrace,
        Round = 3,
        Halfbrace = Round,
        SimpleLine = 4,
        Halfbracke = SimpleLine
    }
}
