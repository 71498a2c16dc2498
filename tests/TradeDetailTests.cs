/*
 * Tests the trade-detail view and its diagram. One live test goes through Start and the code box;
 * the others draw a TradeDetailDiagram off-screen with Draw on a StockData made by Stock.
 * Assertions find a column by skipping the header texts and taking every nth recorded text, so
 * they depend on the per-row text count of each instrument type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRITEZA.RENRILIN.AddIns;
using BRITEZA.RENRILIN.Entity;
using Xunit;

public class TradeDetailTests
{
    [Fact]
    public void TradeListOfStockFutureAndIndexFollowsTheCodeAndPages()
    {
        using (Start s = new Start())
        {
            s.PumpUntil(() => s.Style.Texts(s.Trade).Contains("09:30:05"));
            var diagram = (TradeDetailDiagram)Start.Field(s.Trade, "diagram");
            var bar = (DevExpress.XtraEditors.VScrollBar)Start.Field(s.Trade, "vScrollBarTrade");
            Assert.True(bar.Visible);
            // The maximum is the first row of the last full page, as in the price view.
            Assert.Equal(diagram.Count - diagram.MaxRowNum, bar.Maximum);
            bar.Value = 3;
            Start.Call(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, 3));
            s.Redrawn(s.Trade, () => true);
            Assert.Equal(3, diagram.StartIndex);
            // After scrolling to row 3, index 6 holds the time of the first visible row, which is
            // now the fourth trade.
            Assert.Equal("09:30:43", s.Style.Texts(s.Trade)[6]);

            // The code box accepts an exchange prefix; the futures list is recognised by its
            // open-close labels, and the index list by minute times.
            s.CodeBox.Text = "DCE m2501";
            Start.Call(s.CodeBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            s.PumpUntil(() => s.Style.Texts(s.Trade).Contains("空换"));
            s.CodeBox.Text = "SH 000001";
            Start.Call(s.CodeBox, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            s.PumpUntil(() => s.Style.Texts(s.Trade).Contains("09:30"));
        }
    }

    [Fact]
    public void RepeatedSecondsCountOnAcrossAPageBoundary()
    {
        // 85 pixels high: (85 - 5 - 40) / 20 = 2 rows a page.
        TradeDetailDiagram diagram = new TradeDetailDiagram();
        // Three trades in the same second, then one a second later.
        diagram.Data = new[] { 93000, 93000, 93000, 93001 }.Select(t => new TradeDetailItem { TradeTime = t, TradePrice = 10, TradeQty = 1 }).ToList();
        // A repeat of a second shows its count instead of the time, so row 1 shows 2.
        Assert.Equal(new[] { "09:30:00", "2" }, RowTimes(diagram, 85, 5));
        diagram.StartIndex = 2;
        // Starting at row 2 still shows 3, so the count carries across the page boundary instead
        // of restarting with a time.
        Assert.Equal(new[] { "3", "09:30:01" }, RowTimes(diagram, 85, 5));
    }

    [Fact]
    public void FuturesTypesShowTheirOpenCloseLabels()
    {
        TradeDetailDiagram diagram = new TradeDetailDiagram { Exchange = ExchangeType.DCE };
        diagram.Data_GZQH = Enumerable.Range(0, 10).Select(t => new TradeDetailItem_GZQH { TradeTime = 90000 + t, TradeType = t }).ToList();
        RecordingStyle style = Draw(diagram, 300, Stock(InstrumentType.Future, false));
        // Types 1 to 8 get labels and 0 and 9 show --; after six header texts each row draws five
        // texts, and i % 5 == 1 is the type column.
        Assert.Equal(new[] { "--", "双开", "双平", "多开", "空开", "多平", "空平", "多换", "空换", "--" }, style.Texts(null).Skip(6).Where((t, i) => i % 5 == 1));
    }

    [Fact]
    public void IndexRowsSkipMinutesWithoutPriceOrVolume()
    {
        StockData sd = Stock(InstrumentType.Index, true);
        sd.Set(new[]
        {
            new MinuteDataItem { TimeStamp = 930, LastPx = 3300, Volume = 100 },
            new MinuteDataItem { TimeStamp = 931, LastPx = 0, Volume = 100 },
            new MinuteDataItem { TimeStamp = 932, LastPx = 3301, Volume = 0 },
            new MinuteDataItem { TimeStamp = 933, LastPx = 3302, Volume = 200 }
        });
        TradeDetailDiagram diagram = new TradeDetailDiagram();
        // The minute at 931 has no price and the one at 932 has no volume, so only 930 and 933
        // become rows.
        RecordingStyle style = Draw(diagram, 300, sd);
        Assert.Equal(2, diagram.Count);
        // Index rows draw four texts after five headers, and show times to the minute, so 930
        // becomes 09:30.
        Assert.Equal(new[] { "09:30", "09:33" }, style.Texts(null).Skip(5).Where((t, i) => i % 4 == 0));
    }

    /// <summary>
    /// A list that fits shrinks MaxRowNum to Count; a window past the end is pulled back to a full
    /// page.
    /// </summary>
    [Fact]
    public void PagingWindowStaysInsideTheList()
    {
        TradeDetailDiagram diagram = new TradeDetailDiagram();
        diagram.Data = Enumerable.Range(0, 4).Select(t => new TradeDetailItem { TradeTime = 93000 + t }).ToList();
        // 300 pixels hold (300 - 45) / 20 = 12 rows, more than four, so MaxRowNum shrinks to 4.
        Draw(diagram, 300, Stock(InstrumentType.Stock, false));
        Assert.Equal(4, diagram.MaxRowNum);
        Assert.Equal(3, diagram.EndIndex);
        diagram.StartIndex = 3;
        // At 85 pixels two rows fit, so start 3 is pulled back to 4 - 2 = 2.
        Draw(diagram, 85, Stock(InstrumentType.Stock, false));
        Assert.Equal(2, diagram.StartIndex);
        Assert.Equal(3, diagram.EndIndex);
    }

    private static IEnumerable<string> RowTimes(TradeDetailDiagram diagram, int height, int columns)
    {
        // Skips six header texts and takes every columns-th text, each row's first.
        return Draw(diagram, height, Stock(InstrumentType.Stock, false)).Texts(null).Skip(6).Where((t, i) => i % columns == 0);
    }

    internal static RecordingStyle Draw(TradeDetailDiagram diagram, int height, StockData sd)
    {
        RecordingStyle style = new RecordingStyle();
        using (Bitmap bitmap = new Bitmap(600, height))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // 600 pixels wide; the style is returned so callers read the records made with no
            // view.
            diagram.Init(new RectangleF(0, 0, 600, height), style, sd);
            diagram.Draw(g);
        }
        return style;
    }

    internal static StockData Stock(InstrumentType type, bool isIndex)
    {
        // A minimal StockData holding only the instrument type and the index flag, with fixed id
        // and symbol.
        StockData sd = new StockData();
        sd.Set(new StockInfo { StockId = "1", Symbol = "S", InstrumentType = type, IsIndex = isIndex });
        return sd;
    }
}
