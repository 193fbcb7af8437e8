// Stand-in for the DevExpress ColorEdit (not the real control): a colour swatch that opens the colour dialog on click.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class ColorEdit : Control
    {
        public ColorEdit()
        {
            Size = new Size(121, 20);
            Click += (s, e) =>
            {
                using (var dialog = new ColorDialog { Color = Color })
                    if (dialog.ShowDialog() == DialogResult.OK)
                        Color = dialog.Color;
            };
        }

        public event EventHandler ColorChanged;

        public Color Color
        {
            get => BackColor;
            set
            {
                if (BackColor == value)
                    return;
                BackColor = value;
                ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
