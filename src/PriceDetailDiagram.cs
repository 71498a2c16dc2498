/*
 * Paints a per-price trade breakdown table into a rectangle of a Graphics surface, with one row
 * per price level and a scrollable window of rows. After Init supplies the bounds, style and stock
 * data, a caller assigns Data and calls Draw. Draw picks the decimal count, chooses the futures
 * layout for CFFEX or the general layout otherwise, and highlights the selected row. Both layouts
 * rely on InitPara to work out how many rows fit and to clamp the visible window in startIndex and
 * endIndex, which callers may also read or move through the public properties. Index instruments
 * get only the background.
 */
using System.Drawing;
using System.Windows.Forms;

using BRITEZA.RENRILIN.Entity;
using BRITEZA.RENRILIN.AddIn;

namespace BRITEZA.RENRILIN.AddIns
{
    class PriceDetailDiagram
    {
        /// <summary>
        /// Set only by Init and read by Draw and both layouts, so Init must run before the first
        /// Draw.
        /// </summary>
        StockData sd = null;
        Style style = null;
        RectangleF bounds = RectangleF.Empty;

        /// <summary>
        /// Draw casts this to PriceDetailItem_GZQH[] when Exchange is CFFEX and to
        /// PriceDetailItem[] otherwise; a value of any other type leaves only the background drawn.
        /// </summary>
        object data = null;
        /// <summary>
        /// Decimal places used for prices, recomputed at the start of every Draw.
        /// </summary>
        int dec = 2;
        private ExchangeType exchange = ExchangeType.SZ;
        /// <summary>
        /// Largest InnerVolume plus OuterVolume over the whole array, not just the visible rows;
        /// bar widths are scaled against it.
        /// </summary>
        float maxProportion = 0;
        /// <summary>
        /// While true, the next InitPara moves the window and the selection back to the top and
        /// then clears the flag.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Row count of the array drawn last; the layout methods declare a local with the same name
        /// that holds the visible row count instead.
        /// </summary>
        int count = 0;
        /// <summary>
        /// Number of data rows that fit in bounds, computed by InitPara.
        /// </summary>
        private int maxRowNum = 0;
        

        /// <summary>
        /// Selected row as an index into the whole array; it is highlighted only while it lies
        /// between startIndex and endIndex.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// First and last array indices shown, both inclusive; InitPara recomputes or clamps them
        /// on every draw.
        /// </summary>
        private int startIndex = 0;
        private int endIndex = 0;
        public ExchangeType Exchange
        {
            set { exchange = value; }
            get { return exchange; }
        }
        public bool IsFirstLoad
        {
            set { isFirstLoad = value; }
            get { return isFirstLoad; }
        }
        public object Data { set { data = value; } get { return data; } }
        public int Count { get { return count; } }
        public int MaxRowNum { get { return maxRowNum; } }
        public int CurrentIndex { set { currentIndex = value; } get { return currentIndex; } }
        public int StartIndex { set { startIndex = value; } get { return startIndex; } }
        public int EndIndex { set { endIndex = value; } get { return endIndex; } }
        /// <summary>
        /// Only stores its arguments; nothing is drawn until Draw is called.
        /// </summary>
        public void Init(RectangleF bounds, Style style, StockData sd)
        {
            this.style = style;
            this.sd = sd;
            this.bounds = bounds;

        }

