// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI): RadStatusStrip and the elements it
// shows, drawn by the strip itself from left to right.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>An element that fills its MinSize with its BackColor when DrawFill is on.</summary>
    public class LightVisualElement : RadItem
    {
        /// <summary>
        /// In this stub, DrawFill always paints a solid BackColor, and GradientStyleProperty is
        /// never read. Telerik's LightVisualElement paints its fill by its GradientStyle. This stub
        /// also draws a square MinSize as a circle, which Telerik does only when the element has an
        /// elliptical shape.
        /// </summary>
        public static readonly RadProperty DrawFillProperty = new RadProperty("DrawFill", false);
        public static readonly RadProperty GradientStyleProperty = new RadProperty("GradientStyle", GradientStyles.Linear);
    }

    public class RadLabelElement : LightVisualElement
    {
    }

    /// <summary>A bar docked at the bottom; spring items share the width left over.</summary>
    public class RadStatusStrip : RadControl
    {
        private readonly HashSet<RadItem> _springs = new HashSet<RadItem>();

        public RadStatusStrip()
        {
            Dock = DockStyle.Bottom;
            Height = 26;
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            Items = new RadItemCollection();
            Items.CollectionChanged += (s, e) =>
            {
                foreach (RadItem i in e.OldItems ?? new RadItem[0]) i.Changed -= ItemChanged;
                foreach (RadItem i in e.NewItems ?? new RadItem[0]) i.Changed += ItemChanged;
                Invalidate();
            };
        }

        public RadItemCollection Items { get; }

        public void SetSpring(RadItem item, bool spring)
        {
            if (spring) _springs.Add(item);
            else _springs.Remove(item);
            Invalidate();
        }

        private void ItemChanged(object sender, EventArgs e) => Invalidate();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.DrawLine(SystemPens.ControlDark, 0, 0, Width, 0);
            var items = Items.Where(i => i.Visible).ToList();
            var widths = items.Select(i => Math.Max(i.MinSize.Width,
                i.Text.Length > 0 ? TextRenderer.MeasureText(i.Text, i.Font ?? Font).Width : 0)).ToList();
            int used = widths.Sum() + items.Sum(i => i.Margin.Horizontal);
            int springs = items.Count(_springs.Contains);
            int extra = springs > 0 ? Math.Max(0, ClientSize.Width - used) / springs : 0;
            int x = 0;
            for (int k = 0; k < items.Count; k++)
            {
                var item = items[k];
                int w = widths[k] + (_springs.Contains(item) ? extra : 0);
                x += item.Margin.Left;
                var bounds = new Rectangle(x, 1, w, ClientSize.Height - 1);
                if (true.Equals(item.GetValue(LightVisualElement.DrawFillProperty)))
                {
                    var size = item.MinSize.IsEmpty ? bounds.Size : item.MinSize;
                    var box = new Rectangle(x, bounds.Top + (bounds.Height - size.Height) / 2, size.Width, size.Height);
                    using (var b = new SolidBrush(item.BackColor))
                    {
                        // A square swatch is the LED: drawn as a circle.
                        if (size.Width == size.Height) g.FillEllipse(b, box);
                        else g.FillRectangle(b, box);
                    }
                }
                if (item.Text.Length > 0)
                {
                    TextRenderer.DrawText(g, item.Text, item.Font ?? Font, bounds,
                        item.ForeColor.IsEmpty ? ForeColor : item.ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPadding);
                }
                x += w + item.Margin.Right;
            }
        }
    }
}
