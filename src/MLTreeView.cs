/*
 * Wraps a WPF TreeView so callers can work with TreeViewItem nodes whose Tag holds a Tag value.
 * Nodes are added at top level or under a parent, found by a depth-first search from the first
 * top-level item, and then selected, expanded or removed. The constructor hooks the control's
 * SelectedItemChanged. That handler first raises SelectedItemChanging, and if a listener sets
 * Cancel it stores the old and new items and restores the selection on the next LayoutUpdated.
 * Only when nobody cancels is SelectedItemChanged passed on to listeners. Callers can suppress
 * selection events by detaching and reattaching that handler.
 */
namespace Nortetro.FinanceExplorer
{
    using System;
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.ComponentModel;

    /// <summary>
    /// Provides an interface to a WPF TreeView with the ability to interogate
    /// adjacent nodes, etc.
    /// </summary>
    class MLTreeView
    {

        private TreeView control;
        /// <summary>
        /// Set only while Control_LayoutUpdated restores a vetoed selection, so the change the
        /// restore itself raises is dropped instead of going to listeners again.
        /// </summary>
        bool ignoreNextSelectedItemChanged;

        public MLTreeView(TreeView control)
        {
            this.control = control;

            this.control.SelectedItemChanged += Control_SelectedItemChanged;

        }

        /// <summary>
        /// Setting true detaches the selection handler and false attaches it, so selection changes
        /// made in between reach no listener.
        /// </summary>
        bool InhibitTreeNodeSelect
        {
            set
            {
                if (value)
                    control.SelectedItemChanged -= Control_SelectedItemChanged;
                else
                    control.SelectedItemChanged += Control_SelectedItemChanged;
            }
        }

        public TreeViewItem GetNode(Tag tag)
        {
            return findNode(tag, GetRootItem());
        }

        /// <summary>
        /// Pre-order depth-first search: tests start, then recurses into each child in order and
        /// returns the first match, or null if nothing in the subtree matches. Tag's == operator is
        /// used, so a freshly built Tag with the same view kind and key finds the node.
        /// </summary>
        private TreeViewItem findNode(Tag tag, TreeViewItem start)
        {
            if (GetNodeTag(start) == tag)
                return start;

            foreach (TreeViewItem ti in start.Items)
            {
                TreeViewItem node = findNode(tag, ti);
                if (node != null)
                    return node;
            }
            return null;
        }

        public Tag GetNodeTag()
        {
            TreeViewItem item = GetSelectedItem();
            return GetNodeTag(item);
        }

        public Tag GetNodeTag(TreeViewItem node)
        {
            // A Tag value of any other type throws InvalidCastException here.
            return (Tag)node.Tag;
        }

        public TreeViewItem AddNode(string text, Tag tag, TreeViewItem parent)
        {
            return InternalAddNode(text, tag, parent);
        }

        public TreeViewItem AddNode(string text, Tag tag)
        {
            // Passing the TreeView itself adds the item at top level, and GetRootItem treats the
            // first such item as the root.
            return InternalAddNode(text, tag, control);
        }

        private TreeViewItem InternalAddNode(string text, Tag tag, ItemsControl parent)
        {
            TreeViewItem newItem = new TreeViewItem();
            newItem.Header = text;
            newItem.Tag = tag;

            parent.Items.Add(newItem);
            return newItem;
        }

        public void ExpandNode(TreeViewItem item)
        {
            item.ExpandSubtree();
        }

        public int GetChildrenCount(TreeViewItem item)
        {
            return item.Items.Count;
        }

        #region SelectedItemChanging

        TreeViewItem oldValue;
        TreeViewItem newValue;
        bool calledFromSelectedItemChanged;

        /// <summary>
        /// WPF has already changed the selection when this runs, so a veto cannot block the change
        /// and can only undo it afterwards.
        /// </summary>
        void Control_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ignoreNextSelectedItemChanged)
                return;

            CancelEventArgs cea = new CancelEventArgs();