        public void Draw(Graphics g)
        {
            g.Clear(style.BackColor);
            style.DrawRectangle(bounds, style.BackColor, g);

            if (null == sd) return;
            StockInfo stockInfo = sd.Get<StockInfo>();
            // Three decimals for funds, warrants, bonds and for stocks when the exchange is SZ;
            // two for everything else.
            if (stockInfo.InstrumentType == InstrumentType.Fund ||
                stockInfo.InstrumentType == InstrumentType.Warrant ||
                stockInfo.InstrumentType == InstrumentType.Bond ||
                (stockInfo.InstrumentType == InstrumentType.Stock && ExchangeType.SZ == exchange))
            {
                dec = 3;
            }
            else
            {
                dec = 2;
            }

            // Index instruments stop here, after the background has been painted.
            if (!stockInfo.IsIndex)
            {
                if (exchange == ExchangeType.CFFEX)
                {
                    PriceDetailItem_GZQH[] priceDetail = data as PriceDetailItem_GZQH[];
                    
                    if (null != priceDetail)
                    {
                        count = priceDetail.Length;
                        InitPara();
                        if (currentIndex >= startIndex && currentIndex <= endIndex)
                        {
                            // The futures layout has no title row, so its header takes the first
                            // row and data row k sits at bounds.Y + 5 + RowHeight * (k + 1), which
                            // this rectangle matches.
                            int startY = currentIndex - startIndex;
                            style.FillRectangle(new RectangleF(bounds.X, bounds.Y + style.RowHeight + 5 + startY * style.RowHeight, bounds.Width, style.RowHeight), Color.Blue, g);
                        }
                        DrawDetail_GZQH(g, priceDetail);
                    }
                }
                else
                {
                    PriceDetailItem[] priceDetail = data as PriceDetailItem[];
                    
                    if (null != priceDetail)
                    {
                        count = priceDetail.Length ;
                        InitPara();
                        // Title row showing the stock id and symbol; it pushes the header and data
                        // rows of DrawDetail down by one row.
                        style.DrawString(string.Format("{0}-{1}", stockInfo.StockId, stockInfo.Symbol), style.TagColor, new RectangleF(bounds.X, bounds.Y + 5, bounds.Width, style.RowHeight), StringAlignment.Center, g);
                        style.DrawHLine(bounds.Y + 5 + style.RowHeight, bounds, style.TagColor, g);
                        if (currentIndex >= startIndex && currentIndex <= endIndex)
                        {
                            // The +1 skips the title row. With RowHeight 20, startIndex 5 and
                            // currentIndex 7, startY is 3 and the bar sits at bounds.Y + 85, the
                            // same place where DrawDetail writes array row 7.
                            int startY = currentIndex - startIndex +1;
                            style.FillRectangle(new RectangleF(bounds.X, bounds.Y + style.RowHeight + 5 + startY * style.RowHeight, bounds.Width, style.RowHeight), Color.Blue, g);
                        }
                        DrawDetail(g, priceDetail);
                    }
                }
            }
            
        }

