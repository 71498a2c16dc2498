/*
 * Renders a paged, scrollable tick-by-tick trade list for one security into a fixed rectangle
 * using a Style. Init must run first to supply bounds, style and the StockData. Each Draw then
 * picks its rows from the security: filtered minute data for an index, the Data_GZQH list when
 * Exchange is DCE, and the Data list otherwise. Draw sets Count and calls InitPara, which turns
 * Count, the bounds height and StartIndex into MaxRowNum and EndIndex. It then highlights
 * CurrentIndex if that row is on the page and hands off to DrawIndex, DrawDetail_GZQH or
 * DrawDetail. Callers set StartIndex and CurrentIndex between draws, and OnDataChanged reports the
 * recomputed paging afterwards.
 */
using System;
using System.Collections.Generic;
using BRITEZA.RENRILIN.Entity;
using System.Drawing;
using System.Linq;

namespace BRITEZA.RENRILIN.AddIns
{
    class TradeDetailDiagram
    {
        /// <summary>
        /// Drawing area; the title, header, highlight and rows are all laid out from its X, Y and
        /// Height.
        /// </summary>
        private RectangleF bounds = RectangleF.Empty;
        /// <summary>
        /// Source of StockInfo and, for indexes, the MinuteDataItem array; when it is null, Draw
        /// stops after clearing and drawing the border.
        /// </summary>
        private StockData sd = null;
        private Style style = null;

        private List<TradeDetailItem> data = new List<TradeDetailItem>();
        private List<TradeDetailItem_GZQH> data_GZQH = new List<TradeDetailItem_GZQH>();
        private List<TradeDetailItem_GZQH> data_GZQHSearch = new List<TradeDetailItem_GZQH>();
        bool isSearchMode;
        /// <summary>
        /// Price decimals used by every row painter; Draw resets it to 3 or 2 on each call before
        /// any rows are painted.
        /// </summary>
        private int dec = 2;
        /// <summary>
        /// Decides both the price precision for bonds (3 only on SSE) and whether the DCE row list
        /// and layout are used.
        /// </summary>
        private ExchangeType exchange = ExchangeType.SSE;
        /// <summary>
        /// While true, the next InitPara resets StartIndex and CurrentIndex to 0 and then clears
        /// it, so setting it again restarts scrolling at the top.
        /// </summary>
        private bool isFirstLoad = true;
        int count = 0;        //数据总条数
        /// <summary>
        /// Recomputed by InitPara from the bounds height, and cut down to the row count when all
        /// rows fit.
        /// </summary>
        int maxRowNum;        //控件最多显示行数
        int currentIndex;     //当前滚动所在行
        int startIndex;       //当前页显示起始行
        int endIndex;         //当前页显示结束行

        public ExchangeType Exchange
        {
            get { return exchange; }
            set { exchange = value; }
        }

        public event System.EventHandler OnDataChanged;

        public bool IsFirstLoad
        {
            get { return isFirstLoad; }
            set { isFirstLoad = value; }
        }

        public List<TradeDetailItem> Data
        {
            get { return data; }
            set { data = value; }
        }

        public List<TradeDetailItem_GZQH> Data_GZQH
        {
            get { return data_GZQH; }
            set { data_GZQH = value; }
        }

        public List<TradeDetailItem_GZQH> Data_GZQHSearch
        {
            get { return data_GZQHSearch; }
            set { data_GZQHSearch = value; }
        }

        public bool IsSearchMode
        {
            get { return isSearchMode; }
            set { isSearchMode = value; }
        }

        /// <summary>
        /// Written only by Draw, from the length of the row source chosen there.
        /// </summary>
        public int Count
        {
            get { return count; }
        }

        public int MaxRowNum
        {
            get { return maxRowNum; }
        }

        public int CurrentIndex
        {
            get { return currentIndex; }
            set { currentIndex = value; }
        }

        public int StartIndex
        {
            get { return startIndex; }
            set { startIndex = value; }
        }

        public int EndIndex
        {
            get { return endIndex; }
            set { endIndex = value; }
        }

        /// <summary>
        /// Must be called before Draw, which uses style without checking it; bounds is taken as
        /// given and also sets the page size.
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

            style.DrawRectangle(bounds, style.ForeColor, g);

