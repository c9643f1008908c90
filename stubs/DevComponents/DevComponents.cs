// Stand-in for DevComponents DotNetBar, the commercial control library that MetaOCRSet and
// ItemSetCtrlLibrary use and that no package registry serves. Each type is a plain WinForms
// control with only the members those callers use; the look-only settings are stored, not drawn.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eCornerType { Square }
    public enum eButtonColor { OrangeWithBackground, BlueWithBackground }
    public enum eDotNetBarStyle { StyleManagerControlled }
    public enum eShortcut { F2 }
    public enum eColorSchemePart { BarBackground, ItemDesignTimeBorder, ItemText }

    /// <summary>Background look of a control (stored only).</summary>
    public class ElementStyle
    {
        public string Class { get; set; }
        public eCornerType CornerType { get; set; }
    }

    /// <summary>A colour taken from the colour scheme (stored only).</summary>
    public class ColorSchemeColor
    {
        public eColorSchemePart ColorSchemePart { get; set; }
    }

    /// <summary>The look of a PanelEx (stored only).</summary>
    public class PanelStyle
    {
        public StringAlignment Alignment { get; set; }
        public ColorSchemeColor BackColor1 { get; } = new ColorSchemeColor();
        public ColorSchemeColor BorderColor { get; } = new ColorSchemeColor();
        public ColorSchemeColor ForeColor { get; } = new ColorSchemeColor();
        public int GradientAngle { get; set; }
    }

    /// <summary>The free-text button of an input control (stored only).</summary>
    public class InputButtonSettings
    {
        public eShortcut Shortcut { get; set; }
        public bool Visible { get; set; }
    }

    public class LabelX : Label
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
    }

    public class ButtonX : Button
    {
        public eButtonColor ColorTable { get; set; }
        public eDotNetBarStyle Style { get; set; }

        /// <summary>Painted here so the caption also shows on the low (18-pixel) buttons the callers lay out.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            ControlPaint.DrawButton(e.Graphics, ClientRectangle, Enabled ? ButtonState.Normal : ButtonState.Inactive);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoClipping);
        }
    }

    public class PanelEx : Panel
    {
        public Color CanvasColor { get; set; }
        public eDotNetBarStyle ColorSchemeStyle { get; set; }
        public Color DisabledBackColor { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PanelStyle Style { get; } = new PanelStyle();
    }

    /// <summary>A TabControl whose selected page is set by index.</summary>
    public class TabControl : System.Windows.Forms.TabControl
    {
        public int SelectedTabIndex
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }
    }
}

namespace DevComponents.DotNetBar.Controls
{
    public class CheckBoxX : CheckBox
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        public eDotNetBarStyle Style { get; set; }
        public object CheckValue { get; set; }
    }

    /// <summary>An on/off switch: a push-like check box whose caption shows OnText or OffText.</summary>
    public class SwitchButton : CheckBox
    {
        private string onText = "ON", offText = "OFF";

        public SwitchButton()
        {
            Appearance = Appearance.Button;
            TextAlign = ContentAlignment.MiddleCenter;
            ShowState();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        public eDotNetBarStyle Style { get; set; }

        public bool Value
        {
            get { return Checked; }
            set { Checked = value; }
        }

        public string OnText
        {
            get { return onText; }
            set { onText = value; ShowState(); }
        }

        public string OffText
        {
            get { return offText; }
            set { offText = value; ShowState(); }
        }

        /// <summary>Raised on every change of Value, from the user or from code.</summary>
        public event EventHandler ValueChanged;

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            ShowState();
            ValueChanged?.Invoke(this, e);
        }

        private void ShowState()
        {
            Text = Checked ? onText : offText;
        }
    }

    /// <summary>A combo box that paints its own items (by their shown text).</summary>
    public class ComboBoxEx : ComboBox
    {
        public eDotNetBarStyle Style { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, e.ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}

namespace DevComponents.Editors
{
    using DevComponents.DotNetBar;

    /// <summary>An item of a ComboBoxEx: shown text and a value.</summary>
    public class ComboItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
        public override string ToString() => Text;
    }

    /// <summary>A whole-number spin box; values outside MinValue..MaxValue are clamped.</summary>
    public class IntegerInput : NumericUpDown
    {
        public IntegerInput()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public InputButtonSettings ButtonFreeText { get; } = new InputButtonSettings();
        public bool ShowUpDown { get; set; }

        public new int Value
        {
            get { return (int)base.Value; }
            set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }

        public int MinValue
        {
            get { return (int)Minimum; }
            set { Minimum = value; }
        }

        public int MaxValue
        {
            get { return (int)Maximum; }
            set { Maximum = value; }
        }

        // NumericUpDown marks its own text write with ChangingText and clears the mark only when
        // the text changes; a write of the text already shown would leave it set, and the user's
        // next keystroke would be taken for the control's own write and ignored.
        protected override void UpdateEditText()
        {
            base.UpdateEditText();
            ChangingText = false;
        }
    }

    /// <summary>An IPv4 address box: Value is the dotted address, or null when the text is none.</summary>
    public class IpAddressInput : TextBox, ISupportInitialize
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public InputButtonSettings ButtonFreeText { get; } = new InputButtonSettings();
        public bool AutoOverwrite { get; set; }
        public eDotNetBarStyle Style { get; set; }

        public string Value
        {
            get
            {
                string[] parts = Text.Trim().Split('.');
                if (parts.Length != 4) return null;
                foreach (string p in parts)
                {
                    byte b;
                    if (p.Length == 0 || !byte.TryParse(p, out b)) return null;
                }
                return string.Join(".", Array.ConvertAll(parts, p => byte.Parse(p).ToString()));
            }
            set { Text = value ?? ""; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevComponents.AdvTree
{
    /// <summary>Placeholder: MetaOCRSet imports this namespace but uses none of its types.</summary>
    public static class AdvTreePlaceholder { }
}