        /// <summary>
        /// Lays out five fixed-width columns starting 10 px from the left, writes the caption row
        /// under the title, then one line per visible index with price, volume, inner and outer
        /// volumes and a split bar.
        /// </summary>
        private void DrawDetail(Graphics g,PriceDetailItem[] priceDetail)
        {
            int rowHeight = style.RowHeight;
            RectangleF rcPrice = new RectangleF(bounds.X + 10, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rcVol = new RectangleF(bounds.X + 90, bounds.Y + 5 + rowHeight, 120, rowHeight);
            RectangleF rcInner = new RectangleF(bounds.X + 210, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rcOuter = new RectangleF(bounds.X + 290, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rcProportion = new RectangleF(bounds.X + 370, bounds.Y + 5 + rowHeight, 80, rowHeight);


            style.DrawString("价格", style.TagColor, rcPrice, StringAlignment.Near, g);
            style.DrawString("成交量（手）", style.TagColor,rcVol, StringAlignment.Near, g);
            style.DrawString("内盘", style.TagColor, rcInner, StringAlignment.Far, g);
            style.DrawString("外盘", style.TagColor, rcOuter, StringAlignment.Far, g);
            style.DrawString("比例", style.TagColor, rcProportion, StringAlignment.Near, g);

            style.DrawHLine(rcPrice.Y + rowHeight, bounds, style.TagColor, g);

            rcPrice.Y += rowHeight;
            rcVol.Y += rowHeight;
            rcInner.Y += rowHeight;
            rcOuter.Y += rowHeight;
            rcProportion.Y += rowHeight;

            if (null != priceDetail && priceDetail.Length > 0)
            {
                StockInfo stock = sd.Get<StockInfo>();
                // Scans every row to find the scale, so a bar keeps its length while the window
                // scrolls.
                maxProportion = priceDetail[0].InnerVolume + priceDetail[0].OuterVolume;
                for (int i = 1; i < priceDetail.Length; i++)
                {
                    if (maxProportion < priceDetail[i].InnerVolume + priceDetail[i].OuterVolume)
                    {
                        maxProportion = priceDetail[i].InnerVolume + priceDetail[i].OuterVolume;
                    }
                }

                // Visible rows run from startIndex to endIndex inclusive, as set by InitPara
                // during the same Draw.
                int count = endIndex - startIndex + 1;
                for (int i = startIndex; i < startIndex + count; i++)
                {
                    // The price color comes from its difference from the previous close, passed to
                    // GetUpDownColor.
                    style.DrawString(string.Format("{0:F" + dec + "}", priceDetail[i].Price), style.GetUpDownColor(priceDetail[i].Price - stock.PrevClosePx), rcPrice, StringAlignment.Near, g);
                    style.DrawString(string.Format("{0:F2}", priceDetail[i].Volumn), style.VolumeColor,rcVol, StringAlignment.Near, g);
                    style.DrawString(string.Format("{0:F2}", priceDetail[i].InnerVolume), style.DownColor,rcInner, StringAlignment.Far, g);
                    style.DrawString(string.Format("{0:F2}", priceDetail[i].OuterVolume), style.UpColor,rcOuter, StringAlignment.Far, g);

                    // Skips the bars when every row has zero inner and outer volume, which would
                    // otherwise divide by zero.
                    if (maxProportion > 0)
                    {
                        // Inner and outer bars share one 80 px track and sit half a row high,
                        // centred in the row. With inner 30, outer 10 and maxProportion 80, the
                        // inner bar is 30 px and the outer bar starts right after it at 10 px.
                        RectangleF rcInnerProportion = new RectangleF(rcProportion.X, rcProportion.Y + rowHeight / 4, 80 * priceDetail[i].InnerVolume / maxProportion, rcProportion.Height / 2);
                        RectangleF rcOuterProportion = new RectangleF(rcInnerProportion.Right, rcInnerProportion.Y, 80 * priceDetail[i].OuterVolume / maxProportion, rcProportion.Height / 2);
                        style.FillRectangle(rcInnerProportion, style.DownColor, g);
                        style.FillRectangle(rcOuterProportion, style.UpColor, g);
                    }

                    rcPrice.Y += rowHeight;
                    rcVol.Y += rowHeight;
                    rcInner.Y += rowHeight;
                    rcOuter.Y += rowHeight;
                    rcProportion.Y += rowHeight;
                }
            }


        }

        /// <summary>
        /// Futures layout: three columns (price, volume, and a share column holding the split bar
        /// followed by the row's percentage of total volume), with the caption row at the top
        /// because there is no title row.
        /// </summary>
        private void DrawDetail_GZQH(Graphics g, PriceDetailItem_GZQH[] priceDetail)
        {
            float allVolume = 0;
            // Total volume of all rows, not only the visible ones; it is the denominator for each
            // row's percentage.
            for (int i = 0; i < priceDetail.Length; i++) allVolume += priceDetail[i].Volumn;
            int rowHeight = style.RowHeight;
            RectangleF rcPrice = new RectangleF(bounds.X + 10, bounds.Y + 5, 80, rowHeight);
            RectangleF rcVol = new RectangleF(bounds.X + 90, bounds.Y + 5, 80, rowHeight);
            RectangleF rcProportion = new RectangleF(bounds.X + 170, bounds.Y + 5, 200, rowHeight);


            style.DrawString("价格", style.TagColor, rcPrice, StringAlignment.Near, g);
            style.DrawString("成交量", style.TagColor, rcVol, StringAlignment.Far, g);
            style.DrawString("占比", style.TagColor, rcProportion, StringAlignment.Near, g);

            style.DrawHLine(rcPrice.Y + rowHeight, bounds, style.TagColor, g);

            rcPrice.Y += rowHeight;
            rcVol.Y += rowHeight;
            rcProportion.Y += rowHeight;

            if (null != priceDetail && priceDetail.Length > 0)
            {
                StockInfo stock = sd.Get<StockInfo>();
                maxProportion = priceDetail[0].InnerVolume + priceDetail[0].OuterVolume;
                for (int i = 1; i < priceDetail.Length; i++)
                {
                    if (maxProportion < priceDetail[i].InnerVolume + priceDetail[i].OuterVolume)
                    {
                        maxProportion = priceDetail[i].InnerVolume + priceDetail[i].OuterVolume;
                    }
                }

                // Same inclusive startIndex to endIndex window as in DrawDetail.
                int count = endIndex - startIndex + 1;
                for (int i = startIndex; i < startIndex + count; i++)
                {
                    style.DrawString(string.Format("{0:F" + dec + "}", priceDetail[i].Price), style.GetUpDownColor(priceDetail[i].Price - stock.PrevClosePx), rcPrice, StringAlignment.Near, g);
                    style.DrawString(string.Format("{0:F2}", priceDetail[i].Volumn), style.VolumeColor, rcVol, StringAlignment.Far, g);

                    if (maxProportion > 0)
                    {
                        RectangleF rcInnerProportion = new RectangleF(rcProportion.X, rcProportion.Y + rowHeight / 4, 80 * priceDetail[i].InnerVolume / maxProportion, rcProportion.Height / 2);
                        RectangleF rcOuterProportion = new RectangleF(rcInnerProportion.Right, rcInnerProportion.Y, 80 * priceDetail[i].OuterVolume / maxProportion, rcProportion.Height / 2);
                        // The percentage text starts 2 px past the end of the bars, so its
                        // position follows the bar length of each row.
                        RectangleF rcPercent = new RectangleF(rcOuterProportion.Right + 2, rcProportion.Y, 85, rcProportion.Height);
                        style.FillRectangle(rcInnerProportion, style.DownColor, g);
                        style.FillRectangle(rcOuterProportion, style.UpColor, g);
                        // A row with Volumn 50 out of a total of 200 shows 25.00%.
                        style.DrawString(string.Format("{0:F2}%", (priceDetail[i].Volumn / allVolume) * 100), style.DefineColors[0], rcPercent, StringAlignment.Near, g);
                    }
                    rcPrice.Y += rowHeight;
                    rcVol.Y += rowHeight;
                    rcProportion.Y += rowHeight;
                }
            }
        }


    

        /// <summary>
        /// Computes how many rows fit, then fits the startIndex and endIndex window to count so
        /// that it is never past the end and stays a full page whenever the data allows.
        /// </summary>
        private void InitPara()
        {
            // Reserves 5 px plus two rows for the title and caption. A height of 300 with
            // RowHeight 20 gives 255 / 20 = 12.75, truncated to 12.
            maxRowNum = (int)((bounds.Height - 5 - style.RowHeight*2) / style.RowHeight);
            if (IsFirstLoad)
            {
                startIndex = 0;
                currentIndex = 0;
                IsFirstLoad = false;
            }
            // When all rows fit, the window is pinned to the top; with count 0, endIndex becomes
            // -1 and no rows are drawn.
            if (count <= maxRowNum)//数量少于一页
            {
                startIndex = 0;
                endIndex = count - 1;
            }
            else//大于页数
            {
                // Ends the page at startIndex + maxRowNum - 1, or at the last row if that would
                // run past it. With count 30, maxRowNum 12 and startIndex 25, endIndex becomes 29.
                endIndex = startIndex + maxRowNum > count ? count - 1 : startIndex + maxRowNum - 1;
            }
            // A short page is pulled back to a full one ending at endIndex. In the case above,
            // 25..29 holds only 5 rows, so startIndex becomes 29 - 12 + 1 = 18 and rows 18..29 are
            // shown.
            if (endIndex - startIndex + 1 < maxRowNum && count >= maxRowNum)
            {
                startIndex = endIndex - maxRowNum + 1;
            }
        }
    }
}
