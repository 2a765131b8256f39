// Stand-in for Grasshopper's menu controls: the text box and the colour picker that menus hold.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Grasshopper.GUI
{
    /// <summary>A text box in a menu: reports each change of its text and its key presses.</summary>
    public class GH_MenuTextBox
    {
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);

        public GH_MenuTextBox(ToolStripTextBox item) { Item = item; }

        public ToolStripTextBox Item { get; }
        public string Text
        {
            get => Item.Text;
            set => Item.Text = value;
        }
    }

    public class GH_ColourPickerEventArgs : EventArgs
    {
        public GH_ColourPickerEventArgs(Color colour) { Colour = colour; }

        public Color Colour { get; }
    }

    /// <summary>A colour picker control: setting its colour reports the change.</summary>
    public class GH_ColourPicker : Control
    {
        private Color _colour;

        public event Action<GH_ColourPicker, GH_ColourPickerEventArgs> ColourChanged;

        public bool ShowAlphaSlider { get; set; } = true;

        public Color Colour
        {
            get => _colour;
            set
            {
                if (_colour == value) return;
                _colour = value;
                ColourChanged?.Invoke(this, new GH_ColourPickerEventArgs(value));
            }
        }
    }
}
