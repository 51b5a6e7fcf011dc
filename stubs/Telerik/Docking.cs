// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI.Docking): RadDock with documents in
// its main container and tool windows docked on its sides behind splitters. Windows are shown or
// hidden; floating and auto-hide are not done. The layout is saved to and loaded from XML.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Telerik.WinControls.UI.Docking
{
    /// <summary>
    /// Windows move between states through DockWindow.ChangeState, which tests the AllowedDockState
    /// flag found by shifting 1 by the state's number, asks RadDock to raise DockStateChanging, and
    /// then sets Visible from the state. RadDock places each window either in the one
    /// DocumentTabStrip of its main container or in the SideHost for its side. Each SideHost
    /// divides its length evenly among its shown windows. Closing raises DockWindowClosing, hides
    /// the window, then detaches or disposes it as its CloseAction says, and finally raises
    /// DockWindowClosed.
    /// </summary>
    public enum DockState
    {
        Docked,
        TabbedDocument,
        Hidden,
        AutoHide,
        Floating
    }

    /// <summary>One flag per DockState, in the same order.</summary>
    [Flags]
    public enum AllowedDockState
    {
        Docked = 1,
        TabbedDocument = 2,
        Hidden = 4,
        AutoHide = 8,
        Floating = 16,
        All = 31
    }

    public enum DockWindowCloseAction
    {
        Close,
        CloseAndDispose,
        Hide
    }

    public enum DockPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        Fill
    }

    [Flags]
    public enum ToolStripCaptionButtons
    {
        None = 0,
        Close = 1,
        SystemMenu = 2,
        AutoHide = 4,
        All = 7
    }

    public class DockWindowEventArgs : EventArgs
    {
        public DockWindowEventArgs(DockWindow window) { DockWindow = window; }

        public DockWindow DockWindow { get; }
    }

    public class DockWindowCancelEventArgs : CancelEventArgs
    {
        public DockWindowCancelEventArgs(DockWindow window) { NewWindow = window; }

        public DockWindow NewWindow { get; }
    }

    public class DockStateChangingEventArgs : CancelEventArgs
    {
        public DockStateChangingEventArgs(DockWindow window, DockState state)
        {
            NewWindow = window;
            NewDockState = state;
        }

        public DockWindow NewWindow { get; }
        public DockState NewDockState { get; }
    }

    public delegate void DockWindowEventHandler(object sender, DockWindowEventArgs e);

    public delegate void DockWindowCancelEventHandler(object sender, DockWindowCancelEventArgs e);

    public delegate void DockStateChangingEventHandler(object sender, DockStateChangingEventArgs e);

    /// <summary>A window of a RadDock; Hidden until docked or shown.</summary>
    public class DockWindow : ContainerControl
    {
        internal RadDock Manager;
        internal DockPosition Position = DockPosition.Fill;

        public DockWindow()
        {
            Visible = false;
        }

        protected override Size DefaultSize => new Size(200, 200);

        public DockState DockState { get; private set; } = DockState.Hidden;
        public AllowedDockState AllowedDockState { get; set; } = AllowedDockState.All;
        public DockWindowCloseAction CloseAction { get; set; }
        public Size DefaultFloatingSize { get; set; } = new Size(300, 300);

        public new void Show() => ChangeState(DockState.Docked);

        public new void Hide() => ChangeState(DockState.Hidden);

        /// <summary>Closes as the caption button does: DockWindowClosing, the CloseAction, DockWindowClosed.</summary>
        public void Close()
        {
            if (Manager != null) Manager.CloseWindow(this);
            else Hide();
        }

        /// <summary>Moves to the state unless it is not allowed or DockStateChanging cancels it.</summary>
        internal bool ChangeState(DockState state)
        {
            bool change = state != DockState;
            if (change)
            {
                if (((int)AllowedDockState & (1 << (int)state)) == 0) return false;
                if (Manager != null && !Manager.OnDockStateChanging(this, state)) return false;
                // A Floating or AutoHide state is only recorded here: the window stays visible
                // where it was placed, whereas Telerik moves it into a floating window or an
                // auto-hide strip.
                DockState = state;
            }
            Visible = DockState != DockState.Hidden;
            Manager?.OnDockStateChanged(this, change);
            return true;
        }
    }

    public class DocumentWindow : DockWindow
    {
    }

    /// <summary>A dock window with a caption bar showing its text and a close button.</summary>
    public class ToolWindow : DockWindow
    {
        private const int CaptionHeight = 20;
        private ToolStripCaptionButtons _buttons = ToolStripCaptionButtons.Close | ToolStripCaptionButtons.AutoHide;

        public ToolWindow()
        {
            CloseAction = DockWindowCloseAction.Hide;
            Padding = new Padding(0, CaptionHeight, 0, 0);
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public ToolStripCaptionButtons ToolCaptionButtons
        {
            get => _buttons;
            set { _buttons = value; Invalidate(); }
        }

        private bool HasClose => (_buttons & ToolStripCaptionButtons.Close) != 0;
        private Rectangle CloseBox => new Rectangle(Width - CaptionHeight, 0, CaptionHeight, CaptionHeight);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.FillRectangle(SystemBrushes.ActiveCaption, 0, 0, Width, CaptionHeight);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - CaptionHeight - 4, CaptionHeight),
                SystemColors.ActiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (HasClose)
            {
                var r = CloseBox;
                r.Inflate(-6, -6);
                using (var pen = new Pen(SystemColors.ActiveCaptionText, 1.5f))
                {
                    e.Graphics.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                    e.Graphics.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (HasClose && e.Button == MouseButtons.Left && CloseBox.Contains(e.Location)) Close();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }

    /// <summary>The centre of a RadDock, holding the document tab strips.</summary>
    public class DocumentContainer : Panel
    {
    }

    /// <summary>Fills its container; its windows fill it, one in front, with tabs to switch when TabStripVisible.</summary>
    public class DocumentTabStrip : Panel
    {
        private const int TabHeight = 22;
        private readonly List<DockWindow> _order = new List<DockWindow>();
        private bool _tabStripVisible = true;

        public DocumentTabStrip()
        {
            Dock = DockStyle.Fill;
            Padding = new Padding(0, TabHeight, 0, 0);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public bool TabStripVisible
        {
            get => _tabStripVisible;
            set
            {
                _tabStripVisible = value;
                Padding = new Padding(0, value ? TabHeight : 0, 0, 0);
                Invalidate();
            }
        }

        private IEnumerable<(DockWindow Window, Rectangle Tab)> Tabs()
        {
            int x = 0;
            foreach (var w in _order.Where(w => w.DockState != DockState.Hidden))
            {
                int width = TextRenderer.MeasureText(w.Text, Font).Width + 16;
                yield return (w, new Rectangle(x, 0, width, TabHeight - 1));
                x += width;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.Dock = DockStyle.Fill;
            e.Control.BringToFront();
            if (e.Control is DockWindow w) _order.Add(w);
            Visible = true;
            Invalidate();
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            _order.Remove(e.Control as DockWindow);
            Visible = Controls.Count > 0;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!_tabStripVisible) return;
            var front = Controls.Count > 0 ? Controls[0] : null;
            foreach (var (w, tab) in Tabs())
            {
                e.Graphics.FillRectangle(w == front ? SystemBrushes.Window : SystemBrushes.Control, tab);
                e.Graphics.DrawRectangle(SystemPens.ControlDark, tab);
                TextRenderer.DrawText(e.Graphics, w.Text, Font, tab, ForeColor);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            foreach (var (w, tab) in Tabs())
            {
                if (!tab.Contains(e.Location)) continue;
                w.BringToFront();
                Invalidate();
            }
        }
    }

    /// <summary>The panel on one side of a RadDock that shares its length among its shown windows.</summary>
    internal class SideHost : Panel
    {
        public readonly Splitter Splitter = new Splitter();

        public SideHost(DockPosition position)
        {
            Dock = position == DockPosition.Left ? DockStyle.Left : position == DockPosition.Right ? DockStyle.Right
                : position == DockPosition.Top ? DockStyle.Top : DockStyle.Bottom;
            Splitter.Dock = Dock;
            Size = new Size(250, 200);
            Visible = Splitter.Visible = false;
        }

        /// <summary>Windows are stacked on the left and right, side by side at the top and bottom.</summary>
        private bool Vertical => Dock == DockStyle.Left || Dock == DockStyle.Right;

        public int Extent
        {
            get => Vertical ? Width : Height;
            set { if (Vertical) Width = value; else Height = value; }
        }

        private List<DockWindow> Shown => Controls.OfType<DockWindow>().Where(w => w.DockState != DockState.Hidden).ToList();

        public void UpdateShown()
        {
            Visible = Splitter.Visible = Shown.Count > 0;
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            var shown = Shown;
            int n = shown.Count, w = ClientSize.Width, h = ClientSize.Height;
            for (int i = 0; i < n; i++)
            {
                // Windows on one side get equal shares of the side with no splitter between them,
                // so the user cannot resize them against each other as Telerik allows. For
                // example, three windows on a 100-pixel-high left side get heights of 33, 33 and
                // 34.
                shown[i].Bounds = Vertical
                    ? new Rectangle(0, h * i / n, w, h * (i + 1) / n - h * i / n)
                    : new Rectangle(w * i / n, 0, w * (i + 1) / n - w * i / n, h);
            }
        }
    }

    /// <summary>The docking manager: a main document container with tool window sides around it.</summary>
    public class RadDock : RadControl
    {
        private readonly List<DockWindow> _windows = new List<DockWindow>();
        private readonly Dictionary<DockPosition, SideHost> _sides = new Dictionary<DockPosition, SideHost>();

        public RadDock()
        {
            MainDocumentContainer = new DocumentContainer { Dock = DockStyle.Fill };
            Controls.Add(MainDocumentContainer);
            // Docked last to first: the bottom and top sides span the full width.
            foreach (var p in new[] { DockPosition.Left, DockPosition.Right, DockPosition.Top, DockPosition.Bottom })
            {
                var host = new SideHost(p);
                Controls.Add(host.Splitter);
                Controls.Add(host);
                _sides[p] = host;
            }
        }

        public DocumentContainer MainDocumentContainer { get; }
        public IEnumerable<DockWindow> DockWindows => _windows;

        public event DockWindowCancelEventHandler DockWindowClosing;
        public event DockWindowEventHandler DockWindowClosed;
        public event DockStateChangingEventHandler DockStateChanging;
        public event DockWindowEventHandler DockStateChanged;

        /// <summary>Adds the window to the first document tab strip of the main container, filling it.</summary>
        public void AddDocument(DockWindow window)
        {
            Place(window, DockPosition.Fill);
            window.ChangeState(DockState.Docked);
        }

        /// <summary>Docks the window on a side of the main container; windows on one side share it.</summary>
        public void DockWindow(DockWindow window, DockPosition position)
        {
            if (position != DockPosition.Fill && !_sides[position].Controls.OfType<DockWindow>().Any())
            {
                _sides[position].Extent = position == DockPosition.Left || position == DockPosition.Right ? window.Width : window.Height;
            }
            Place(window, position);
            window.ChangeState(DockState.Docked);
        }

        private void Place(DockWindow window, DockPosition position)
        {
            if (!_windows.Contains(window)) _windows.Add(window);
            window.Manager = this;
            window.Position = position;
            if (position == DockPosition.Fill)
            {
                var strip = MainDocumentContainer.Controls.OfType<DocumentTabStrip>().FirstOrDefault();
                if (strip == null)
                {
                    strip = new DocumentTabStrip();
                    MainDocumentContainer.Controls.Add(strip);
                }
                strip.Controls.Add(window);
            }
            else
            {
                window.Dock = DockStyle.None;
                _sides[position].Controls.Add(window);
            }
        }

        internal bool OnDockStateChanging(DockWindow window, DockState state)
        {
            var args = new DockStateChangingEventArgs(window, state);
            DockStateChanging?.Invoke(this, args);
            return !args.Cancel;
        }

        internal void OnDockStateChanged(DockWindow window, bool changed)
        {
            foreach (var host in _sides.Values) host.UpdateShown();
            if (changed) DockStateChanged?.Invoke(this, new DockWindowEventArgs(window));
        }

        internal void CloseWindow(DockWindow window)
        {
            var args = new DockWindowCancelEventArgs(window);
            DockWindowClosing?.Invoke(this, args);
            if (args.Cancel || !window.ChangeState(DockState.Hidden)) return;
            if (window.CloseAction != DockWindowCloseAction.Hide)
            {
                _windows.Remove(window);
                window.Parent?.Controls.Remove(window);
                window.Manager = null;
                if (window.CloseAction == DockWindowCloseAction.CloseAndDispose) window.Dispose();
            }
            DockWindowClosed?.Invoke(this, new DockWindowEventArgs(window));
        }

        /// <summary>Writes, per window name, its state, side and the size of that side.</summary>
        public void SaveToXml(string path)
        {
            // This stub writes its own small XML of one Window element per window, not Telerik's
            // layout format, so layout files from the library and from this stub cannot be read by
            // the other.
            new XElement("DockLayout", _windows.Select(w => new XElement("Window",
                new XAttribute("Name", w.Name ?? string.Empty),
                new XAttribute("DockState", w.DockState),
                new XAttribute("Position", w.Position),
                new XAttribute("Size", w.Position == DockPosition.Fill ? 0 : _sides[w.Position].Extent)))).Save(path);
        }

        /// <summary>Puts the windows named in the file back on their sides, sizes and states.</summary>
        public void LoadFromXml(string path)
        {
            foreach (var e in XDocument.Load(path).Root.Elements("Window"))
            {
                var window = _windows.FirstOrDefault(w => w.Name == (string)e.Attribute("Name"));
                if (window == null) continue;
                var position = (DockPosition)Enum.Parse(typeof(DockPosition), (string)e.Attribute("Position"));
                if (position != window.Position) Place(window, position);
                if (position != DockPosition.Fill) _sides[position].Extent = (int)e.Attribute("Size");
                window.ChangeState((DockState)Enum.Parse(typeof(DockState), (string)e.Attribute("DockState")));
            }
        }
    }
}
