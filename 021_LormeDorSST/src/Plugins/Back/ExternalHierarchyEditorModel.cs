/*
 * Holds the editable tree rows, the last saved revision time and an unsaved-changes flag for the
 * SST menu editor. Change notification is raised only for `IsChanged`; the tree list notifies
 * through its own `BindingList` events.
 */
using System;
using System.ComponentModel;

namespace LormeDor.SST.Plugins.Back
{
    internal class ExternalHierarchyEditorModel : INotifyPropertyChanged
    {
        private bool isChanged;

        public ExternalHierarchyEditorModel()
        {
            TreeItems = new BindingList<ExternalHierarchyTreeItem>();
        }

        public BindingList<ExternalHierarchyTreeItem> TreeItems { get; set; }
        public DateTime? LastRevision { get; set; }

        public bool IsChanged
        {
            get => isChanged;
            // Raises `PropertyChanged` on every assignment, even when the value is the same as
            // before.
            set
            {
                isChanged = value;
                FirePropertyChanged("IsChanged");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
