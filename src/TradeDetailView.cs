/*
 * Keeps one security's trade list in a TradeDetailDiagram and paints it. A new code arrives
 * through SetStock, which empties the diagram's lists and calls Request. The 90017 reply comes
 * back through OnResponsed, which checks it against the current code and bounds its count before
 * loading the list for that exchange. StockQuote and Style have to be set first: Request calls
 * stockQuote without a check, and OnDraw paints nothing of its own while style is null. The scroll
 * bar and the diagram's StartIndex are kept in step by diagram_OnDataChanged and
 * vScrollBarTrade_Scroll.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BRITEZA.RENRILIN.Client.Common;
using BRITEZA.RENRILIN.Entity;
using BRITEZA.RENRILIN.Entity.Interface;
using BRITEZA.RENRILIN.MVC.EventBroker;
using BRITEZA.RENRILIN.Controls;
using BRITEZA.RENRILIN.IoC;
using BRITEZA.RENRILIN.AddIn;
namespace BRITEZA.RENRILIN.AddIns
{
    /// <summary>
    /// Starts TradeDetailDiagram: asks for one security's trades and shows them as a paged list.
    /// </summary>
    [AddInPart("F1成交明细", "行情", "DORREVEL", "1.0", "", "成交明细")]
    public class TradeDetailView : JChart
    {
        private TradeDetailDiagram diagram = new TradeDetailDiagram();
        /// <summary>
        /// Starts as SH 600000, so a SetStock for that same code does nothing.
        /// </summary>
        private StockCode stockCode = new StockCode(ExchangeType.SH, "600000");
        private DevExpress.XtraEditors.VScrollBar vScrollBarTrade = new DevExpress.XtraEditors.VScrollBar();
        private IStockQuote stockQuote;
        private Style style;

        public TradeDetailView()
        {
            this.vScrollBarTrade.Dock = System.Windows.Forms.DockStyle.Right;
            // With LargeChange 1, a WinForms scroll bar can be scrolled up to Maximum itself,
            // since its top user value is Maximum - LargeChange + 1. So Maximum can simply be the
            // hidden row count set in diagram_OnDataChanged.
            this.vScrollBarTrade.LargeChange = 1;
            this.vScrollBarTrade.Visible = false;
            this.vScrollBarTrade.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBarTrade_Scroll);
            this.diagram.OnDataChanged += new EventHandler(this.diagram_OnDataChanged);
            this.Controls.Add(this.vScrollBarTrade);
            this.Size = new System.Drawing.Size(520, 500);
        }

        #region 属性
        [Dependency]
        public IStockQuote StockQuote {
            set { stockQuote = value; }
        }
        [Dependency]
        public Style Style {
            set { style = value; }
        }

        [LinkageEventSubscription("设置证券代码")]
        public void SetStock(object sender, DataEventArgs<StockCode> e) {
            if (!stockCode.Equals(e.Data)) {
                this.stockCode = e.Data;
                diagram.Exchange = this.stockCode.Exchange;
                // Both lists are emptied because a reply fills only the one for its exchange, and
                // the other must not keep the previous security's trades.
                diagram.Data = new List<TradeDetailItem>();
                diagram.Data_GZQH = new List<TradeDetailItem_GZQH>();
                diagram.IsFirstLoad = true;
                // Request returns at once while the view is hidden; OnVisibleChanged sends it
                // again once the view shows.
                this.Request();
                Draw();
            }
        }
        #endregion

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Requesting on each show makes up for the requests that Request skipped while hidden.
            if (this.Visible) {
                Request();
            }
        }

        protected override void OnDraw(Graphics g, RectangleF bounds) {
            base.OnDraw(g, bounds);
            if (style == null)
                return;
            // StockDA.Get gives null for a code that is not in the stock list, and that null is
            // passed on to Init as it is.
            diagram.Init(bounds, style, StockDA.Get(stockCode));
            diagram.Draw(g);
        }

        /// <summary>
        /// Does nothing while hidden or when no StockData exists for the code. Index securities
        /// request minute data; others send 90017 with the exchange byte and the id as 12 bytes.
        /// </summary>
        private void Request() {
            if (!Visible) return;
            StockData stockData = StockDA.Get(stockCode);
            if (stockData == null) return;
            // An index gets no 90017; its minute data is requested instead, and
            // OnMinuteDataResponsed only repaints.
            if (stockData.Get<StockInfo>().IsIndex) {
                stockQuote.RequestMinuteData(stockCode.Exchange, stockCode.StockId, 0);
            } else {
                using (MemoryStream ms = new MemoryStream()) {
                    ms.WriteByte((byte)stockCode.Exchange);
                    // The id is encoded as UTF-16, so 12 bytes hold 6 characters: "600000" fills
                    // them exactly, while shorter ids are zero-padded and longer ones cut.
                    // OnResponsed reads the same 13 bytes back from the start of the reply.
                    ms.Write(UnicodeUtility.GetBytes(stockCode.StockId, 12), 0, 12);
                    stockQuote.Request(90017, ms.ToArray());
                }
            }
        }

        [EventSubscription("topic://BRITEZA.RENRILIN.Interface/StockQuote/Responsed")]
        public void OnResponsed(object sender, ResponseEventArgs<ResponseData> e) {
            ResponseData data = e.Data;
            // Replies to every command come through this one event, so anything but 90017 is left
            // alone.
            if (data.Command != 90017) return;
            // An unusable reply clears both lists and repaints without reading the body.
            if (!data.Usable) {
                diagram.Data = new List<TradeDetailItem>();
                diagram.Data_GZQH = new List<TradeDetailItem_GZQH>();
                Draw();
                return;
            }
            int offset = 0;
            ExchangeType exchange = (ExchangeType)data.Body[offset];
            offset += 1;
            // The 6 decoded characters may end in '\0' padding; Equals(exchange, stockId) trims it
            // before comparing.
            string stockId = Encoding.Unicode.GetString(data.Body, offset, 12);
            offset += 12;
            // A reply for a code that SetStock has since replaced is dropped.
            if (this.stockCode.Equals(exchange, stockId)) {
                // The count is read unsigned and bounded by the remaining bytes, as PriceView
                // bounds its 20007 count.
                uint rawCount = BitConverter.ToUInt32(data.Body, offset);
                offset += 4;
                Type itemType = exchange == ExchangeType.DCE ? typeof(TradeDetailItem_GZQH) : typeof(TradeDetailItem);
                // With the 1-byte packed layouts, a TradeDetailItem is 16 bytes and a
                // TradeDetailItem_GZQH is 20. Take a body of 13 + 4 + 48 bytes: (65 - 17) / 16 =
                // 3, so a count up to 3 is read, while a count of 4 drops the whole reply and
                // leaves the lists unchanged.
                if (rawCount > (data.Body.Length - offset) / Marshal.SizeOf(itemType)) {
                    return;
                }
                // This cannot overflow, as rawCount is at most the body length.
                int count = Convert.ToInt32(rawCount);
                // A DCE reply replaces only Data_GZQH, whose items carry NewQty; any other
                // exchange replaces only Data.
                if (exchange == ExchangeType.DCE) {
                    diagram.Data_GZQH = new List<TradeDetailItem_GZQH>(BinaryUtility.GetObjects<TradeDetailItem_GZQH>(data.Body, offset, count));
                } else {
                    diagram.Data = new List<TradeDetailItem>(BinaryUtility.GetObjects<TradeDetailItem>(data.Body, offset, count));
                }
                Draw();
            }
        }

        [EventSubscription("topic://BRITEZA.RENRILIN.Interface/StockQuote/MinuteDataResponsed")]
        public void OnMinuteDataResponsed(object sender, ResponseEventArgs<StockItem<int>> e) {
            // Minute data comes only from the index branch of Request; a reply for another code
            // causes no repaint.
            if (stockCode.Equals(e.Data.StockCode)) {
                Draw();
            }
        }

        /// <summary>
        /// Raised on every diagram Draw: the bar shows while rows overflow, its Maximum is the
        /// hidden row count and its Value the window's first row.
        /// </summary>
        private void diagram_OnDataChanged(object sender, EventArgs e) {
            // Take 50 trades with 20 rows fitting: delt is 30, the bar shows with Maximum 30, and
            // scrolling to the end sets StartIndex to 30. With 20 trades or fewer the bar hides
            // and keeps its old Maximum and Value.
            int delt = diagram.Count - diagram.MaxRowNum;
            this.vScrollBarTrade.Visible = delt > 0;
            if (delt > 0) {
                this.vScrollBarTrade.Maximum = delt;
                this.vScrollBarTrade.Value = diagram.StartIndex;
            }
        }

        void vScrollBarTrade_Scroll(object sender, ScrollEventArgs e) {
            diagram.StartIndex = this.vScrollBarTrade.Value;
            Draw();
        }
    }
}
