// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): RadPageView and its pages, over
// TabControl and TabPage.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    public enum PageViewMode
    {
        Strip,
        Stack
    }

    [Flags]
    public enum StripViewButtons
    {
        None = 0,
        Scroll = 1,
        Close = 2,
        ItemList = 4
    }

    /// <summary>The tab strip settings of a page view in Strip mode.</summary>
    public class RadPageViewStripElement : RadElement
    {
        public bool ShowItemCloseButton { get; set; }
        public StripViewButtons StripButtons { get; set; }
    }

    /// <summary>A page view showing its pages as tabs.</summary>
    public class RadPageView : TabControl, ISupportInitialize
    {
        [Browsable(false)]
        public RadElement ViewElement { get; } = new RadPageViewStripElement();

        public PageViewMode ViewMode { get; set; }

        public RadPageViewPage SelectedPage
        {
            get => SelectedTab as RadPageViewPage;
            set => SelectedTab = value;
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadPageViewPage : TabPage
    {
        /// <summary>The tab size the designer gives; the tabs size to their text here.</summary>
        public SizeF ItemSize { get; set; }
    }
}
