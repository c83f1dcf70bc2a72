/*
 * Connects itself to a TreeView's data-binding, selection and expanding events, once, either in
 * Awake or in the first AddTreeViewItem call, and disconnects them in OnDestroy. AddTreeViewItem
 * puts an option under its parent, adding any parent not yet in the tree first. Binding writes the
 * option's name attribute into the item's Text, and expanding hands the tree the option's
 * MenuOption children. Each selection change rebuilds selectedObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Battlehub.UIControls
{
    // The tree of a Menu widget's options in the inspector (prefab TreeViewInspector): one item per MenuOption, nested
    // as the options are; the options picked in it are the ones the Menu widget's inspector fields change.
    public class TreeViewMenu : MonoBehaviour
    {
        public TreeView TreeView;

        /// <summary>
        /// Rebuilt on every selection change from the MenuOption items of the new selection only;
        /// NonSerialized keeps Unity from saving it.
        /// </summary>
        [System.NonSerialized] public List<MenuOption> selectedObjects = new List<MenuOption>();

        /// <summary>
        /// Hook runs from both Awake and every AddTreeViewItem, so this flag stops a second
        /// subscription; OnDestroy also uses it to skip removing handlers that were never added.
        /// </summary>
        private bool hooked = false;

        private void Awake()
        {
            Hook();
        }

        private void OnDestroy()
        {
            if (!TreeView || !hooked)
            {
                return;
            }

            TreeView.ItemDataBinding -= OnItemDataBinding;
            TreeView.SelectionChanged -= OnSelectionChanged;
            TreeView.ItemExpanding -= OnItemExpanding;
        }

        public void AddTreeViewItem(MenuOption _menuOption)
        {
            // Hooking here as well means items added before Awake has run still get their text
            // bound.
            Hook();

            MenuOption parent = _menuOption.parent as MenuOption;
            // Ancestors go in first by recursion: for C under B under A with none shown, A is
            // added, then B under A, then C under B.
            if (parent != null && TreeView.GetTreeViewItem(parent) == null)
            {
                AddTreeViewItem(parent);
            }
            TreeView.AddChild(parent, _menuOption);
        }

        private void Hook()
        {
            if (hooked || !TreeView)
            {
                return;
            }

            TreeView.ItemDataBinding += OnItemDataBinding;
            TreeView.SelectionChanged += OnSelectionChanged;
            TreeView.ItemExpanding += OnItemExpanding;
            hooked = true;
        }

        private void OnItemDataBinding(object sender, TreeViewItemDataBindingArgs e)
        {
            MenuOption option = e.Item as MenuOption;
            if (option == null)
            {
                return;
            }

            foreach (XmlAttrib attrib in option.attributes)
            {
                // Inactive Text components count; if several name attributes exist, the last one's
                // value stays.
                if (attrib.name.key == XmlAttrib.nameKey.key && e.ItemPresenter.GetComponentInChildren<Text>(true))
                {
                    e.ItemPresenter.GetComponentInChildren<Text>(true).text = attrib.value;
                }
            }
            e.HasChildren = option.children.Count > 0;
        }

        private void OnSelectionChanged(object sender, SelectionChangedArgs e)
        {
            selectedObjects.Clear();
            foreach (object item in e.NewItems)
            {
                if (item is MenuOption)
                {
                    selectedObjects.Add((MenuOption)item);
                }
            }
        }

        private void OnItemExpanding(object sender, ItemExpandingArgs e)
        {
            List<MenuOption> children = new List<MenuOption>();
            // Child nodes that are not MenuOption are left out of the expansion.
            foreach (AlrotecXmlNode child in ((MenuOption)e.Item).children)
            {
                if (child is MenuOption)
                {
                    children.Add((MenuOption)child);
                }
            }
            e.Children = children.ToArray();
        }
    }
}