            if (SelectedItemChanging != null)
            {
                // Listeners get a CancelEventArgs without the old or new item, and any one of them
                // setting Cancel vetoes the change.
                SelectedItemChanging(this, cea);
                if (cea.Cancel)
                {
                    // The items are kept and the restore waits for the next layout pass;
                    // SelectedItemChanged is never forwarded for a vetoed change.
                    oldValue = (TreeViewItem)e.OldValue;
                    newValue = (TreeViewItem)e.NewValue;
                    calledFromSelectedItemChanged = true;
                    control.LayoutUpdated += Control_LayoutUpdated;
                    return;
                }
            }

            if (SelectedItemChanged != null)
                SelectedItemChanged(this, e);
        }

        /// <summary>
        /// LayoutUpdated fires on many layout passes, so the flag limits this method to one run per
        /// veto, and it unsubscribes itself.
        /// </summary>
        void Control_LayoutUpdated(object sender, EventArgs e)
        {
            if (!calledFromSelectedItemChanged)
                return;

            try
            {
                ignoreNextSelectedItemChanged = true;

                control.LayoutUpdated -= Control_LayoutUpdated;
                // If the vetoed change was the first selection, there is no old item, so the new
                // one is deselected instead.
                if (oldValue == null)
                    newValue.IsSelected = false;
                else
                    oldValue.IsSelected = true;

            }
            finally
            {
                // The finally block clears the state even if setting IsSelected throws, so the
                // next veto starts from scratch.
                oldValue = null;
                newValue = null;
                calledFromSelectedItemChanged = false;
                ignoreNextSelectedItemChanged = false;
            }
        }

        public event CancelEventHandler SelectedItemChanging;
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        #endregion

        #region TreeNode - TreeViewItem

        public string GetItemText(TreeViewItem currentNode)
        {
            return (string)currentNode.Header;
        }

        /// <summary>
        /// Get the parent TreeViewItem given the child.
        /// </summary>
        /// <param name="currentNode"></param>
        /// <returns></returns>
        public TreeViewItem GetParentItem(TreeViewItem currentNode)
        {
            // Walks up the visual tree past intermediate elements until a TreeViewItem is reached,
            // so the node must already be generated in the visual tree.
            var parent = VisualTreeHelper.GetParent(currentNode);
            while (!(parent is TreeViewItem))
                parent = VisualTreeHelper.GetParent(parent);
            return (TreeViewItem)parent;
        }

        /// <summary>
        /// First item in tree is the root for Finance TreeView
        /// </summary>
        /// <returns></returns>
        public TreeViewItem GetRootItem()
        {
            // Expects at least one top-level item, because indexing an empty Items collection
            // throws.
            return (TreeViewItem)control.Items[0];
        }

        public void SelectItem(TreeViewItem tn, bool fireEvent)
        {
            // With fireEvent false, the handler is detached while the selection is made, so no
            // veto or change event reaches listeners; with true it stays attached once.
            if (!fireEvent)
                InhibitTreeNodeSelect = true;

            SelectItem(tn);

            if (!fireEvent)
                InhibitTreeNodeSelect = false;
        }

        public void SelectItem(TreeViewItem tn)
        {
            // Setting IsSelected raises the control's SelectedItemChanged, and BringIntoView
            // scrolls the node into sight.
            tn.IsSelected = true;
            tn.BringIntoView();
        }

        public TreeViewItem GetSelectedItem()
        {
            // With no SelectedValuePath set, SelectedValue is the selected item itself, or null
            // when nothing is selected.
            return (TreeViewItem)control.SelectedValue;
        }

        public void DeleteItem(TreeViewItem deleteNode)
        {
            ((TreeViewItem)deleteNode.Parent).Items.Remove(deleteNode);
        }

        public void SetRedraw(bool redraw)
        {
        }

        public void DeleteAllItems()
        {

            // Clearing drops the selected item, which raises a selection change, so the handler is
            // detached and listeners can neither see nor veto it.
            InhibitTreeNodeSelect = true;

            control.Items.Clear();

            InhibitTreeNodeSelect = false;
        }

        public void Focus()
        {
            control.Focus();
        }

        #endregion
    }
}
