/*
 * A node of the folder tree: a PST file at the top (no FolderPath), its folders below with
 * FolderPath "<pst path>\Folder\Sub". Ticking or unticking a node does the same to its children.
 */
using PSTCompress.Core;
using System.Collections.ObjectModel;

namespace PSTCompress.Models
{
    public class SourceNode : ViewModelBase
    {
        public string Name { get; set; }
        public string FolderPath { get; set; }
        public int ItemCount { get; set; }
        public ObservableCollection<SourceNode> Children { get; } = new ObservableCollection<SourceNode>();

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (!SetProperty(ref _isSelected, value))
                    return;

                foreach (var child in Children)
                    child.IsSelected = value;
            }
        }
    }
}