            if (null == sd) return;
            var si = sd.Get<StockInfo>();
            // Because && binds tighter than ||, the SSE check limits only bonds; funds, ETFs and
            // LOFs get 3 decimals on any exchange.
            if (si.InstrumentType == InstrumentType.Fund || si.InstrumentType == InstrumentType.ETF || si.InstrumentType == InstrumentType.LOF
                || si.InstrumentType == InstrumentType.Bond && exchange == ExchangeType.SSE)
            {
                dec = 3;
            }
            else
            {
                dec = 2;
            }
            if (si.IsIndex)
            {
                // Only minute items with both a positive price and a positive volume count as
                // rows; DrawIndex repeats the same filter so its indices match Count.
                var data = sd.Get<MinuteDataItem[]>();
                if (null != data)
                {
                    var md = Array.FindAll(data, (mi) =>
                    {
                        return mi.LastPx > 0 && mi.Volume > 0;
                    });

                    count = md.Length;
                    // InitPara works from Count and the bounds height: with Height 300 and
                    // RowHeight 20, (300 - 5 - 40) / 20 truncates to 12 rows per page, the two
                    // subtracted rows being the title and the column header.
                    InitPara();

                    style.DrawString(string.Format("{0}-{1}", si.StockId, si.Symbol),
                        style.TagColor, new RectangleF(bounds.X, bounds.Y + 5, bounds.Width, style.RowHeight),
                        StringAlignment.Center, g);
                    style.DrawHLine(bounds.Y + 5 + style.RowHeight, bounds, style.TagColor, g);

                    #region 画当前滚动所在行底色
                    // The highlight is filled before the text so the rows paint over it, and only
                    // when CurrentIndex falls in StartIndex..EndIndex; with no rows EndIndex is -1
                    // and nothing is filled.
                    if (this.currentIndex >= startIndex && this.currentIndex <= endIndex)
                    {
                        // The +1 skips the column header: with StartIndex 18, CurrentIndex 20 and
                        // RowHeight 20, curRow is 3 and the bar starts 20 + 5 + 60 = 85 below
                        // bounds.Y, which is the third data row after a header that ends at 45.
                        int curRow = currentIndex - startIndex + 1;
                        style.FillRectangle(new RectangleF(bounds.X, bounds.Y + style.RowHeight + 5 + curRow * style.RowHeight, bounds.Width, style.RowHeight), Color.Blue, g);
                    }
                    #endregion

                    DrawIndex(g, si, data);
                }
            }
            else
            {
                // The DCE layout sits lower than the others: its separator and highlight use an
                // offset of 8 and its header and rows use 10, where the other layouts use 5.
                if (exchange == ExchangeType.DCE)
                {
                    var data = data_GZQH.ToArray();
                    if (data != null && data.Length > 0)
                    {
                        count = data.Length;
                        InitPara();
                        style.DrawString(string.Format("{0}-{1}", si.StockId, si.Symbol),
                            style.TagColor, new RectangleF(bounds.X, bounds.Y + 5, bounds.Width, style.RowHeight),
                            StringAlignment.Near, g);
                        style.DrawHLine(bounds.Y + 8 + style.RowHeight, bounds, style.TagColor, g);

                        #region 画当前滚动所在行底色
                        if (this.currentIndex >= startIndex && this.currentIndex <= endIndex)
                        {
                            int curRow = currentIndex - startIndex + 1;
                            style.FillRectangle(new RectangleF(bounds.X, bounds.Y + style.RowHeight + 8 + curRow * style.RowHeight, bounds.Width, style.RowHeight), Color.Blue, g);
                        }
                        #endregion

                        DrawDetail_GZQH(g, si, data);
                    }
                    else
                    {
                        // With no DCE rows the title shows only the StockId and the column header
                        // is still drawn, but Count and the paging fields keep their previous
                        // values.
                        style.DrawString(string.Format("{0}", si.StockId),
                        style.TagColor, new RectangleF(bounds.X, bounds.Y + 5, bounds.Width, style.RowHeight),
                        StringAlignment.Near, g);
                        style.DrawHLine(bounds.Y + 8 + style.RowHeight, bounds, style.TagColor, g);

                        int rowHeight = style.RowHeight;
                        float width = g.MeasureString("00:00:00", style.DefaultFont).Width;
                        RectangleF rect1 = new RectangleF(bounds.X + 10, bounds.Y + 10 + rowHeight, width, rowHeight);
                        RectangleF rect2 = new RectangleF(rect1.Right + 5, bounds.Y + 10 + rowHeight, 80, rowHeight);
                        RectangleF rect3 = new RectangleF(rect2.Right + 5, bounds.Y + 10 + rowHeight, 80, rowHeight);
                        RectangleF rect4 = new RectangleF(rect3.Right + 5, bounds.Y + 10 + rowHeight, 120, rowHeight);
                        RectangleF rect5 = new RectangleF(rect4.Right + 5, bounds.Y + 10 + rowHeight, 120, rowHeight);
                        style.DrawString("时间", style.TagColor, rect1, StringAlignment.Far, g);
                        style.DrawString("成交价", style.TagColor, rect2, StringAlignment.Center, g);
                        style.DrawString("现手", style.TagColor, rect3, StringAlignment.Center, g);
                        style.DrawString("增仓", style.TagColor, rect4, StringAlignment.Center, g);
                        style.DrawString("买卖性质", style.TagColor, rect5, StringAlignment.Far, g);
                        style.DrawHLine(rect1.Y + rowHeight, bounds, style.TagColor, g);
                    }
                }
                else
                {
                    // A non-DCE security with an empty Data list gets only the border, and the
                    // paging fields are left as they were.
                    var data = this.data.ToArray();
                    if (data != null && data.Length > 0)
                    {
                        count = data.Length;
                        InitPara();
                        style.DrawString(string.Format("{0}-{1}", si.StockId, si.Symbol),
                            style.TagColor, new RectangleF(bounds.X, bounds.Y + 5, bounds.Width, style.RowHeight),
                            StringAlignment.Center, g);
                        style.DrawHLine(bounds.Y + 5 + style.RowHeight, bounds, style.TagColor, g);

                        #region 画当前滚动所在行底色
                        if (this.currentIndex >= startIndex && this.currentIndex <= endIndex)
                        {
                            int curRow = currentIndex - startIndex + 1;
                            style.FillRectangle(new RectangleF(bounds.X, bounds.Y + style.RowHeight + 5 + curRow * style.RowHeight, bounds.Width, style.RowHeight), Color.Blue, g);
                        }
                        #endregion

                        DrawDetail(g, si, data);
                    }
                }
            }

