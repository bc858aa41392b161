namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Rules over icon kinds: the resource key of an icon, and which kinds are clip art
    /// (drawn larger, several to a node) rather than plain icons.
    /// </summary>
    public static class VisualRankKindHelper {
        public static string ToDictionaryKey(IconVisualKindEnum kind, string name) {
            return string.Format("Icon_{0}_{1}", kind, name);
        }

        public static bool IsSpecialVisualRankKind(IconVisualKindEnum kind) {
            return kind >= IconVisualKindEnum.Academic;
        }
    }
}
