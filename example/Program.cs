// The start: does the client's part for the add-ins and no more. It makes the Style and the quote
// server's stand-in, hands the views their [Dependency] members, joins their [EventSubscription]
// handlers and their linkage, and shows them under a code box ("SZ 000001" and Enter).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BRITEZA.RENRILIN.AddIns;
using BRITEZA.RENRILIN.Entity;
using Stubs;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(CreateForm(new Style(), args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ticks.csv")));
        }

        public static Form CreateForm(Style style, string tickFile)
        {
            Form form = new Form { Text = "行情", ClientSize = new Size(1000, 520) };
            QuoteServer quote = new QuoteServer(tickFile);
            PriceView priceView = new PriceView { StockQuote = quote, Style = style, Dock = DockStyle.Left, Width = 470 };
            quote.Responsed += priceView.OnResponsed;
            quote.MinuteDataResponsed += priceView.OnMinuteDataResponsed;
            quote.QuoteDataUpdate += priceView.OnQuoteDataUpdate;
            TradeDetailView tradeDetailView = new TradeDetailView { StockQuote = quote, Style = style, Dock = DockStyle.Fill };
            quote.Responsed += tradeDetailView.OnResponsed;
            quote.MinuteDataResponsed += tradeDetailView.OnMinuteDataResponsed;
            priceView.StockChanged += tradeDetailView.SetStock;

            TextBox codeBox = new TextBox { Dock = DockStyle.Top };
            codeBox.KeyDown += (sender, e) =>
            {
                string[] parts = codeBox.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ExchangeType exchange;
                if (e.KeyCode == Keys.Enter && parts.Length == 2 && char.IsLetter(parts[0][0])
                    && Enum.TryParse(parts[0], true, out exchange))
                    priceView.StockCode = new StockCode(exchange, parts[1]);
            };
            form.Controls.Add(tradeDetailView);
            form.Controls.Add(priceView);
            form.Controls.Add(codeBox);
            return form;
        }
    }
}
