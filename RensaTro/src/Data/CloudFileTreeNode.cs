/*
 * Tree item for one cloud map that links to its parent and children and raises PropertyChanged so
 * a bound view redraws when its font color changes.
 */
using ELLEDEX.Business.Model.Map;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls.DragNDrop;

namespace RensaTro.Data
{
    public class CloudFileTreeNode : TreeNodeBase, INotifyPropertyChanged
    {
        /// <summary>
        /// 绑定文件属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty property name tells WPF bindings that all properties changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts collapsed with drag, insert and drop all turned off. Name is copied from the map
        /// once, here.
        /// </summary>
        public CloudFileTreeNode(MapModel mapModel, CloudFileTreeNode parentNode)
        {
            Children = new ObservableCollection<CloudFileTreeNode>();
            Parent = parentNode;
            MapModel = mapModel;
            IsExpanded = false;
            AllowDrag = false;
            AllowInsert = false;
            AllowDrop = false;
            Name = mapModel.Name;
        }

        private string fontColor = "Black";
        public string FontColor
        {
            get { return fontColor; }
            set
            {
                fontColor = value;
                OnPropertyChanged("FontColor");
            }
        }

        public ObservableCollection<CloudFileTreeNode> Children { get; set; }

        public CloudFileTreeNode Parent { get; set; }

        public MapModel MapModel { get; set; }
    }
}
