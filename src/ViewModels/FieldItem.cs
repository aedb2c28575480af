/*
 * A selectable named item for binding: setting IsSelected raises a change notice through the base
 * class so bound views refresh.
 */
using PSTCompress.Core;

namespace PSTCompress.ViewModels
{
    public class FieldItem : ViewModelBase
    {
        private bool _isSelected;

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
