/*
 * Declares what an external hierarchy editor's controller offers its view: loading and saving
 * data, adding or deleting tree items, editing a node, and closing with or without saving.
 */
using System.Collections.Generic;
using Resto.Data;

namespace LormeDor.SST.Plugins.Back
{
    interface IExternalHierarchyEditorController
    {
        ExternalHierarchyEditorModel Model { get; }
        bool AddSelectedProductsAndGroups(List<ProductTreeEntity> selectedItems);
        void SaveData(bool close);
        void LoadData();
        void DeleteSelectedItems(IList<ExternalHierarchyTreeItem> selectedNodes);
        void Close();
        bool CanClose();
        void CloseWithoutSave();
        void EditNode(ExternalHierarchyTreeItem item);
    }
}
