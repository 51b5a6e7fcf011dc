// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): forms, button, label, panel and
// text box, each the matching WinForms control with ISupportInitialize for the designer code.
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>A plain form (the shaped border is not drawn).</summary>
    public class ShapedForm : Form
    {
    }

    public class RadForm : ShapedForm, ISupportInitialize
    {
        [Browsable(false)]
        public RadElement RootElement { get; } = new RadElement();

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadButton : Button, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel()
        {
            AutoSize = true;
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RadTextBox : TextBox, ISupportInitialize
    {
        [Browsable(false)]
        public RadElement RootElement { get; } = new RadElement();

        public void BeginInit() { }

        public void EndInit() { }
    }
}
