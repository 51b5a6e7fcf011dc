// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): the RadPropertyGrid data side.
// RadPropertyStore and PropertyStoreItem hold the values; PropertyGridItem rows wrap them (or the
// sub-properties of an expandable value) and reach the inner WinForms PropertyGrid through
// ItemDescriptor, so every edit made there passes through RadPropertyGrid.EditItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace Telerik.WinControls.UI
{
    /// <summary>A list of typed values shown by a RadPropertyGrid as its SelectedObject.</summary>
    public class RadPropertyStore : IEnumerable<PropertyStoreItem>
    {
        private readonly List<PropertyStoreItem> _items = new List<PropertyStoreItem>();

        internal event Action<PropertyStoreItem> ItemAdded;
        internal event Action<PropertyStoreItem> ValueChanged;

        public int Count => _items.Count;

        /// <summary>
        /// This stub's store can only grow: it has no Remove or Clear, unlike Telerik's
        /// RadPropertyStore, whose items can also be removed. Each Add also raises ItemAdded, which
        /// a RadPropertyGrid showing the store uses to add a row. A null item throws when Store is
        /// set.
        /// </summary>
        public void Add(PropertyStoreItem item)
        {
            item.Store = this;
            _items.Add(item);
            ItemAdded?.Invoke(item);
        }

        internal void OnValueChanged(PropertyStoreItem item) => ValueChanged?.Invoke(item);

        public IEnumerator<PropertyStoreItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>One value of a RadPropertyStore with its type, name, label, category and description.</summary>
    public class PropertyStoreItem
    {
        private object _value;

        public PropertyStoreItem(Type propertyType, string propertyName, object value, string description, string category, bool readOnly)
        {
            PropertyType = propertyType;
            PropertyName = propertyName;
            _value = value;
            Description = description;
            Category = category;
            ReadOnly = readOnly;
        }

        public Type PropertyType { get; }
        public string PropertyName { get; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public bool ReadOnly { get; set; }
        public List<Attribute> Attributes { get; } = new List<Attribute>();
        internal RadPropertyStore Store { get; set; }

        /// <summary>Setting it from code makes the grids showing the store repaint the value.</summary>
        public object Value
        {
            get => _value;
            set { _value = value; Store?.OnValueChanged(this); }
        }
    }

    public class PropertyGridItemCollection : ReadOnlyCollection<PropertyGridItem>
    {
        internal PropertyGridItemCollection() : base(new List<PropertyGridItem>()) { }

        internal void Add(PropertyGridItem item) => Items.Add(item);

        internal void Clear() => Items.Clear();
    }

    /// <summary>A row of the grid: a property or a category group.</summary>
    public abstract class PropertyGridItemBase
    {
        public virtual string Name { get; internal set; }
        public virtual string Label { get; internal set; }
        public PropertyGridItemBase Parent { get; internal set; }
        public PropertyGridItemCollection GridItems { get; } = new PropertyGridItemCollection();
    }

    /// <summary>A category header; its GridItems are the items of the category.</summary>
    public class PropertyGridGroupItem : PropertyGridItemBase
    {
        internal PropertyGridGroupItem(string category)
        {
            Name = Label = category;
        }
    }

    /// <summary>
    /// A property row: a store item (top level) or a property of the parent's value (sub-item of
    /// an expandable value), read and written live.
    /// </summary>
    public class PropertyGridItem : PropertyGridItemBase
    {
        private readonly PropertyDescriptor _pd;
        private object _childrenOf;
        private bool _editorAsked;
        private PropertyGridBrowseEditor _editor;

        internal PropertyGridItem(RadPropertyGrid grid, PropertyGridItem parent, PropertyStoreItem storeItem, PropertyDescriptor pd)
        {
            Grid = grid;
            Parent = parent;
            StoreItem = storeItem;
            _pd = pd;
            var attrs = storeItem != null ? storeItem.Attributes.ToArray() : pd.Attributes.Cast<Attribute>().ToArray();
            Descriptor = new ItemDescriptor(this, attrs);
            if (parent == null)
                BuildChildren(null);
        }

        internal RadPropertyGrid Grid { get; }
        internal PropertyStoreItem StoreItem { get; }
        internal ItemDescriptor Descriptor { get; }

        public override string Name => StoreItem?.PropertyName ?? _pd.Name;
        public override string Label => StoreItem != null ? StoreItem.Label ?? StoreItem.PropertyName : _pd.DisplayName;
        public string Category => StoreItem?.Category ?? (Parent == null ? _pd.Category : null);
        public string Description => StoreItem?.Description ?? _pd.Description;
        public Type PropertyType => StoreItem?.PropertyType ?? _pd.PropertyType;
        public bool ReadOnly => StoreItem?.ReadOnly ?? _pd.IsReadOnly;
        public string ErrorMessage { get; set; }

        public object Value
        {
            get => StoreItem != null ? StoreItem.Value : _pd.GetValue(Owner);
            internal set
            {
                if (StoreItem != null)
                    StoreItem.Value = value;
                else
                    _pd.SetValue(Owner, value);
            }
        }

        private object Owner => Parent is PropertyGridItem p ? p.Value : Grid.SelectedObject;

        /// <summary>Fills GridItems from the properties of an expandable value, once per value.</summary>
        internal PropertyDescriptorCollection BuildChildren(TypeConverter converter)
        {
            converter = converter ?? Descriptor.BaseConverter;
            object value = Value;
            if (value != null && !ReferenceEquals(value, _childrenOf) && converter.GetPropertiesSupported())
            {
                _childrenOf = value;
                GridItems.Clear();
                foreach (PropertyDescriptor pd in converter.GetProperties(value))
                    GridItems.Add(new PropertyGridItem(Grid, this, null, pd));
            }
            return new PropertyDescriptorCollection(GridItems.Select(i => (PropertyDescriptor)i.Descriptor).ToArray());
        }

        /// <summary>Asks EditorRequired once (when someone listens) which editor the item uses.</summary>
        internal PropertyGridBrowseEditor RequestEditor()
        {
            if (!_editorAsked && Grid.HasEditorRequiredHandler)
            {
                _editorAsked = true;
                var e = new PropertyGridEditorRequiredEventArgs(this);
                Grid.OnEditorRequired(e);
                _editor = e.Editor;
            }
            return _editor;
        }
    }

    /// <summary>How a PropertyGridItem appears to the inner WinForms PropertyGrid.</summary>
    internal sealed class ItemDescriptor : PropertyDescriptor
    {
        public ItemDescriptor(PropertyGridItem item, Attribute[] attrs) : base(item.Name, attrs)
        {
            Item = item;
        }

        public PropertyGridItem Item { get; }
        public TypeConverter BaseConverter => base.Converter;
        public override Type ComponentType => typeof(object);
        public override bool IsReadOnly => Item.ReadOnly;
        public override Type PropertyType => Item.PropertyType;
        public override string DisplayName => Item.Label;
        public override string Category => Item.Category ?? base.Category;
        public override string Description => Item.Description;

        public override TypeConverter Converter => new ItemConverter(base.Converter, Item);

        public override object GetValue(object component) => Item.Value;

        public override void SetValue(object component, object value) => Item.Grid.EditItem(Item, value);

        public override object GetEditor(Type editorBaseType)
        {
            var editor = editorBaseType == typeof(UITypeEditor) ? Item.RequestEditor() : null;
            return editor != null ? new BrowseTypeEditor(editor) : base.GetEditor(editorBaseType);
        }

        public override bool CanResetValue(object component) => false;

        public override void ResetValue(object component) { }

        public override bool ShouldSerializeValue(object component) => false;
    }

    /// <summary>
    /// The converter the inner grid uses: an expandable value's sub-properties become sub-items, and
    /// text that does not convert reaches PropertyValidating as typed (EditItem converts it after).
    /// </summary>
    internal sealed class ItemConverter : TypeConverter
    {
        private readonly TypeConverter _inner;
        private readonly PropertyGridItem _item;

        public ItemConverter(TypeConverter inner, PropertyGridItem item)
        {
            _inner = inner;
            _item = item;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext c, Type t) => _inner.CanConvertFrom(c, t);
        public override bool CanConvertTo(ITypeDescriptorContext c, Type t) => _inner.CanConvertTo(c, t);
        public override object ConvertTo(ITypeDescriptorContext c, System.Globalization.CultureInfo ci, object v, Type t) => _inner.ConvertTo(c, ci, v, t);
        public override bool GetPropertiesSupported(ITypeDescriptorContext c) => _inner.GetPropertiesSupported(c);
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext c, object v, Attribute[] a) => _item.BuildChildren(_inner);
        public override bool GetStandardValuesSupported(ITypeDescriptorContext c) => _inner.GetStandardValuesSupported(c);
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext c) => _inner.GetStandardValuesExclusive(c);
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext c) => _inner.GetStandardValues(c);

        public override object ConvertFrom(ITypeDescriptorContext c, System.Globalization.CultureInfo ci, object v)
        {
            try { return _inner.ConvertFrom(c, ci, v); }
            catch (Exception) when (v is string) { return v; }
        }
    }

    /// <summary>The "..." button of an item whose EditorRequired handler chose a browse editor.</summary>
    internal sealed class BrowseTypeEditor : UITypeEditor
    {
        private readonly PropertyGridBrowseEditor _editor;

        public BrowseTypeEditor(PropertyGridBrowseEditor editor)
        {
            _editor = editor;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            _editor.Value = value;
            _editor.BeginEdit();
            return _editor.Value;
        }
    }

    /// <summary>An editor opened by the item's "..." button; a subclass shows its dialog in BeginEdit.</summary>
    public class PropertyGridBrowseEditor
    {
        public object Value { get; set; }

        public virtual void BeginEdit() { }

        /// <summary>Ends the edit; the button's editor then takes Value.</summary>
        public virtual void EndEdit() { }
    }

    public delegate void PropertyValidatingEventHandler(object sender, PropertyValidatingEventArgs e);

    public delegate void PropertyGridItemValueChangedEventHandler(object sender, PropertyGridItemValueChangedEventArgs e);

    public class RadPropertyGridEventArgs : EventArgs
    {
        public RadPropertyGridEventArgs(PropertyGridItemBase item)
        {
            Item = item;
        }

        public PropertyGridItemBase Item { get; }
    }

    public class PropertyGridItemValueChangedEventArgs : RadPropertyGridEventArgs
    {
        public PropertyGridItemValueChangedEventArgs(PropertyGridItemBase item) : base(item) { }
    }

    /// <summary>Raised before an edited value is taken; Cancel keeps the old value.</summary>
    public class PropertyValidatingEventArgs : CancelEventArgs
    {
        public PropertyValidatingEventArgs(PropertyGridItemBase item, object newValue, object oldValue)
        {
            Item = item;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public PropertyGridItemBase Item { get; }
        public object NewValue { get; }
        public object OldValue { get; }
    }

    public class PropertyGridEditorRequiredEventArgs : EventArgs
    {
        public PropertyGridEditorRequiredEventArgs(PropertyGridItemBase item)
        {
            Item = item;
        }

        public PropertyGridItemBase Item { get; }
        public PropertyGridBrowseEditor Editor { get; set; }
    }

    /// <summary>
    /// RadPropertyGrid in this stub raises the event but never reads Cancel and shows no menu of
    /// its own. In Telerik's grid, setting Cancel stops the context menu from opening.
    /// </summary>
    public class PropertyGridContextMenuOpeningEventArgs : CancelEventArgs
    {
        public PropertyGridContextMenuOpeningEventArgs(PropertyGridItemBase item)
        {
            Item = item;
        }

        public PropertyGridItemBase Item { get; }
    }
}
