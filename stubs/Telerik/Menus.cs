// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): RadMenu, RadContextMenu and their
// items, over MenuStrip, ContextMenuStrip and ToolStripMenuItem.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public class StateChangedEventArgs : EventArgs
    {
    }

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);

    /// <summary>A menu entry; sub-items open as its drop-down.</summary>
    public class RadMenuItem : RadItem
    {
        internal readonly ToolStripMenuItem Tool = new ToolStripMenuItem();
        private bool _isChecked;

        public RadMenuItem()
        {
            Items = new RadItemCollection();
            Items.CollectionChanged += (s, e) => MenuSync.Fill(Tool.DropDownItems, Items);
            Tool.Click += (s, e) => PerformClick();
        }

        public RadItemCollection Items { get; }
        public bool CheckOnClick { get; set; }

        public override string Text
        {
            get => base.Text;
            set { base.Text = value; Tool.Text = base.Text; }
        }

        /// <summary>Raises ToggleStateChanged whenever the value changes, by a click or by code.</summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                Tool.Checked = value;
                ToggleStateChanged?.Invoke(this, new StateChangedEventArgs());
            }
        }

        public event StateChangedEventHandler ToggleStateChanged;

        protected override void OnClick(EventArgs e)
        {
            if (CheckOnClick) IsChecked = !IsChecked;
            base.OnClick(e);
        }
    }

    public class RadMenuSeparatorItem : RadItem
    {
        internal readonly ToolStripSeparator Tool = new ToolStripSeparator();
    }

    /// <summary>The menu bar, docked at the top of its form.</summary>
    public class RadMenu : MenuStrip, ISupportInitialize
    {
        public RadMenu()
        {
            Items = new RadItemCollection();
            Items.CollectionChanged += (s, e) => MenuSync.Fill(base.Items, Items);
        }

        public new RadItemCollection Items { get; }

        public void BeginInit() { }

        public void EndInit() { }
    }

    /// <summary>A pop-up menu opened with Show(control, point).</summary>
    public class RadContextMenu : ContextMenuStrip
    {
        public RadContextMenu(IContainer container) : base(container)
        {
            Items = new RadItemCollection();
            Items.CollectionChanged += (s, e) => MenuSync.Fill(base.Items, Items);
        }

        public new RadItemCollection Items { get; }
    }

    internal static class MenuSync
    {
        /// <summary>Rebuilds the tool strip items of a menu from its RadItems.</summary>
        public static void Fill(ToolStripItemCollection target, IEnumerable<RadItem> items)
        {
            target.Clear();
            foreach (var item in items)
            {
                if (item is RadMenuItem m) target.Add(m.Tool);
                else if (item is RadMenuSeparatorItem s) target.Add(s.Tool);
                else target.Add(new ToolStripLabel(item.Text));
            }
        }
    }
}
