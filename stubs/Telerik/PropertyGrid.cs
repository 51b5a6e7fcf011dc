// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI.RadPropertyGrid): a toolbar of
// CommandBar items above a WinForms PropertyGrid that shows the PropertyGridItems of the selected
// RadPropertyStore (or object). Mono's grid view is reached by reflection for the row under a
// point, the commit of the in-place text box, the repaint of a value changed from code and an
// empty selection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class RadPropertyGrid : RadControl
    {
        private const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly InnerGrid _grid = new InnerGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        private readonly ToolStrip _toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Visible = false };
        /// <summary>The rows of the inner grid (Mono's PropertyGridView) with the in-place editor as its first child.</summary>
        private readonly Control _view;
        private readonly Dictionary<string, PropertyGridGroupItem> _groups = new Dictionary<string, PropertyGridGroupItem>();
        private object _selectedObject;
        private PropertyGridItemBase _selected;
        private bool _toolbarVisible;
        private int _quiet;

        public RadPropertyGrid()
        {
            _grid.Rebuilding = Rebuild;
            Controls.Add(_grid);
            Controls.Add(_toolStrip);
            _grid.SelectedGridItemChanged += OnInnerSelectionChanged;
            _view = FindView(_grid);
            if (_view != null)
                _view.MouseDown += OnViewMouseDown;

            var toolbar = PropertyGridElement.ToolbarElement.Children;
            toolbar.CollectionChanged += (s, e) => BuildToolbar();
            toolbar.Add(SortButton("Categorized", PropertySort.Categorized));
            toolbar.Add(SortButton("Alphabetical", PropertySort.Alphabetical));
        }

        public event PropertyValidatingEventHandler PropertyValidating;
        public event PropertyGridItemValueChangedEventHandler PropertyValueChanged;
        public event EventHandler<RadPropertyGridEventArgs> Edited;
        public event EventHandler ValueChanged;
        public event EventHandler<RadPropertyGridEventArgs> SelectedGridItemChanged;
        public event EventHandler<PropertyGridEditorRequiredEventArgs> EditorRequired;
        public event EventHandler<PropertyGridContextMenuOpeningEventArgs> ContextMenuOpening;

        [Browsable(false)]
        public PropertyGridElement PropertyGridElement { get; } = new PropertyGridElement();

        /// <summary>The top-level items, in the order of the store.</summary>
        [Browsable(false)]
        public PropertyGridItemCollection Items { get; } = new PropertyGridItemCollection();

        public int ItemIndent { get; set; } = 20;

        public bool HelpVisible
        {
            get => _grid.HelpVisible;
            set => _grid.HelpVisible = value;
        }

        public bool ToolbarVisible
        {
            get => _toolbarVisible;
            set { _toolbarVisible = value; _toolStrip.Visible = value; }
        }

        public PropertySort PropertySort
        {
            get => _grid.PropertySort;
            set => Rebuild(() => _grid.PropertySort = value);
        }

        /// <summary>Takes a RadPropertyStore (one item per store item, following it) or any object.</summary>
        [Browsable(false)]
        public object SelectedObject
        {
            get => _selectedObject;
            set
            {
                if (_selectedObject is RadPropertyStore old)
                {
                    old.ItemAdded -= OnStoreItemAdded;
                    old.ValueChanged -= OnStoreValueChanged;
                }
                _selectedObject = value;
                _selected = null;
                Items.Clear();
                _groups.Clear();
                if (value is RadPropertyStore store)
                {
                    foreach (var storeItem in store)
                        AddItem(new PropertyGridItem(this, null, storeItem, null));
                    store.ItemAdded += OnStoreItemAdded;
                    store.ValueChanged += OnStoreValueChanged;
                }
                else if (value != null)
                {
                    foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(value))
                        AddItem(new PropertyGridItem(this, null, null, pd));
                }
                // The inner grid selects its first row; a new object starts with none, quietly.
                _quiet++;
                try
                {
                    _grid.SelectedObject = value == null ? null : new ItemsView(this);
                    SelectedGridItem = null;
                }
                finally
                {
                    _quiet--;
                }
            }
        }

        /// <summary>The selected row: a PropertyGridItem, a PropertyGridGroupItem for a category row, or null for none.</summary>
        [Browsable(false)]
        public PropertyGridItemBase SelectedGridItem
        {
            get => _selected;
            set
            {
                var gridItem = Find(value);
                if (gridItem != null)
                    _grid.SelectedGridItem = gridItem;
                else if (value == null && _grid.SelectedGridItem != null)
                    typeof(PropertyGrid).GetMethod("SelectItemCore", Hidden)?.Invoke(_grid, new object[] { _grid.SelectedGridItem, null });
            }
        }

        /// <summary>True while the in-place text editor has the focus.</summary>
        [Browsable(false)]
        public bool IsEditing => Editor != null && Editor.ContainsFocus;

        internal bool HasEditorRequiredHandler => EditorRequired != null;

        private Control Editor => _view != null && _view.Controls.Count > 0 ? _view.Controls[0] : null;

        private GridItem Root => typeof(PropertyGrid).GetProperty("RootGridItem", Hidden)?.GetValue(_grid) as GridItem;

        /// <summary>Commits the text typed in the in-place editor, as leaving it does.</summary>
        public void EndEdit()
        {
            if (IsEditing)
                CommitEditor();
        }

        /// <summary>
        /// Performs a user edit of an item: selects its row, types the text into the in-place editor
        /// and commits it as Enter does, so the inner grid converts the text and the value goes
        /// through PropertyValidating and PropertyValueChanged. Read-only items are left alone.
        /// </summary>
        public void PerformEdit(PropertyGridItem item, string text)
        {
            if (item.ReadOnly)
                return;
            SelectedGridItem = item;
            var box = Editor?.Controls.OfType<TextBox>().FirstOrDefault();
            if (box != null && _selected == item)
            {
                box.Text = text;
                CommitEditor();
            }
            else
            {
                item.Descriptor.SetValue(null, item.Descriptor.Converter.ConvertFromString(text));
            }
        }

        public void ExpandAllGridItems() => _grid.ExpandAllGridItems();

        public void CollapseAllGridItems() => _grid.CollapseAllGridItems();

        /// <summary>Re-reads every item (values, read-only state, new items), keeping expansion and selection.</summary>
        public override void Refresh()
        {
            Rebuild(_grid.Refresh);
            base.Refresh();
        }

        /// <summary>
        /// The path of every edit: PropertyValidating first (Cancel keeps the old value and shows the
        /// item's ErrorMessage), then text the grid could not convert is converted (failing as the grid's
        /// own error), the value is set and PropertyValueChanged, Edited and ValueChanged follow.
        /// </summary>
        internal void EditItem(PropertyGridItem item, object newValue)
        {
            var validating = new PropertyValidatingEventArgs(item, newValue, item.Value);
            PropertyValidating?.Invoke(this, validating);
            if (validating.Cancel)
            {
                if (!string.IsNullOrEmpty(item.ErrorMessage))
                    MessageBox.Show(FindForm(), item.ErrorMessage, item.Label, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (newValue is string text && item.PropertyType != typeof(string))
                newValue = item.Descriptor.BaseConverter.ConvertFromString(text);
            item.Value = newValue;
            PropertyValueChanged?.Invoke(this, new PropertyGridItemValueChangedEventArgs(item));
            Edited?.Invoke(this, new RadPropertyGridEventArgs(item));
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnEditorRequired(PropertyGridEditorRequiredEventArgs e) => EditorRequired?.Invoke(this, e);

        protected override RadElement HitTest(Point point)
        {
            var p = _view == null ? Point.Empty : _view.PointToClient(PointToScreen(point));
            if (_view == null || !_view.ClientRectangle.Contains(p) || Root == null)
                return null;
            int rowHeight = _view.GetType().GetField("row_height", Hidden)?.GetValue(_view) as int? ?? _view.Font.Height + 3;
            var bar = _view.GetType().GetField("vbar", Hidden)?.GetValue(_view) as ScrollBar;
            int row = p.Y / rowHeight + (bar != null && bar.Visible ? bar.Value : 0);
            var hit = RowAt(Root, ref row);
            if (hit == null)
                return null;
            if (hit.GridItemType == GridItemType.Category)
                return new PropertyGridGroupElement { Data = Map(hit) };
            return new PropertyGridItemElement { Data = Map(hit) };
        }

        private static GridItem RowAt(GridItem parent, ref int row)
        {
            foreach (GridItem gridItem in parent.GridItems)
            {
                if (row-- == 0)
                    return gridItem;
                var hit = gridItem.Expanded ? RowAt(gridItem, ref row) : null;
                if (hit != null)
                    return hit;
            }
            return null;
        }

        private static Control FindView(Control control)
        {
            if (control.GetType().Name == "PropertyGridView")
                return control;
            return control.Controls.Cast<Control>().Select(FindView).FirstOrDefault(c => c != null);
        }

        private static void Walk(GridItem parent, Action<GridItem> action)
        {
            if (parent == null)
                return;
            foreach (GridItem gridItem in parent.GridItems)
            {
                action(gridItem);
                Walk(gridItem, action);
            }
        }

        private void CommitEditor() => _view.GetType().GetMethod("grid_textbox_Validate", Hidden)?.Invoke(_view, new object[] { Editor, new CancelEventArgs() });

        private void AddItem(PropertyGridItem item)
        {
            Items.Add(item);
            string category = item.Category ?? "Misc";
            if (!_groups.TryGetValue(category, out var group))
                _groups[category] = group = new PropertyGridGroupItem(category);
            group.GridItems.Add(item);
        }

        private void OnStoreItemAdded(PropertyStoreItem storeItem)
        {
            AddItem(new PropertyGridItem(this, null, storeItem, null));
            Rebuild(_grid.Refresh);
        }

        /// <summary>A value set from code: repaint the rows, and the editor text if its row shows that value.</summary>
        private void OnStoreValueChanged(PropertyStoreItem storeItem)
        {
            _view?.Invalidate();
            var gridItem = _grid.SelectedGridItem;
            if (gridItem?.PropertyDescriptor is ItemDescriptor d && d.Item.StoreItem == storeItem && !IsEditing)
                _view.GetType().GetMethod("UpdateItem", Hidden)?.Invoke(_view, new object[] { gridItem });
        }

        private PropertyGridItemBase Map(GridItem gridItem)
        {
            if (gridItem?.GridItemType == GridItemType.Category)
                return _groups.TryGetValue(gridItem.Label, out var group) ? group : null;
            return (gridItem?.PropertyDescriptor as ItemDescriptor)?.Item;
        }

        private GridItem Find(PropertyGridItemBase item)
        {
            GridItem found = null;
            Walk(Root, g => { if (found == null && item != null && Map(g) == item) found = g; });
            return found;
        }

        private static object Key(GridItem g) =>
            g.GridItemType == GridItemType.Category ? "\u0001" + g.Label : (object)(g.PropertyDescriptor as ItemDescriptor)?.Item ?? g.Label;

        /// <summary>Runs a change after which the inner grid rebuilds its rows, then restores expansion and selection.</summary>
        private void Rebuild(Action change)
        {
            var expanded = new Dictionary<object, bool>();
            Walk(Root, g => { if (g.Expandable) expanded[Key(g)] = g.Expanded; });
            var selected = _selected;
            _quiet++;
            try
            {
                change();
                Walk(Root, g =>
                {
                    if (g.Expandable && expanded.TryGetValue(Key(g), out bool e) && g.Expanded != e)
                        g.Expanded = e;
                });
                SelectedGridItem = selected;
                _selected = Map(_grid.SelectedGridItem);
            }
            finally
            {
                _quiet--;
            }
        }

        private void OnInnerSelectionChanged(object sender, SelectedGridItemChangedEventArgs e)
        {
            if (_quiet > 0)
                return;
            _selected = Map(e.NewSelection);
            SelectedGridItemChanged?.Invoke(this, new RadPropertyGridEventArgs(_selected));
        }

        /// <summary>Mouse downs on the rows are the grid's own (e.g. for ElementTree.GetElementAtPoint).</summary>
        private void OnViewMouseDown(object sender, MouseEventArgs e)
        {
            var p = PointToClient(_view.PointToScreen(e.Location));
            if (e.Button == MouseButtons.Right)
            {
                var element = HitTest(p);
                var item = (element as PropertyGridItemElement)?.Data ?? (element as PropertyGridGroupElement)?.Data;
                ContextMenuOpening?.Invoke(this, new PropertyGridContextMenuOpeningEventArgs(item));
            }
            OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, p.X, p.Y, e.Delta));
        }

        private CommandBarButton SortButton(string text, PropertySort sort)
        {
            var button = new CommandBarButton { Text = text, ToolTipText = text };
            button.Click += (s, e) => PropertySort = sort;
            return button;
        }

        /// <summary>Shows PropertyGridElement.ToolbarElement.Children as tool strip items that follow their elements.</summary>
        private void BuildToolbar()
        {
            _toolStrip.Items.Clear();
            foreach (var element in PropertyGridElement.ToolbarElement.Children)
            {
                if (element is CommandBarSeparator)
                {
                    _toolStrip.Items.Add(new ToolStripSeparator());
                    continue;
                }
                var button = new ToolStripButton();
                void Sync()
                {
                    button.Text = element.Text;
                    button.Image = (element as RadItem)?.Image;
                    button.ToolTipText = (element as RadItem)?.ToolTipText ?? element.Text;
                }
                Sync();
                element.Changed += (s, e) => Sync();
                button.MouseEnter += (s, e) => Sync();
                button.Click += (s, e) => element.PerformClick();
                _toolStrip.Items.Add(button);
            }
        }

        /// <summary>
        /// Mono's grid rebuilds its rows when it is disabled or enabled (as while a dialog is open
        /// over its form); Rebuilding keeps expansion and selection across that.
        /// </summary>
        private sealed class InnerGrid : PropertyGrid
        {
            public Action<Action> Rebuilding;

            protected override void OnEnabledChanged(EventArgs e)
            {
                if (Rebuilding == null)
                    base.OnEnabledChanged(e);
                else
                    Rebuilding(() => base.OnEnabledChanged(e));
            }
        }

        /// <summary>What the inner grid shows: one ItemDescriptor per top-level item.</summary>
        private sealed class ItemsView : CustomTypeDescriptor
        {
            private readonly RadPropertyGrid _owner;

            public ItemsView(RadPropertyGrid owner)
            {
                _owner = owner;
            }

            public override PropertyDescriptorCollection GetProperties() =>
                new PropertyDescriptorCollection(_owner.Items.Select(i => (PropertyDescriptor)i.Descriptor).ToArray());

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();

            public override object GetPropertyOwner(PropertyDescriptor pd) => this;
        }
    }

    public class PropertyGridElement : VisualElement
    {
        public PropertyGridToolbarElement ToolbarElement { get; } = new PropertyGridToolbarElement();
    }

    public class PropertyGridToolbarElement : VisualElement
    {
    }

    /// <summary>What ElementTree.GetElementAtPoint gives over a property row.</summary>
    public class PropertyGridItemElement : VisualElement
    {
        public PropertyGridItemBase Data { get; internal set; }
    }

    /// <summary>What ElementTree.GetElementAtPoint gives over a category row.</summary>
    public class PropertyGridGroupElement : VisualElement
    {
        public PropertyGridItemBase Data { get; internal set; }
    }

    public class CommandBarButton : RadItem
    {
    }

    public class CommandBarSeparator : RadItem
    {
    }
}
