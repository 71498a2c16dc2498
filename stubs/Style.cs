// Stand-in for the client's theme (BRITEZA.RENRILIN.Entity.Style): its colours and the GDI+ drawing
// helpers that the add-ins call. Dark like the client's "Black" skin; rises are red and falls green.
using System.Drawing;

namespace BRITEZA.RENRILIN.Entity
{
    public class Style
    {
        public Color BackColor = Color.Black;
        public Color ForeColor = Color.Gray;
        public Color TagColor = Color.Silver;
        public Color VolumeColor = Color.Yellow;
        public Color OtherColor = Color.Cyan;
        public Color UpColor = Color.Red;
        public Color DownColor = Color.Lime;
        public Color KDownColor = Color.DeepSkyBlue;
        public Color BullOpenColor = Color.Red;
        public Color BearOpenColor = Color.Lime;
        public Color BullCloseColor = Color.Salmon;
        public Color BearCloseColor = Color.PaleGreen;
        public Color BullChangeColor = Color.Orange;
        public Color BearChangeColor = Color.Turquoise;
        public Color DoubleOpenColor = Color.Magenta;
        public Color DoubleCloseColor = Color.DodgerBlue;
        public Color[] DefineColors = { Color.White };
        public int RowHeight = 20;
        public Font DefaultFont = new Font("WenQuanYi Micro Hei", 9f);

        public Color GetUpDownColor(double change)
        {
            return change > 0 ? UpColor : change < 0 ? DownColor : DefineColors[0];
        }

        public void DrawString(string text, Color color, RectangleF rect, Graphics g)
        {
            DrawString(text, color, rect, StringAlignment.Near, g);
        }

        public virtual void DrawString(string text, Color color, RectangleF rect, StringAlignment alignment, Graphics g)
        {
            using (Brush brush = new SolidBrush(color))
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            {
                format.Alignment = alignment;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(text, DefaultFont, brush, rect, format);
            }
        }

        public void DrawRectangle(RectangleF rect, Color color, Graphics g)
        {
            using (Pen pen = new Pen(color))
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
        }

        public virtual void FillRectangle(RectangleF rect, Color color, Graphics g)
        {
            using (Brush brush = new SolidBrush(color))
                g.FillRectangle(brush, rect);
        }

        public void DrawHLine(float y, RectangleF bounds, Color color, Graphics g)
        {
            using (Pen pen = new Pen(color))
                g.DrawLine(pen, bounds.Left, y, bounds.Right, y);
        }
    }
}
