// Stand-in for Telerik UI for WinForms (Telerik.WinControls): the element base types that the
// rest of the stand-in builds on. Elements are plain objects drawn or hosted by their controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>A named value slot that elements keep through SetValue/GetValue.</summary>
    public sealed partial class RadProperty
    {
        public RadProperty(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public object DefaultValue { get; }
    }

    public enum GradientStyles
    {
        Solid,
        Linear,
        Radial
    }

    /// <summary>Base of every element: text, name, layout hints, children, property values and a click.</summary>
    public partial class RadElement
    {
        private readonly Dictionary<RadProperty, object> _values = new Dictionary<RadProperty, object>();
        private string _text = string.Empty;

        public RadElement()
        {
            Children = new RadElementCollection();
            Children.CollectionChanged += (s, e) => OnChanged();
        }

        public string Name { get; set; }
        public virtual string Text
        {
            get => _text;
            set { _text = value ?? string.Empty; OnChanged(); }
        }
        public Padding Margin { get; set; }
        public Size MinSize { get; set; }
        public bool StretchVertically { get; set; }
        public bool StretchHorizontally { get; set; }
        public bool ApplyShapeToControl { get; set; }
        public object Tag { get; set; }
        public RadElementCollection Children { get; }

        /// <summary>Raised when something that changes the drawing of the element is set.</summary>
        public event EventHandler Changed;
        public event EventHandler Click;

        public void SetValue(RadProperty property, object value)
        {
            _values[property] = value;
            OnChanged();
        }

        public object GetValue(RadProperty property)
        {
            return _values.TryGetValue(property, out var v) ? v : property.DefaultValue;
        }

        public virtual void PerformClick() => OnClick(EventArgs.Empty);

        protected virtual void OnClick(EventArgs e) => Click?.Invoke(this, e);

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>An element with colours and font.</summary>
    public partial class VisualElement : RadElement
    {
        public static readonly RadProperty BackColorProperty = new RadProperty("BackColor", Color.Empty);
        public static readonly RadProperty ForeColorProperty = new RadProperty("ForeColor", Color.Empty);

        public Color BackColor
        {
            get => (Color)GetValue(BackColorProperty);
            set => SetValue(BackColorProperty, value);
        }

        public Color ForeColor
        {
            get => (Color)GetValue(ForeColorProperty);
            set => SetValue(ForeColorProperty, value);
        }

        public Font Font { get; set; }
    }

    /// <summary>An element that can stand in menus, toolbars and strips.</summary>
    public partial class RadItem : VisualElement
    {
        private Image _image;

        public Image Image
        {
            get => _image;
            set { _image = value; OnChanged(); }
        }
        public string ToolTipText { get; set; }
        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    public class RadElementCollection : ObservableCollection<RadElement>
    {
        public void AddRange(IEnumerable<RadElement> elements)
        {
            foreach (var e in elements) Add(e);
        }
    }

    public class RadItemCollection : ObservableCollection<RadItem>
    {
        public void AddRange(IEnumerable<RadItem> items)
        {
            foreach (var i in items) Add(i);
        }
    }

    /// <summary>The element tree of a control: finds the element under a point.</summary>
    public class ComponentElementTree
    {
        private readonly Func<Point, RadElement> _hitTest;

        public ComponentElementTree(Func<Point, RadElement> hitTest)
        {
            _hitTest = hitTest;
        }

        public RadElement GetElementAtPoint(Point point) => _hitTest?.Invoke(point);
    }

    /// <summary>Base control: a WinForms control with a root element and ISupportInitialize.</summary>
    public partial class RadControl : Control, ISupportInitialize
    {
        public RadControl()
        {
            RootElement = new RadElement();
            ElementTree = new ComponentElementTree(HitTest);
        }

        [Browsable(false)]
        public RadElement RootElement { get; }

        [Browsable(false)]
        public ComponentElementTree ElementTree { get; }

        public string ThemeName { get; set; }

        public virtual void BeginInit() { }

        public virtual void EndInit() { }

        /// <summary>Overridden by controls whose elements can be hit.</summary>
        protected virtual RadElement HitTest(Point point) => null;
    }
}
