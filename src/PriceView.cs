/*
 * Shows per-price trade details for one security as a scrollable list of rows and keeps a vertical
 * scroll bar in step with the visible window of rows. Request sends a binary query to the injected
 * stockQuote. OnResponsed checks that the reply names the current security, parses and sorts the
 * rows, stores them in diagram and redraws. OnDraw lays out the diagram, with a 200-pixel trade
 * summary strip at the bottom for GZQH, and then syncs the bar. Handlers for the keyboard, mouse
 * wheel, clicks and the bar move diagram's StartIndex and CurrentIndex and redraw. Changing the
 * security clears the rows and requests again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BRITEZA.RENRILIN.Client.Common;
using BRITEZA.RENRILIN.Entity;
using BRITEZA.RENRILIN.Entity.Interface;
using BRITEZA.RENRILIN.MVC.EventBroker;
using DevExpress.XtraEditors;
using DevExpress.LookAndFeel;
using BRITEZA.RENRILIN.Controls;
using BRITEZA.RENRILIN.IoC;
using BRITEZA.RENRILIN.AddIn;
namespace BRITEZA.RENRILIN.AddIns
{
    [AddInPart("F1价量明细", "行情", "DORREVEL", "1.0", "", "价量明细")]
    public class PriceView : JChart
    {
        /// <summary>
        /// Row count seen by the previous OnDataChanged call, used to detect rows added while the
        /// window sits on the last row.
        /// </summary>
        private int preCount = 0;
        /// <summary>
        /// Holds the rows and the window indices StartIndex, EndIndex, CurrentIndex and MaxRowNum
        /// that every handler here reads or moves.
        /// </summary>
        private PriceDetailDiagram diagram = new PriceDetailDiagram();
        private StockCode stockCode = new StockCode(ExchangeType.SH, "600000");
        DefaultLookAndFeel defaultLookAndFeel1;
        private DevExpress.XtraEditors.VScrollBar vScrollBarPrice;
        private TradeSummaryView tradeSummaryView;
        private IStockQuote stockQuote;
        private Style style;

        public PriceView()
        {
            InitializeComponent();
            // diagram.Exchange follows stockCode's exchange, and each change of security sets it
            // again.
            diagram.Exchange = stockCode.Exchange;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the scroll bar is added to Controls; tradeSummaryView is painted by OnDraw, and its
        /// Visible flag just records whether the summary strip is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.defaultLookAndFeel1 = new DefaultLookAndFeel(this.components);
            this.vScrollBarPrice = new DevExpress.XtraEditors.VScrollBar();
            this.tradeSummaryView = new BRITEZA.RENRILIN.AddIns.TradeSummaryView();
            this.SuspendLayout();
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Black";
            this.vScrollBarPrice.Dock = System.Windows.Forms.DockStyle.None;
            this.vScrollBarPrice.Location = new System.Drawing.Point(283, 0);
            this.vScrollBarPrice.Name = "vScrollBarPrice";
            this.vScrollBarPrice.Size = new System.Drawing.Size(17, 300);
            this.vScrollBarPrice.TabIndex = 3;
            this.vScrollBarPrice.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBarPrice_Scroll);
            this.vScrollBarPrice.LargeChange = 1;
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.PriceView_MouseWheel);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PriceView_MouseClick);
            // 
            // PriceView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.vScrollBarPrice);
            this.Name = "PriceView";
            this.Size = new System.Drawing.Size(300, 500);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Owns defaultLookAndFeel1 and is disposed with the view.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region event handlers
        /// <summary>
        /// Runs after diagram.Data changes. The bar appears only when rows exceed MaxRowNum, and
        /// its Maximum is the hidden row count, e.g. 40 rows with 25 visible gives 15. Visibility,
        /// Maximum and Value go through Invoke so they run on the bar's UI thread.
        /// </summary>
        private void OnDataChanged() {
            // Number of rows that do not fit in one window.
            int delt = diagram.Count - diagram.MaxRowNum;
            if (delt > 0) {
                this.vScrollBarPrice.Invoke(new MethodInvoker(() => {
                    this.vScrollBarPrice.Visible = true;
                    this.vScrollBarPrice.Maximum = delt;
                }));
            } else {
                this.vScrollBarPrice.Invoke(new MethodInvoker(() => {
                    this.vScrollBarPrice.Visible = false;
                }));
            }
            this.vScrollBarPrice.Invoke(new MethodInvoker(() => {
                // Away from the top, Value is Maximum minus the rows hidden below the window, e.g.
                // Count 40, EndIndex 34, Maximum 15: 15 - (40 - 34 - 1) = 10, the window's start.
                if (diagram.StartIndex == 0) {
                    this.vScrollBarPrice.Value = 0;

                } else {
                    this.vScrollBarPrice.Value = this.vScrollBarPrice.Maximum - (diagram.Count - diagram.EndIndex - 1);
                }
            }));

            // When the row count changed and the window ended on the last old row, the window
            // shifts by the difference and the cursor goes to its last row, e.g. preCount 40,
            // Count 42, StartIndex 15, MaxRowNum 25: StartIndex 17, CurrentIndex 41.
            if (diagram.Count != preCount && diagram.EndIndex == preCount - 1) {
                diagram.StartIndex += diagram.Count - preCount;
                diagram.CurrentIndex = diagram.StartIndex + diagram.MaxRowNum - 1;
            }
            // Stored on every call, so the next call compares against this count.
            preCount = diagram.Count;
        }

        #endregion
        #region 属性
        /// <summary>
        /// Write-only; Request sends every query through this service.
        /// </summary>
        [Dependency]
        public IStockQuote StockQuote {
            set {
                stockQuote = value;
            }
        }
        /// <summary>
        /// Write-only; OnDraw draws no rows and the click handler measures rows with it.
        /// </summary>
        [Dependency]
        public Style Style {
            set { style = value; }
        }

        #region 联动消息的定义
        /// <summary>
        /// Raised only by the StockCode setter, so a code received through SetStock is not
        /// published again.
        /// </summary>
        [LinkageEventPublication("切换证券代码")]
        public event EventHandler<DataEventArgs<StockCode>> StockChanged;

        [LinkageEventSubscription("设置证券代码")]
        public void SetStock(object sender, DataEventArgs<StockCode> e) {
            // An equal code changes nothing; otherwise the old rows are dropped before the new
            // request goes out.
            if (!stockCode.Equals(e.Data)) {
                this.stockCode = e.Data;
                diagram.Exchange = this.stockCode.Exchange;
                diagram.Data = null;
                diagram.IsFirstLoad = true;
                this.Request();
                Draw();

            }
        }
        #endregion

        /// <summary>
        /// Hidden from the designer's property grid.
        /// </summary>
        [Browsable(false)]
        [AddInParameter]
        public StockCode StockCode {
            get { return stockCode; }
            set {
                if (!stockCode.Equals(value)) {
                    stockCode = value;
                    diagram.Exchange = this.stockCode.Exchange;
                    diagram.Data = null;
                    diagram.IsFirstLoad = true;
                    this.Request();
                    Draw();
                    if (StockChanged != null) {
                        StockChanged(this, new DataEventArgs<StockCode>(this.stockCode));
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Request does nothing while hidden, so becoming visible requests again.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {

            base.OnVisibleChanged(e);
            if (this.Visible) {
                Request();
            }
        }
        #region 重载

        /// <summary>
        /// Zero width or height skips layout; otherwise the 17-pixel bar is placed at x = Right -
        /// 17 and shown only when rows overflow the window.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {

            base.OnSizeChanged(e);
            if (this.Width != 0 && this.Height != 0) {
                this.vScrollBarPrice.Location = new Point(this.Right - 17, 0);
                if (diagram != null && this.vScrollBarPrice != null) {
                    int delt = diagram.Count - diagram.MaxRowNum;
                    if (delt > 0) {
                        this.vScrollBarPrice.Visible = true;
                        this.vScrollBarPrice.Maximum = delt;
                    } else {
                        this.vScrollBarPrice.Visible = false;
                    }
                }
                Draw();
            }
        }

        /// <summary>
        /// First request once the control loads.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            Request();
        }

        protected override void OnDraw(Graphics g, RectangleF bounds) {
            base.OnDraw(g, bounds);

            // GZQH reserves the bottom 200 pixels for the trade summary, so the bar gets 200
            // pixels less height.
            if (stockCode.Exchange == ExchangeType.GZQH)
            {
                if (!tradeSummaryView.Visible)
                    tradeSummaryView.Visible = true;
                if(vScrollBarPrice.Visible)
                    vScrollBarPrice.Size = new Size(17, ClientSize.Height - 200);
            }
            else if (stockCode.Exchange != ExchangeType.GZQH)
            {
                if (tradeSummaryView.Visible)
                    tradeSummaryView.Visible = false;
                if (vScrollBarPrice.Visible)
                    vScrollBarPrice.Size = new Size(17, ClientSize.Height);
            }
            // Until Style is set, only the base drawing and the layout above happen.
            if (style == null)
                return;
            RectangleF r = bounds;
            if (tradeSummaryView.Visible) {
                // The diagram gets the area above the summary strip.
                r.Height -= 200;
            }
            diagram.Init(r, style, StockDA.Get(stockCode));
            diagram.Draw(g);
            // The diagram sets Count and MaxRowNum only while it draws, so the bar follows them
            // here; when that shows or hides the bar or moves the window, the view draws again.
            bool barVisible = vScrollBarPrice.Visible;
            int startIndex = diagram.StartIndex;
            OnDataChanged();
            if (barVisible != vScrollBarPrice.Visible || startIndex != diagram.StartIndex)
                Draw();
            // The summary fills the bottom 200 pixels of bounds, below the diagram.
            if (tradeSummaryView.Visible) {
                r = new RectangleF(bounds.Left,
                    bounds.Bottom - 200, bounds.Width, 200);
                tradeSummaryView.Draw(g, r, style);
            }

        }

        /// <summary>
        /// Skips hidden views and codes without StockData. Indices ask for minute data; other
        /// securities send a body whose first byte is 3 for GZQH and the exchange otherwise, then a
        /// 12-byte code; non-GZQH bodies add two 4-byte ints. Replies come back through
        /// OnResponsed.
        /// </summary>
        private void Request() {

            if (!Visible) return;
            StockData stockData = StockDA.Get(stockCode);
            if (stockData == null) return;
            if (stockData.Get<StockInfo>().IsIndex) {
                stockQuote.RequestMinuteData(stockCode.Exchange,
                        stockCode.StockId, 0);
            } else {
                using (MemoryStream ms = new MemoryStream()) {
                    if (stockCode.Exchange == ExchangeType.GZQH) {
                        ms.WriteByte(3);
                        // The 12-byte code matches the 12 bytes OnResponsed decodes as UTF-16 from
                        // each reply.
                        ms.Write(UnicodeUtility.GetBytes(stockCode.StockId, 12), 0, 12);
                        stockQuote.Request(20007, ms.ToArray());
                    } else {
                        ms.WriteByte((byte)stockCode.Exchange);
                        ms.Write(UnicodeUtility.GetBytes(stockCode.StockId, 12), 0, 12);
                        ms.Write(BitConverter.GetBytes(-1), 0, 4);
                        ms.Write(BitConverter.GetBytes(100000), 0, 4);
                        stockQuote.Request(90016, ms.ToArray());
                    }
                }
            }
        }

        [EventSubscription("topic://BRITEZA.RENRILIN.Interface/StockQuote/Responsed")]
        public void OnResponsed(object sender, ResponseEventArgs<ResponseData> e) {
            // Every response arrives here; Command picks the layout, and the exchange and code
            // echoed at the start of Body drop replies for any other security.
            ResponseData data = e.Data;
            int offset = 0;
            // Layout: exchange byte, 12-byte code, int start, int count, then count
            // PriceDetailItem records of Marshal.SizeOf bytes each.
            if (data.Command == 90016) {
                if (!data.Usable) {
                    diagram.Data = new PriceDetailItem[0];
                    OnDataChanged();
                    Draw();
                } else {
                    ExchangeType exchange = (ExchangeType)data.Body[offset];
                    offset += 1;
                    string stockId = Encoding.Unicode.GetString(data.Body, offset, 12);
                    offset += 12;
                    if (this.stockCode.Equals(exchange, stockId)) {
                        int start = BitConverter.ToInt32(data.Body, offset);
                        offset += 4;
                        int count = BitConverter.ToInt32(data.Body, offset);
                        offset += 4;
                        // A count larger than the remaining bytes allow drops the reply and keeps
                        // the old rows, e.g. 1000-byte Body, offset 21, 16-byte items: (1000 - 21)
                        // / 16 = 61, so 62 is dropped. A negative count passes and yields no rows.
                        if (count > (data.Body.Length - offset) / Marshal.SizeOf(typeof(PriceDetailItem))) {
                            return;
                        }
                        if (count > 0) {
                            PriceDetailItem[] items = BinaryUtility.GetObjects<PriceDetailItem>(data.Body,
                            offset, count);
                            // Sorts by price from high to low; equal prices compare as 0, and
                            // Array.Sort does not guarantee their order.
                            Array.Sort(items, (p1, p2) => {
                                int result = p1.Price.CompareTo(p2.Price);
                                if (result == 0) return p1.Price.CompareTo(p2.Price);
                                return -result;
                            });
                            diagram.Data = items;
                            OnDataChanged();
                            Draw();
                        } else {
                            diagram.Data = new PriceDetailItem[0];
                            OnDataChanged();
                            Draw();
                        }

                    }

                }

            } else if (data.Command == 20007) {
                // An unusable reply clears both the rows and the summary.
                if (!data.Usable) {
                    diagram.Data = new PriceDetailItem_GZQH[0];
                    tradeSummaryView.Summary = new TradeSummary();
                    OnDataChanged();
                    Draw();
                } else {
                    // Layout: exchange byte, 12-byte code, uint count, count PriceDetailItem_GZQH
                    // records, then one TradeSummary.
                    int itemSize = Marshal.SizeOf(typeof(PriceDetailItem_GZQH));
                    ExchangeType exchange = (ExchangeType)data.Body[offset];
                    offset += 1;
                    string stockId = Encoding.Unicode.GetString(data.Body, offset, 12);
                    offset += 12;
                    if (this.StockCode.Equals(exchange, stockId)) {
                        uint rawCount = BitConverter.ToUInt32(data.Body, offset);
                        offset += 4;
                        long available = data.Body.Length - offset;
                        // The count is unsigned and bounded by the remaining bytes divided by
                        // itemSize, a value that fits in int, so Convert.ToInt32 cannot overflow.
                        if (available < 0 || rawCount > available / itemSize) {
                            return;
                        }
                        int count = Convert.ToInt32(rawCount);
                        if (count > 0) {
                            PriceDetailItem_GZQH[] items = BinaryUtility.GetObjects<PriceDetailItem_GZQH>(data.Body,
                            offset, count);
                            Array.Sort(items, (p1, p2) => {
                                int result = p1.Price.CompareTo(p2.Price);
                                if (result == 0) return p1.Price.CompareTo(p2.Price);
                                return -result;
                            });
                            diagram.Data = items;
                        } else {
                            diagram.Data = new PriceDetailItem_GZQH[0];
                        }
                        // Skips the records to reach the TradeSummary that follows them.
                        offset += count * itemSize;
                        tradeSummaryView.Summary = BinaryUtility.GetObject<TradeSummary>(data.Body, offset);
                        OnDataChanged();
                        Draw();
                    }
                }
            }
        }

        [EventSubscription("topic://BRITEZA.RENRILIN.Interface/StockQuote/MinuteDataResponsed")]
        public void OnMinuteDataResponsed(object sender, ResponseEventArgs<StockItem<int>> e) {
            // Minute data leaves the rows alone; only the bar and the drawing are refreshed for
            // the current security.
            if (stockCode.Equals(e.Data.StockCode)) {
                OnDataChanged();

                Draw();
            }
        }

        #endregion

        #region "硬盘行情更新的订阅"
        /// <summary>
        /// Carries no security, so it always re-requests the current one.
        /// </summary>
        [EventSubscription("topic://BRITEZA.RENRILIN.Interface/StockQuote/QuoteDataUpdate")]
        public void OnQuoteDataUpdate(object sender, EventArgs e) {
            OnDataChanged();
            Request();
        }
        #endregion

        #region 键盘鼠标处理
        void vScrollBarPrice_Scroll(object sender, ScrollEventArgs e) {
            // Value becomes StartIndex only while rows overflow and Value lies in 0..Count -
            // MaxRowNum; a window that would pass the end is pulled back, e.g. Count 40, MaxRowNum
            // 25, Value 15 starts the window at 15.
            if (diagram.MaxRowNum < diagram.Count &&
                this.vScrollBarPrice.Value >= 0 && this.vScrollBarPrice.Value <= diagram.Count - diagram.MaxRowNum) {
                diagram.StartIndex = this.vScrollBarPrice.Value;
                if (diagram.StartIndex + diagram.MaxRowNum < diagram.Count) {

                } else {
                    diagram.StartIndex = diagram.Count - diagram.MaxRowNum;
                }

                Draw();
            }
        }

        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Up:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }
        protected override void OnKeyDown(KeyEventArgs e) {
            switch (e.KeyCode) {
                case Keys.Up:
                    // Up moves the cursor one row, not below 0; above the window, the window
                    // starts at the cursor row, set through the bar's Value.
                    diagram.CurrentIndex--;
                    if (diagram.CurrentIndex < 0) {
                        diagram.CurrentIndex = 0;
                    }
                    if (diagram.CurrentIndex < diagram.StartIndex) {
                        this.vScrollBarPrice.Value = diagram.CurrentIndex;
                        diagram.StartIndex = this.vScrollBarPrice.Value;

                    }
                    Draw();
                    break;
                case Keys.Down:
                    // Down stops at the last row; past EndIndex, the window moves down one row
                    // through the bar's Value.
                    diagram.CurrentIndex++;
                    if (diagram.CurrentIndex > diagram.Count - 1) {
                        diagram.CurrentIndex = diagram.Count - 1;
                    }
                    if (diagram.CurrentIndex > diagram.EndIndex) {
                        this.vScrollBarPrice.Value += 1;

                        diagram.StartIndex = this.vScrollBarPrice.Value;
                    }
                    Draw();
                    break;
                case Keys.PageUp:
                    // PageUp moves the window up by one window, not below 0, and puts the cursor
                    // on its first row. The bar's Value catches up in OnDraw through
                    // OnDataChanged.
                    if (diagram.StartIndex != 0) {
                        diagram.StartIndex = diagram.StartIndex - diagram.MaxRowNum;
                        if (diagram.StartIndex < 0) {
                            diagram.StartIndex = 0;
                        }
                        diagram.CurrentIndex = diagram.StartIndex;
                        Draw();
                    }
                    break;
                case Keys.PageDown:
                    // PageDown moves the window by MaxRowNum, capped at Count - MaxRowNum, e.g.
                    // Count 40, MaxRowNum 25, StartIndex 0: 25 capped to 15.
                    if (diagram.Count > diagram.MaxRowNum && diagram.EndIndex != diagram.Count - 1) {
                        diagram.StartIndex += diagram.MaxRowNum;

                        if (diagram.StartIndex > diagram.Count - diagram.MaxRowNum)
                            diagram.StartIndex = diagram.Count - diagram.MaxRowNum;
                    }

                    // The cursor lands on the window's last row, or the last row when the window
                    // reaches the end: 15 + 25 >= 40 gives 39. This runs even when the window did
                    // not move.
                    diagram.CurrentIndex = (diagram.StartIndex + diagram.MaxRowNum >= diagram.Count) ? diagram.Count - 1 : diagram.StartIndex + diagram.MaxRowNum - 1;

                    Draw();
                    break;
                // Left and Right are ignored here.
                case Keys.Left:
                case Keys.Right:

                    break;

                default:
                    break;
            }
        }
        private void PriceView_MouseWheel(object sender, MouseEventArgs e) {
            // A negative delta scrolls down one row while rows lie below the window, a positive
            // one up while the window is not at the top. The bar's Value then drives StartIndex so
            // both stay in step.
            if (e.Delta < 0 && this.vScrollBarPrice.Value < diagram.Count - diagram.MaxRowNum) {
                this.vScrollBarPrice.Value += 1;
                diagram.StartIndex = this.vScrollBarPrice.Value;
                Draw();
            }
            if (e.Delta > 0 && this.vScrollBarPrice.Value > 0) {
                this.vScrollBarPrice.Value -= 1;
                diagram.StartIndex = this.vScrollBarPrice.Value;
                Draw();
            }
        }
        private void PriceView_MouseClick(object sender, MouseEventArgs e) {

            if (e.Button == MouseButtons.Left) {
                // Rows start below 5 pixels plus the header row, and for stocks the title row above
                // it. Integer division gives the clicked row within the window, e.g. a stock with
                // RowHeight 20, Y 90: (90 - 45) / 20 = 2.
                int top = 5 + style.RowHeight * (stockCode.Exchange == ExchangeType.GZQH ? 1 : 2);
                int i = diagram.EndIndex - diagram.StartIndex + 1;//当前行数
                RectangleF rect = new RectangleF(0, top, this.Bounds.Width, i * style.RowHeight);
                // Clicks outside the shown rows, such as on the header, leave CurrentIndex
                // unchanged.
                if (rect.Contains(new PointF(e.X, e.Y))) {
                    int k = (e.Y - top) / style.RowHeight;
                    diagram.CurrentIndex = diagram.StartIndex + k;
                    Draw();
                }
            }
        }
        #endregion
    }
}
