/*
 * Draws a volume breakdown of eight futures trade types for one TradeSummary inside a given
 * rectangle. Each row shows the type label and its volume. When the total volume is positive, the
 * row also gets a bar scaled against the largest of the eight volumes and that volume's share of
 * the total. Summary must be set before Draw; Visible and StockCode are kept for callers and are
 * not read while drawing.
 */
using System;
using System.Drawing;
using BRITEZA.RENRILIN.Entity;

namespace BRITEZA.RENRILIN.AddIns
{
    public class TradeSummaryView
    {
        private TradeSummary summary;
        public bool Visible = true;
        private StockCode stockCode = new StockCode(ExchangeType.SSE, "600000");

        public TradeSummary Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        public StockCode StockCode
        {
            get
            {
                return stockCode;
            }
            set
            {
                if (!stockCode.Equals(value))
                {
                    stockCode = value;
                }
            }
        }

        public void Draw(Graphics g, RectangleF bounds, Style style)
        {
            style.DrawRectangle(bounds, style.ForeColor, g);

            int rowHeight = style.RowHeight;
            RectangleF rect1 = new RectangleF(bounds.X + 10, bounds.Y + 5, 80, rowHeight);
            RectangleF rect2 = new RectangleF(bounds.X + 90, bounds.Y + 5, 80, rowHeight);
            RectangleF rect3 = new RectangleF(bounds.X + 170, bounds.Y + 5, 200, rowHeight);

            float totalVol = summary.TotalTradeVol;
            #region 显示多开、空开、多换、空换、空平、多平、双开、双平
            string[] typeNames = { "多开", "空开", "多换", "空换", "空平", "多平", "双开", "双平" };
            Color[] colors = { style.BullOpenColor, style.BearOpenColor, style.BullChangeColor, style.BearChangeColor, style.BearCloseColor, style.BullCloseColor, style.DoubleOpenColor, style.DoubleCloseColor };
            // Bar colour depends on the side: bull entries use UpColor, bear entries use
            // KDownColor, and the two double entries use DefineColors[0]. All four arrays share
            // the same index order.
            Color[] sideColor = { style.UpColor, style.KDownColor, style.UpColor, style.KDownColor, style.UpColor, style.KDownColor, style.DefineColors[0], style.DefineColors[0] };
            float[] value = { summary.BullOpenVol, summary.BearOpenVol, summary.BullChangeVol, summary.BearChangeVol, summary.BearCloseVol, summary.BullCloseVol, summary.DoubleOpenVol, summary.DoubleCloseVol };
            // The largest of the eight volumes sets the full bar length.
            float maxValue = value[0];
            for (int i = 1; i < 8; ++i)
            {
                maxValue = Math.Max(maxValue, value[i]);
            }
            for (int i = 0; i < 8; ++i)
            {
                style.DrawString(typeNames[i], colors[i], rect1, StringAlignment.Near, g);
                style.DrawString(string.Format("{0:F2}", value[i]), Color.Yellow, rect2, StringAlignment.Far, g);
                if (totalVol > 0)
                {
                    float percent = value[i] / maxValue;
                    // A value equal to maxValue draws an 80-pixel bar; with maxValue 400, a volume
                    // of 100 gives 0.25 and a 20-pixel bar, half a row tall and a quarter row
                    // down.
                    RectangleF rect4 = new RectangleF(rect3.X, rect3.Y + rowHeight / 4, 80 * percent, rect3.Height / 2);
                    style.FillRectangle(rect4, sideColor[i], g);
                    rect4 = new RectangleF(rect3.X + rect4.Width + 3, rect3.Y, rect3.Width - rect4.Width - 3, rect3.Height);
                    // The percentage text starts 3 pixels after the bar: 100 out of a total of
                    // 1000 prints 10.00%.
                    style.DrawString(string.Format("{0:F2}%", value[i] / totalVol * 100), style.DefineColors[0], rect4, StringAlignment.Near, g);
                }
                rect1.Y += rowHeight;
                rect2.Y += rowHeight;
                rect3.Y += rowHeight;
            }
            #endregion
        }
    }
}
