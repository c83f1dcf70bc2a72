// Stand-in for the Battlehub UIControls store asset (Battlehub.UIControls: TreeView), not its code: the tree view,
// its rows and the event args that src/ uses, written from those callers. The tree keeps a row (a TreeViewItem
// container GameObject under the tree) for each visible item, in depth-first order; a collapsed item's children
// have no rows, and expanding an item asks ItemExpanding for them, as in the asset. Selection is kept as data items.
// Dragging is done by Drop(...), which a host or test calls; deleting the selection by RemoveSelectedItems().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Battlehub.UIControls
{
    public enum ItemDropAction { None, SetLastChild, SetPrevSibling, SetNextSibling }

    public class ItemArgs : EventArgs
    {
        public object[] Items { get; }
        public ItemArgs(object[] items) { Items = items; }
    }

    public class ItemDropArgs : EventArgs
    {
        public object[] DragItems { get; }
        public object DropTarget { get; }
        public ItemDropAction Action { get; }
        public ItemDropArgs(object[] dragItems, object dropTarget, ItemDropAction action) { DragItems = dragItems; DropTarget = dropTarget; Action = action; }
    }

    public class ItemDropCancelArgs : ItemDropArgs
    {
        public bool Cancel { get; set; }
        public ItemDropCancelArgs(object[] dragItems, object dropTarget, ItemDropAction action) : base(dragItems, dropTarget, action) { }
    }

    public class ItemExpandingArgs : EventArgs
    {
        public object Item { get; }
        public IEnumerable Children { get; set; }
        public ItemExpandingArgs(object item) { Item = item; }
    }

    // A handler may set entries of Items to null to keep those items.
    public class ItemsCancelArgs : EventArgs
    {
        public List<object> Items { get; }
        public ItemsCancelArgs(List<object> items) { Items = items; }
    }

    public class ItemsRemovedArgs : EventArgs
    {
        public object[] Items { get; }
        public ItemsRemovedArgs(object[] items) { Items = items; }
    }

    public class SelectionChangedArgs : EventArgs
    {
        public object[] OldItems { get; }
        public object[] NewItems { get; }
        public SelectionChangedArgs(object[] oldItems, object[] newItems) { OldItems = oldItems; NewItems = newItems; }
    }

    public class TreeViewItemDataBindingArgs : EventArgs
    {
        public object Item { get; set; }
        public GameObject ItemPresenter { get; set; }
        public bool HasChildren { get; set; }
    }

    // Selection, kept as the selected data items. MultiSelectOverride (a static the project added) makes
    // selecting an item add it to the selection instead of replacing it.
    public class ItemsControl : MonoBehaviour
    {
        public static bool MultiSelectOverride;

        public event EventHandler<SelectionChangedArgs> SelectionChanged;
        readonly List<object> selectedItems = new List<object>();
        bool selectionLocked; // a selection change made while SelectionChanged is being raised is ignored

        public IEnumerable SelectedItems
        {
            get => selectedItems.ToArray();
            set
            {
                object[] old = selectedItems.ToArray();
                object[] now = value == null ? new object[0] : value.Cast<object>().Distinct().ToArray();
                if (selectionLocked || old.SequenceEqual(now)) return;
                selectedItems.Clear();
                selectedItems.AddRange(now);
                selectionLocked = true;
                try { SelectionChanged?.Invoke(this, new SelectionChangedArgs(old, now)); }
                finally { selectionLocked = false; }
            }
        }

        public object SelectedItem
        {
            get => selectedItems.Count > 0 ? selectedItems[0] : null;
            set => SelectedItems = value == null ? null : new[] { value };
        }

        public bool IsItemSelected(object item) => selectedItems.Contains(item);

        internal void SetSelected(object item, bool selected)
        {
            var next = new List<object>(selectedItems);
            if (selected && !MultiSelectOverride) next.Clear();
            if (selected && !next.Contains(item)) next.Add(item);
            if (!selected) next.Remove(item);
            SelectedItems = next;
        }

        protected void Unselect(object item) { selectedItems.Remove(item); }
    }

    public class TreeView : ItemsControl
    {
        // The row prefab (a TreeViewItem is added if it has none); without one a row is a bare GameObject.
        public GameObject ItemContainerPrefab;

        public event EventHandler<TreeViewItemDataBindingArgs> ItemDataBinding;
        public event EventHandler<ItemExpandingArgs> ItemExpanding;
        public event EventHandler<ItemsCancelArgs> ItemsRemoving;
        public event EventHandler<ItemsRemovedArgs> ItemsRemoved;
        public event EventHandler<ItemArgs> ItemBeginDrag, ItemEndDrag;
        public event EventHandler<ItemDropCancelArgs> ItemBeginDrop;
        public event EventHandler<ItemDropArgs> ItemDrop;

        readonly List<TreeViewItem> rows = new List<TreeViewItem>();

        public IEnumerable Items
        {
            get => rows.Where(r => r.Parent == null).Select(r => r.Item).ToArray();
            set
            {
                foreach (TreeViewItem r in rows.ToArray()) DestroyRow(r);
                foreach (object item in value ?? new object[0]) AddChild(null, item);
            }
        }


        public TreeViewItem GetTreeViewItem(object item) => item == null ? null : rows.Find(r => r.Item == item);

        public TreeViewItem GetItemContainer(object item) => GetTreeViewItem(item);

        // Adds item as the last child of parent (null: a root item); it gets a row if parent is expanded.
        public void AddChild(object parent, object item)
        {
            if (GetTreeViewItem(item) != null) return;
            if (parent == null) { InsertRow(rows.Count, null, item, 0); return; }
            TreeViewItem p = GetTreeViewItem(parent);
            if (p == null) return;
            p.CanExpand = true;
            if (p.IsExpanded) InsertRow(EndOf(p), parent, item, p.Indent + 1);
        }

        public void RemoveChild(object parent, object item, bool isLastChild)
        {
            Unselect(item);
            TreeViewItem row = GetTreeViewItem(item);
            if (row != null) RemoveRows(row);
            TreeViewItem p = GetTreeViewItem(parent);
            if (p != null && isLastChild) p.CanExpand = false;
        }

        // Makes item the last child of parent.
        public void ChangeParent(object parent, object item)
        {
            TreeViewItem row = GetTreeViewItem(item);
            if (row == null) return;
            TreeViewItem p = GetTreeViewItem(parent);
            if (parent != null && (p == null || !p.IsExpanded)) { if (p != null) p.CanExpand = true; RemoveRows(row); return; }
            MoveRows(row, parent, parent == null ? rows.Count : EndOf(p));
        }

        // Rebinds an item's row (e.g. after a rename).
        public void DataBindItem(object item)
        {
            TreeViewItem row = GetTreeViewItem(item);
            if (row != null) Bind(row);
        }

        // A drag of dragItems dropped on target: ItemBeginDrag, ItemBeginDrop (a handler may cancel), the rows move,
        // then ItemDrop and ItemEndDrag. Returns false when cancelled.
        public bool Drop(object[] dragItems, object target, ItemDropAction action)
        {
            ItemBeginDrag?.Invoke(this, new ItemArgs(dragItems));
            var begin = new ItemDropCancelArgs(dragItems, target, action);
            ItemBeginDrop?.Invoke(this, begin);
            if (!begin.Cancel)
            {
                TreeViewItem t = GetTreeViewItem(target);
                foreach (object item in action == ItemDropAction.SetNextSibling ? dragItems.Reverse() : dragItems)
                {
                    TreeViewItem row = GetTreeViewItem(item);
                    if (row == null || t == null || row == t) continue;
                    if (action == ItemDropAction.SetLastChild) ChangeParent(target, item);
                    else if (action == ItemDropAction.SetPrevSibling) MoveRows(row, t.Parent, rows.IndexOf(t));
                    else if (action == ItemDropAction.SetNextSibling) MoveRows(row, t.Parent, EndOf(t));
                }
                ItemDrop?.Invoke(this, new ItemDropArgs(dragItems, target, action));
            }
            ItemEndDrag?.Invoke(this, new ItemArgs(dragItems));
            return !begin.Cancel;
        }

        // What the Delete key does in the asset: ItemsRemoving (a handler may null out entries to keep them),
        // the selection drops them, their rows go, then ItemsRemoved.
        public void RemoveSelectedItems()
        {
            var args = new ItemsCancelArgs(SelectedItems.Cast<object>().ToList());
            ItemsRemoving?.Invoke(this, args);
            object[] removed = args.Items.Where(i => i != null).ToArray();
            if (removed.Length == 0) return;
            SelectedItems = SelectedItems.Cast<object>().Except(removed).ToArray();
            foreach (object item in removed)
            {
                TreeViewItem row = GetTreeViewItem(item);
                if (row != null) RemoveRows(row);
            }
            ItemsRemoved?.Invoke(this, new ItemsRemovedArgs(removed));
        }

        internal void Expand(TreeViewItem row)
        {
            var args = new ItemExpandingArgs(row.Item);
            ItemExpanding?.Invoke(this, args);
            int at = rows.IndexOf(row) + 1;
            foreach (object child in args.Children ?? new object[0])
                if (GetTreeViewItem(child) == null) { InsertRow(at, row.Item, child, row.Indent + 1); at = EndOf(rows[at]); }
        }

        internal void Collapse(TreeViewItem row)
        {
            foreach (TreeViewItem d in rows.Skip(rows.IndexOf(row) + 1).Take(EndOf(row) - rows.IndexOf(row) - 1).ToArray()) DestroyRow(d);
        }

        // Index just past the row and its descendants.
        int EndOf(TreeViewItem row)
        {
            int i = rows.IndexOf(row) + 1;
            while (i < rows.Count && rows[i].Indent > row.Indent) i++;
            return i;
        }

        void InsertRow(int index, object parent, object item, int indent)
        {
            GameObject go = ItemContainerPrefab ? Instantiate(ItemContainerPrefab) : new GameObject("TreeViewItem");
            go.transform.SetParent(transform, false);
            TreeViewItem row = go.GetComponent<TreeViewItem>();
            if (!row) row = go.AddComponent<TreeViewItem>();
            row.TreeView = this; row.Item = item; row.Parent = parent; row.Indent = indent;
            rows.Insert(index, row);
            Reorder();
            Bind(row);
        }

        void Bind(TreeViewItem row)
        {
            var args = new TreeViewItemDataBindingArgs { Item = row.Item, ItemPresenter = row.ItemPresenter };
            ItemDataBinding?.Invoke(this, args);
            row.CanExpand = args.HasChildren;
        }

        // Moves a row with its descendants to index, under newParent.
        void MoveRows(TreeViewItem row, object newParent, int index)
        {
            int from = rows.IndexOf(row), end = EndOf(row);
            if (index > from && index < end) return;
            List<TreeViewItem> block = rows.GetRange(from, end - from);
            object oldParent = row.Parent;
            rows.RemoveRange(from, end - from);
            if (index > from) index -= block.Count;
            int shift = (newParent == null ? 0 : GetTreeViewItem(newParent).Indent + 1) - row.Indent;
            foreach (TreeViewItem r in block) r.Indent += shift;
            row.Parent = newParent;
            rows.InsertRange(index, block);
            if (newParent != null) GetTreeViewItem(newParent).CanExpand = true;
            UpdateCanExpand(oldParent);
            Reorder();
        }

        void RemoveRows(TreeViewItem row)
        {
            object parent = row.Parent;
            Collapse(row);
            DestroyRow(row);
            UpdateCanExpand(parent);
        }

        void UpdateCanExpand(object parent)
        {
            TreeViewItem p = GetTreeViewItem(parent);
            if (p != null && p.IsExpanded) p.CanExpand = rows.Exists(r => r.Parent == parent);
        }

        void DestroyRow(TreeViewItem row)
        {
            rows.Remove(row);
            row.transform.SetParent(null);
            Destroy(row.gameObject);
        }

        void Reorder()
        {
            for (int i = 0; i < rows.Count; i++) rows[i].transform.SetSiblingIndex(i);
        }
    }

    // A row of the tree. ItemPresenter is its child "ItemPresenter" if it has one, else the row itself.
    public class TreeViewItem : MonoBehaviour
    {
        public TreeView TreeView { get; internal set; }
        public object Item { get; internal set; }
        public object Parent { get; internal set; }
        public int Indent { get; internal set; }
        public bool CanExpand { get; set; }
        bool expanded;

        public GameObject ItemPresenter => transform.Find("ItemPresenter") ? transform.Find("ItemPresenter").gameObject : gameObject;

        public bool IsExpanded
        {
            get => expanded;
            set
            {
                if (expanded == value) return;
                expanded = value;
                if (value) TreeView.Expand(this); else TreeView.Collapse(this);
            }
        }

        public bool IsSelected
        {
            get => TreeView.IsItemSelected(Item);
            set => TreeView.SetSelected(Item, value);
        }
    }
}
