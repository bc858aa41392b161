using System.Windows;
using ELLEDEX.Business.Model.Map;

namespace RensaTro.Data
{
    /// <summary>
    /// A file in the local recycle bin tree; a top-level one shows its restore button while hovered.
    /// </summary>
    public class RecycleTreeNode : FileTreeNode
    {
        private Visibility showRestoreFile = Visibility.Collapsed;

        public RecycleTreeNode(MapModel mapModel, RecycleTreeNode parentNode = null)
            : base(mapModel, parentNode)
        {
        }

        public Visibility ShowRestoreFile
        {
            get => showRestoreFile;
            set
            {
                if (showRestoreFile != value)
                {
                    showRestoreFile = value;
                    OnPropertyChanged(nameof(ShowRestoreFile));
                }
            }
        }
    }
}
