using System.Windows.Media;

namespace RensaTro.Behavior
{
    /// <summary>
    /// The found part of a name in the file tree search, highlighted in the built-in colours.
    /// </summary>
    public class SelectionRange : ISelectionRange
    {
        public SelectionRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }

        public bool DarkSkin { get; }

        public Color SelectionBackground { get; }

        public Color NormalBackground { get; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