            // Raised on every Draw that has a security, also when there are no rows, so
            // listeners can re-read Count, StartIndex and EndIndex.
            if (null != OnDataChanged)
            {
                OnDataChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Paints the column header and one page of rows from the data field; rows
        /// StartIndex..StartIndex+MaxRowNum-1 must exist, which InitPara arranges from the Count
        /// that Draw took from this same list.
        /// </summary>
        private void DrawDetail(Graphics g, StockInfo si, TradeDetailItem[] tradeDetail)
        {
            int rowHeight = style.RowHeight;
            // The time column is as wide as "00:00:00" in the default font; the other columns
            // follow at fixed widths of 80, 80, 120 and 120 with 5-pixel gaps.
            float width = g.MeasureString("00:00:00", style.DefaultFont).Width;
            RectangleF rect1 = new RectangleF(bounds.X + 10, bounds.Y + 5 + rowHeight, width, rowHeight);
            RectangleF rect2 = new RectangleF(rect1.Right + 5, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rect3 = new RectangleF(rect2.Right + 5, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rect4 = new RectangleF(rect3.Right + 5, bounds.Y + 5 + rowHeight, 120, rowHeight);
            RectangleF rect5 = new RectangleF(rect4.Right + 5, bounds.Y + 5 + rowHeight, 120, rowHeight);
            style.DrawString("时间", style.TagColor, rect1, StringAlignment.Far, g);
            style.DrawString("价格", style.TagColor, rect2, StringAlignment.Center, g);
            style.DrawString("多空", style.TagColor, rect3, StringAlignment.Center, g);
            style.DrawString("成交量(手)", style.TagColor, rect4, StringAlignment.Center, g);
            style.DrawString("成交额(元)", style.TagColor, rect5, StringAlignment.Far, g);
            style.DrawHLine(rect1.Y + rowHeight, bounds, style.TagColor, g);

            //转换横坐标起始位置
            rect1.Y += rowHeight;
            rect2.Y += rowHeight;
            rect3.Y += rowHeight;
            rect4.Y += rowHeight;
            rect5.Y += rowHeight;

            //将数据拆分成页
            List<TradeDetailItem> dataOfPage = data.GetRange(startIndex, maxRowNum);

            //在每一行的时间前面显示已出现的笔数
            int lastTime = data[0].TradeTime;
            // A time cell shows the time only when it changes, and a repeated time shows a running
            // count instead: for times 93000, 93000, 93001 the page reads 09:30:00, 2, 09:30:01.
            int TimesNum = 1;
            // Counts rows 0 to StartIndex-1, so the first page row continues the run of equal
            // times that ends just above the page.
            for (int j = 1; j < startIndex; j++)
            {
                if (data[j].TradeTime == lastTime)
                    TimesNum++;
                else
                {
                    lastTime = data[j].TradeTime;
                    TimesNum = 1;
                }

            }

            // The first row of the whole list always shows its time, since nothing comes before it
            // to compare against.
            for (int i = 0; i < maxRowNum; i++)
            {
                //显示时间及时间前面的数
                if (startIndex == 0 && i == 0)
                    style.DrawString(string.Format("{0:0#:##:##}", dataOfPage[i].TradeTime), style.TagColor, rect1, g);
                else
                {
                    if (lastTime != dataOfPage[i].TradeTime)
                    {
                        lastTime = dataOfPage[i].TradeTime;
                        TimesNum = 1;
                        style.DrawString(string.Format("{0:0#:##:##}", dataOfPage[i].TradeTime), style.TagColor, rect1, g);
                    }
                    else
                    {
                        TimesNum++;
                        style.DrawString(TimesNum.ToString(), style.TagColor, rect1, StringAlignment.Far, g);
                    }
                }

                //显示其他数据
                style.DrawString(string.Format("{0:F" + dec + "}", dataOfPage[i].TradePrice), style.GetUpDownColor(dataOfPage[i].TradePrice - si.PrevClosePx), rect2, StringAlignment.Center, g);
                #region 将 1 改为 "多方"、 将 -1 改为 "空方"、将 0 改为 "平盘"
                // TradeType is read as a sign: -1 and 1 get their own labels, any other value gets
                // the level label, and GetUpDownColor colours the cell by that same value.
                string text = string.Empty;
                if (dataOfPage[i].TradeType == -1)
                    text = "空方";
                else if (dataOfPage[i].TradeType == 1)
                    text = "多方";
                else
                    text = "平盘";
                #endregion
                style.DrawString(text, style.GetUpDownColor(dataOfPage[i].TradeType), rect3, StringAlignment.Center, g);
                style.DrawString(string.Format("{0:F2}", dataOfPage[i].TradeQty), style.VolumeColor, rect4, StringAlignment.Far, g);
                // Turnover is quantity times price times 100, computed in float; a quantity of
                // 12.5 at 10.20 gives 12750, shown with the security's own Decimals rather than
                // dec.
                float f = dataOfPage[i].TradeQty * dataOfPage[i].TradePrice * 100;
                style.DrawString(string.Format("{0:F" + si.Decimals + "}", f), style.OtherColor, rect5, StringAlignment.Far, g);

                rect1.Y += rowHeight;
                rect2.Y += rowHeight;
                rect3.Y += rowHeight;
                rect4.Y += rowHeight;
                rect5.Y += rowHeight;
            }
        }

        /// <summary>
        /// Uses the same paging and repeated-time counting as DrawDetail, applied to data_GZQH,
        /// with columns for price, TradeQty, NewQty and a trade-type label.
        /// </summary>
        private void DrawDetail_GZQH(Graphics g, StockInfo si, TradeDetailItem_GZQH[] tradeDetail)
        {
            int rowHeight = style.RowHeight;
            float width = g.MeasureString("00:00:00", style.DefaultFont).Width;
            RectangleF rect1 = new RectangleF(bounds.X + 10, bounds.Y + 10 + rowHeight, width, rowHeight);
            RectangleF rect2 = new RectangleF(rect1.Right + 5, bounds.Y + 10 + rowHeight, 80, rowHeight);
            RectangleF rect3 = new RectangleF(rect2.Right + 5, bounds.Y + 10 + rowHeight, 80, rowHeight);
            RectangleF rect4 = new RectangleF(rect3.Right + 5, bounds.Y + 10 + rowHeight, 120, rowHeight);
            RectangleF rect5 = new RectangleF(rect4.Right + 5, bounds.Y + 10 + rowHeight, 120, rowHeight);
            style.DrawString("时间", style.TagColor, rect1, StringAlignment.Far, g);
            style.DrawString("成交价", style.TagColor, rect2, StringAlignment.Center, g);
            style.DrawString("现手", style.TagColor, rect3, StringAlignment.Far, g);
            style.DrawString("增仓", style.TagColor, rect4, StringAlignment.Far, g);
            style.DrawString("买卖性质", style.TagColor, rect5, StringAlignment.Far, g);
            style.DrawHLine(rect1.Y + rowHeight, bounds, style.TagColor, g);


            rect1.Y += rowHeight;
            rect2.Y += rowHeight;
            rect3.Y += rowHeight;
            rect4.Y += rowHeight;
            rect5.Y += rowHeight;

            //将数据拆分成页
            List<TradeDetailItem_GZQH> dataOfPage = data_GZQH.GetRange(startIndex, maxRowNum);

            // Seeds the run with row 0 and walks the rows above the page, so a page that starts
            // partway through a run of equal times continues its count.
            int lastTime = data_GZQH[0].TradeTime;
            int TimesNum = 1;
            for (int j = 1; j < startIndex; j++)
            {
                if (data_GZQH[j].TradeTime == lastTime)
                    TimesNum++;
                else
                {
                    lastTime = data_GZQH[j].TradeTime;
                    TimesNum = 1;
                }

            }

            for (int i = 0; i < maxRowNum; i++)
            {
                //显示时间及时间前面的数
                if (startIndex == 0 && i == 0)
                    style.DrawString(string.Format("{0:0#:##:##}", dataOfPage[i].TradeTime), style.TagColor, rect1, g);
                else
                {
                    if (lastTime != dataOfPage[i].TradeTime)
                    {
                        lastTime = dataOfPage[i].TradeTime;
                        TimesNum = 1;
                        style.DrawString(string.Format("{0:0#:##:##}", dataOfPage[i].TradeTime), style.TagColor, rect1, g);
                    }
                    else
                    {
                        TimesNum++;
                        style.DrawString(TimesNum.ToString(), style.TagColor, rect1, StringAlignment.Far, g);
                    }
                }

                // Codes 1 to 8 each get a label and their own Style colour; any other code shows
                // "--" in DefineColors[0].
                switch (dataOfPage[i].TradeType)
                {
                    case 1:
                        style.DrawString("双开", style.DoubleOpenColor, rect5, StringAlignment.Center, g);
                        break;
                    case 2:
                        style.DrawString("双平", style.DoubleCloseColor, rect5, StringAlignment.Center, g);
                        break;
                    case 3:
                        style.DrawString("多开", style.BullOpenColor, rect5, StringAlignment.Center, g);
                        break;
                    case 4:
                        style.DrawString("空开", style.BearOpenColor, rect5, StringAlignment.Center, g);
                        break;
                    case 5:
                        style.DrawString("多平", style.BullCloseColor, rect5, StringAlignment.Center, g);
                        break;
                    case 6:
                        style.DrawString("空平", style.BearCloseColor, rect5, StringAlignment.Center, g);
                        break;
                    case 7:
                        style.DrawString("多换", style.BullChangeColor, rect5, StringAlignment.Center, g);
                        break;
                    case 8:
                        style.DrawString("空换", style.BearChangeColor, rect5, StringAlignment.Center, g);
                        break;
                    default:
                        style.DrawString("--", style.DefineColors[0], rect5, StringAlignment.Center, g);
                        break;
                }
                style.DrawString(string.Format("{0:F" + dec + "}", dataOfPage[i].TradePrice), style.GetUpDownColor(dataOfPage[i].TradePrice - si.PrevClosePx), rect2, StringAlignment.Center, g);
                // Quantities print as whole numbers (F0), unlike the two decimals used in
                // DrawDetail.
                style.DrawString(string.Format("{0:F0}", dataOfPage[i].TradeQty), style.VolumeColor, rect3, StringAlignment.Far, g);
                style.DrawString(string.Format("{0:F0}", dataOfPage[i].NewQty), style.VolumeColor, rect4, StringAlignment.Far, g);

                rect1.Y += rowHeight;
                rect2.Y += rowHeight;
                rect3.Y += rowHeight;
                rect4.Y += rowHeight;
                rect5.Y += rowHeight;
            }
        }

        /// <summary>
        /// Zero-pads the value to six digits and splits it from the right into hh:mm:ss, so 93005
        /// becomes 09:30:05; a value with more than six digits loses its leading digits from the
        /// hour.
        /// </summary>
        private string ConvertTime(int time)
        {
            string t = string.Format("{0:D6}", time);
            string sec = t.Substring(t.Length - 2, 2);
            string min = t.Substring(t.Length - 4, 2);
            string hour = t.Substring(t.Length - 6, 2);
            return string.Format("{0}:{1}:{2}", hour, min, sec);
        }

        /// <summary>
        /// Paints index minute rows StartIndex..EndIndex of the filtered minute array; it loops to
        /// EndIndex directly, so a short page draws only the rows that exist.
        /// </summary>
        private void DrawIndex(Graphics g, StockInfo si, MinuteDataItem[] minuteData)
        {
            int rowHeight = style.RowHeight;
            float width = g.MeasureString("00:00:00", style.DefaultFont).Width;
            RectangleF rect1 = new RectangleF(bounds.X + 10, bounds.Y + 5 + rowHeight, width, rowHeight);
            RectangleF rect2 = new RectangleF(rect1.Right + 5, bounds.Y + 5 + rowHeight, 80, rowHeight);
            RectangleF rect3 = new RectangleF(rect2.Right + 5, bounds.Y + 5 + rowHeight, 120, rowHeight);
            RectangleF rect4 = new RectangleF(rect3.Right + 5, bounds.Y + 5 + rowHeight, 140, rowHeight);
            style.DrawString("时间", style.TagColor, rect1, StringAlignment.Far, g);
            style.DrawString("价格", style.TagColor, rect2, StringAlignment.Center, g);
            style.DrawString("成交量(手)", style.TagColor, rect3, StringAlignment.Center, g);
            style.DrawString("成交额(百万元)", style.TagColor, rect4, StringAlignment.Center, g);
            style.DrawHLine(rect1.Y + rowHeight, bounds, style.TagColor, g);

            //转换横坐标起始位置
            rect1.Y += rowHeight;
            rect2.Y += rowHeight;
            rect3.Y += rowHeight;
            rect4.Y += rowHeight;

            //筛选出期望的数据
            MinuteDataItem[] data = Array.FindAll(minuteData, (mi) =>
            {
                // This filter must match the one in Draw, or Count and EndIndex would refer to
                // different rows than the ones read here.
                return mi.LastPx > 0 && mi.Volume > 0;
            });
            //将数据拆分成页
            int lineNum = endIndex - startIndex + 1;
            for (int i = startIndex; i < startIndex + lineNum; i++)
            {
                // TimeStamp is formatted as hh:mm through digit placeholders, so 930 prints as
                // 09:30.
                style.DrawString(string.Format("{0:0#:##}", data[i].TimeStamp), style.TagColor, rect1, StringAlignment.Far, g);
                style.DrawString(string.Format("{0:F" + dec + "}", data[i].LastPx), style.GetUpDownColor(data[i].LastPx - si.PrevClosePx), rect2, StringAlignment.Center, g);
                style.DrawString(string.Format("{0:F0}", data[i].Volume), style.VolumeColor, rect3, StringAlignment.Center, g);
                // Amount is divided by 1,000,000 to match the million-yuan header and is printed
                // with the security's Decimals.
                style.DrawString(string.Format("{0:F" + si.Decimals + "}", data[i].Amount / 1000000), style.OtherColor, rect4, StringAlignment.Center, g);

                rect1.Y += rowHeight;
                rect2.Y += rowHeight;
                rect3.Y += rowHeight;
                rect4.Y += rowHeight;
            }
        }

        #region get行数，是否需要分页

        /// <summary>
        /// 计算分页信息
        /// </summary>
        private void InitPara()
        {
            //每页最大行数
            maxRowNum = (int)((bounds.Height - 5 - style.RowHeight * 2) / style.RowHeight);

            //首次加载时，将当前滚动行数重置
            if (IsFirstLoad)
            {
                // This runs before the page is fixed, so a first load always starts at the top;
                // the flag is cleared here so later draws keep the caller's StartIndex.
                startIndex = 0;
                currentIndex = 0;
                IsFirstLoad = false;
            }

            // When all rows fit, the page shrinks to Count rows from 0, and Count 0 gives EndIndex
            // -1 and no rows. Otherwise EndIndex is capped at the last row, and if that leaves a
            // short page StartIndex is pulled back so the page stays full: with Count 30, 12 rows
            // per page and StartIndex 25, EndIndex becomes 29 and StartIndex 18.
            if (count <= maxRowNum)
            {
                startIndex = 0;
                maxRowNum = count;
                endIndex = count - 1;
            }
            else
                endIndex = startIndex + maxRowNum > count ? count - 1 : startIndex + maxRowNum - 1;

            //下滚页面到头时，要发生始末行同时滚动
            if (endIndex - startIndex + 1 < maxRowNum && count >= maxRowNum)
                startIndex = endIndex - maxRowNum + 1;
        }
        #endregion
    }
}
