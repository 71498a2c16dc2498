/*
 * Tests the price view and its diagram in two ways. Live tests build the example form through
 * Start, pump the message loop until the RecordingStyle holds the expected texts, and drive the
 * view by calling its protected handlers through reflection. Direct tests draw a
 * PriceDetailDiagram or TradeSummaryView onto an off-screen bitmap with a fresh RecordingStyle and
 * read back what was recorded. The assertions index into the recorded texts in draw order, so they
 * depend on how many header texts come before the rows.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.RENRILIN.AddIns;
using BRITEZA.RENRILIN.Client.Common;
using BRITEZA.RENRILIN.Entity;
using BRITEZA.RENRILIN.Entity.Interface;
using BRITEZA.RENRILIN.MVC.EventBroker;
using Xunit;

public class PriceViewTests
{
    [Fact]
    public void StockRowsHighestPriceFirstUnderTitleAndHeaderWithBars()
    {
        using (Start s = new Start())
        {
            // The view fills in asynchronously, so reading the texts before the first row price
            // appears would see an empty or partial record.
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("10.39"));
            var texts = s.Style.Texts(s.Price);
            // Stock layout: a title, five column headers, then the first row's price at index 6.
            Assert.Equal(new[] { "600000-浦发银行", "价格", "成交量（手）", "内盘", "外盘", "比例", "10.39" }, texts.Take(7));
            // After the six leading texts each stock row draws four texts, so indices 6, 10, 14,
            // ... are the prices; the next line checks that they descend.
            var prices = texts.Where((t, i) => i >= 6 && (i - 6) % 4 == 0).Select(double.Parse).ToList();
            Assert.Equal(prices.OrderByDescending(p => p), prices);
            // A record with no text comes from FillRectangle, so this finds a bar drawn in the up
            // colour; the next check finds one in the down colour.
            Assert.Contains(s.Style.All, d => d.View == s.Price && d.Text == null && d.Color == s.Style.UpColor);
            Assert.Contains(s.Style.All, d => d.View == s.Price && d.Text == null && d.Color == s.Style.DownColor);
        }
    }

    [Fact]
    public void FuturesRowsWithTradeSummaryStrip()
    {
        using (Start s = new Start())
        {
            s.Price.StockCode = new StockCode(ExchangeType.GZQH, "IF2412");
            // The wait is on the last label of the summary strip, so the rows and the whole strip
            // have been drawn by then.
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("双平"));
            var texts = s.Style.Texts(s.Price);
            // Futures rows have no title, only three headers, so the first price is at index 3.
            Assert.Equal(new[] { "价格", "成交量", "占比" }, texts.Take(3));
            Assert.Equal("3896.00", texts[3]);
            // Each strip entry draws three texts (label, value, percentage), so every third text
            // from the first label is a label and i % 3 == 2 is a percentage.
            var strip = texts.SkipWhile(t => t != "多开").ToList();
            Assert.Equal(new[] { "多开", "空开", "多换", "空换", "空平", "多平", "双开", "双平" }, strip.Where((t, i) => i % 3 == 0));
            // A precision of 0 rounds both sides to whole numbers, which absorbs the rounding in
            // the two-decimal percentages.
            Assert.Equal(100, strip.Where((t, i) => i % 3 == 2).Sum(t => double.Parse(t.TrimEnd('%'))), 0);
            // The first price row must end above the bottom 200 pixels of the view.
            Assert.True(s.Price.ClientSize.Height - 200 > s.Style.All.Where(d => d.View == s.Price && d.Text == "3896.00").Single().Rect.Bottom);
        }
    }

    [Fact]
    public void IndexAsksForMinuteDataAndRedrawsWhenItComes()
    {
        using (Start s = new Start())
        {
            StockCode index = new StockCode(ExchangeType.SH, "000001");
            s.Price.StockCode = index;
            // Redrawn needs a paint that happens by itself after the minute data is cached, not
            // one forced by the test.
            s.Redrawn(s.Price, () => StockDA.Get(index).Get<MinuteDataItem[]>() != null);
            Assert.Equal(240, StockDA.Get(index).Get<MinuteDataItem[]>().Length);
            // An index draws no texts in this view even once its minute data is present.
            Assert.Empty(s.Style.Texts(s.Price));
        }
    }

    [Fact]
    public void KeysWheelClickAndScrollBarMoveTheSelectionAndTheWindow()
    {
        using (Start s = new Start())
        {
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("10.39"));
            var diagram = (PriceDetailDiagram)Start.Field(s.Price, "diagram");
            var bar = (DevExpress.XtraEditors.VScrollBar)Start.Field(s.Price, "vScrollBarPrice");
            Assert.True(bar.Visible);
            // The scroll bar's maximum is the first row of the last full page, so the thumb at its
            // end shows the final page.
            Assert.Equal(diagram.Count - diagram.MaxRowNum, bar.Maximum);

            // Call invokes the protected handler directly, so no focus or input routing is needed.
            Start.Call(s.Price, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Assert.Equal(1, diagram.CurrentIndex);
            Start.Call(s.Price, "OnKeyDown", new KeyEventArgs(Keys.PageDown));
            // 33 rows: the page stops at the last row and selects it.
            Assert.Equal(diagram.Count - diagram.MaxRowNum, diagram.StartIndex);
            Assert.Equal(diagram.Count - 1, diagram.CurrentIndex);
            // PageUp from the last page returns the window to the first row.
            Start.Call(s.Price, "OnKeyDown", new KeyEventArgs(Keys.PageUp));
            Assert.Equal(0, diagram.StartIndex);
            Start.Call(s.Price, "OnKeyDown", new KeyEventArgs(Keys.Up));
            Assert.Equal(0, diagram.CurrentIndex);

            // Waits for a fresh paint so the wheel and the click act on the window and row layout
            // as last drawn.
            s.Redrawn(s.Price, () => true);
            // A delta of -120 is one notch down and moves the window by one row.
            Start.Call(s.Price, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
            Assert.Equal(1, diagram.StartIndex);
            // Stock rows sit below a title and a header row: 5 + 20 + 20, then two rows down.
            s.Redrawn(s.Price, () => true);
            // y = 45 + 40 + 3 = 88 falls in the third visible row; with StartIndex 1 that is row 1
            // + 2 = 3.
            Start.Call(s.Price, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 10, 45 + 2 * 20 + 3, 0));
            Assert.Equal(3, diagram.CurrentIndex);

            bar.Value = 5;
            // The scroll event is raised by hand after setting Value; the diagram's window follows
            // it, and the repaint after it leaves the bar at 5.
            Start.Call(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, 5));
            Assert.Equal(5, diagram.StartIndex);
            s.Redrawn(s.Price, () => true);
            Assert.Equal(5, bar.Value);

            // All rows fit: the wheel leaves the window at the first row.
            s.Price.StockCode = new StockCode(ExchangeType.SZ, "000001");
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("000001-平安银行"));
            Start.Call(s.Price, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 10, 10, -120));
            Assert.Equal(0, diagram.StartIndex);
        }
    }

    [Fact]
    public void ChangingTheSecurityPublishesOnlyFromTheParameter()
    {
        using (Start s = new Start())
        {
            int published = 0;
            // Counts StockChanged publications.
            s.Price.StockChanged += (sender, e) => published++;
            s.CodeBox.Text = "600000";
            Start.Call(s.CodeBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            s.CodeBox.Text = "SZ 000001";
            Start.Call(s.CodeBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            // Two Enter presses in the code box raise StockChanged once in total.
            Assert.Equal(1, published);
            // Both the price view and the trade view end up on the security typed second.
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("000001-平安银行") && s.Style.Texts(s.Trade).Contains("000001-平安银行"));

            // SetStock is the subscriber side: it changes the shown security, and the count
            // staying at 1 shows it publishes nothing.
            s.Price.SetStock(this, new DataEventArgs<StockCode>(new StockCode(ExchangeType.SH, "600000")));
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("600000-浦发银行"));
            Assert.Equal(1, published);

            s.Price.StockCode = new StockCode(ExchangeType.SH, "999999");
            // A code with no data still repaints, and the repaint draws no texts.
            s.Redrawn(s.Price, () => true);
            Assert.Empty(s.Style.Texts(s.Price));
        }
    }

    [Fact]
    public void QuoteDataUpdateRedrawsWithFreshData()
    {
        // The tick file is copied so that appending a line does not alter the shared file that
        // other tests read.
        string ticks = Path.GetTempFileName();
        File.Copy(Start.Ticks, ticks, true);
        using (Start s = new Start(ticks))
        {
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("10.39"));
            // Appends a tick with a new price; the view must pick it up without any other prompt.
            File.AppendAllText(ticks, "SH,600000,150000,10.50,100,1,0\n");
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("10.50"));
        }
        // Runs after the form is disposed.
        File.Delete(ticks);
    }

    /// <summary>
    /// A count larger than the bytes left can hold drops the reply; an unusable reply empties
    /// the rows.
    /// </summary>
    [Fact]
    public void RepliesAreBoundedAndUnusableOnesEmptyTheRows()
    {
        using (Start s = new Start())
        {
            s.PumpUntil(() => s.Style.Texts(s.Price).Contains("10.39"));
            var diagram = (PriceDetailDiagram)Start.Field(s.Price, "diagram");
            object rows = diagram.Data;
            // 61 bytes: the count sits at offset 17, so rows start at 21 and only 40 bytes, two
            // 20-byte rows, follow.
            byte[] body = new byte[13 + 8 + 2 * 20];
            body[0] = (byte)ExchangeType.SH;
            // Bytes 13 to 16 stay zero.
            UnicodeUtility.GetBytes("600000", 12).CopyTo(body, 1);
            BitConverter.GetBytes(3).CopyTo(body, 17);
            // A count of 3 needs 60 bytes but 40 remain, so the reply is dropped and Data keeps
            // the same array.
            s.Price.OnResponsed(this, Reply(90016, true, body));
            Assert.Same(rows, diagram.Data);
            BitConverter.GetBytes(2).CopyTo(body, 17);
            s.Price.OnResponsed(this, Reply(90016, true, body));
            // A count of 2 fits exactly and replaces the rows.
            Assert.Equal(2, ((PriceDetailItem[])diagram.Data).Length);

            s.Price.OnResponsed(this, Reply(90016, false, new byte[0]));
            Assert.Empty((PriceDetailItem[])diagram.Data);
        }
    }

    /// <summary>
    /// A window past the end is pulled back to a full page, a list that fits starts at 0, and a
    /// first load resets the window and the selection.
    /// </summary>
    [Fact]
    public void PriceDiagramWindowStaysInsideTheRows()
    {
        // 405 pixels high: (405 - 5 - 40) / 20 = 18 rows.
        PriceDetailDiagram diagram = new PriceDetailDiagram { Data = Prices(30) };
        // 30 rows at 18 a page: the start is pulled back to 30 - 18 = 12, ending at row 29.
        Draw(diagram, 405, InstrumentType.Stock);
        Assert.Equal(18, diagram.MaxRowNum);
        diagram.StartIndex = 20;
        diagram.CurrentIndex = 25;
        Draw(diagram, 405, InstrumentType.Stock);
        Assert.Equal(12, diagram.StartIndex);
        Assert.Equal(29, diagram.EndIndex);
        diagram.IsFirstLoad = true;
        // A first load puts the window and the selection back at row 0, so the end is 0 + 18 - 1 =
        // 17.
        Draw(diagram, 405, InstrumentType.Stock);
        Assert.Equal(0, diagram.CurrentIndex);
        Assert.Equal(17, diagram.EndIndex);
        diagram.Data = Prices(5);
        diagram.StartIndex = 3;
        // Five rows fit on one page, so start 3 is reset to 0 and the end is 4.
        Draw(diagram, 405, InstrumentType.Stock);
        Assert.Equal(0, diagram.StartIndex);
        Assert.Equal(4, diagram.EndIndex);
    }

    [Fact]
    public void PriceDiagramGivesThreeDecimalsToFundsAndSzStocks()
    {
        // Index 6 is the first row's price after the title and five headers; an SH stock gets two
        // decimals, while an SZ stock or any fund gets three.
        Assert.Equal("1.00", Draw(new PriceDetailDiagram { Exchange = ExchangeType.SH, Data = Prices(1) }, 405, InstrumentType.Stock)[6]);
        Assert.Equal("1.000", Draw(new PriceDetailDiagram { Exchange = ExchangeType.SZ, Data = Prices(1) }, 405, InstrumentType.Stock)[6]);
        Assert.Equal("1.000", Draw(new PriceDetailDiagram { Exchange = ExchangeType.SH, Data = Prices(1) }, 405, InstrumentType.Fund)[6]);
    }

    /// <summary>
    /// Bars are scaled against the largest type and the percentages are of the total; a zero total
    /// draws neither.
    /// </summary>
    [Fact]
    public void TradeSummaryScalesBarsToTheLargestTypeAndGivesShares()
    {
        RecordingStyle style = new RecordingStyle();
        TradeSummaryView view = new TradeSummaryView { Summary = new TradeSummary { BullOpenVol = 50, BearOpenVol = 25, DoubleCloseVol = 25, TotalTradeVol = 100 } };
        using (Bitmap bitmap = new Bitmap(400, 200))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // Largest type 50 maps to an 80-pixel bar, so 25 maps to 40; each percentage is the
            // type's share of TotalTradeVol, 50 / 100 = 50.00%.
            view.Draw(g, new RectangleF(0, 0, 400, 200), style);
            Assert.Equal(new[] { "多开", "50.00", "50.00%", "空开", "25.00", "25.00%", "多换", "0.00", "0.00%" }, style.Texts(null).Take(9));
            // Texts are null only for bars, one per type in strip order, and the eighth carries
            // DoubleCloseVol.
            Assert.Equal(new[] { 80f, 40f, 0f, 0f, 0f, 0f, 0f, 40f }, style.All.Where(d => d.Text == null).Select(d => d.Rect.Width));
            style.All.Clear();
            view.Summary = new TradeSummary();
            view.Draw(g, new RectangleF(0, 0, 400, 200), style);
            // With a zero total, each of the eight types draws only its label and value: 16
            // records, with no bars and no percentages.
            Assert.Equal(16, style.All.Count);
            Assert.DoesNotContain(style.All, d => d.Text == null || d.Text.EndsWith("%"));
        }
    }

    private static PriceDetailItem[] Prices(int count)
    {
        // Prices run 1 to count in ascending order, each with volume 1 and outer volume 1.
        return Enumerable.Range(1, count).Select(p => new PriceDetailItem { Price = p, Volumn = 1, OuterVolume = 1 }).ToArray();
    }

    private static System.Collections.Generic.List<string> Draw(PriceDetailDiagram diagram, int height, InstrumentType type)
    {
        RecordingStyle style = new RecordingStyle();
        using (Bitmap bitmap = new Bitmap(460, height))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            diagram.Init(new RectangleF(0, 0, 460, height), style, TradeDetailTests.Stock(type, false));
            diagram.Draw(g);
        }
        // Off-screen draws happen outside any watched paint, so their records carry no view and
        // Texts(null) returns them.
        return style.Texts(null);
    }

    private static ResponseEventArgs<ResponseData> Reply(int command, bool usable, byte[] body)
    {
        return new ResponseEventArgs<ResponseData>(new ResponseData { Command = command, Usable = usable, Body = body });
    }
}
