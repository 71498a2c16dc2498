// Stand-in for the quote server that the client talks to. It computes every answer from a tick
// file, a CSV line a trade: exchange,id,time hhmmss,price,quantity,type,open-interest change (type:
// for stocks 1 buy, -1 sell, 0 neither; for futures 1 to 8 as TradeDetailDiagram labels them).
// Answers are posted to the synchronization context current when it was made, as the client's
// event broker delivers them, never inside the request; a change of the file raises QuoteDataUpdate.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using BRITEZA.RENRILIN.Client.Common;
using BRITEZA.RENRILIN.Entity;
using BRITEZA.RENRILIN.Entity.Interface;

namespace Stubs
{
    public class QuoteServer : IStockQuote
    {
        private class Tick
        {
            public int Time, Type;
            public float Price, Qty, Change;
        }

        private readonly string path;
        private readonly SynchronizationContext context;
        private readonly FileSystemWatcher watcher;

        public event EventHandler<ResponseEventArgs<ResponseData>> Responsed;
        public event EventHandler<ResponseEventArgs<StockItem<int>>> MinuteDataResponsed;
        public event EventHandler QuoteDataUpdate;

        public QuoteServer(string path)
        {
            this.path = Path.GetFullPath(path);
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(this.path), Path.GetFileName(this.path));
            watcher.Changed += (s, e) => context.Post(_ => { if (QuoteDataUpdate != null) QuoteDataUpdate(this, EventArgs.Empty); }, null);
            watcher.EnableRaisingEvents = true;
        }

        public void Request(int command, byte[] body)
        {
            byte[] request = (byte[])body.Clone();
            context.Post(_ => Respond(command, request), null);
        }

        public void RequestMinuteData(ExchangeType exchange, string stockId, int count)
        {
            context.Post(_ =>
            {
                StockCode code = new StockCode(exchange, stockId);
                StockData sd = StockDA.Get(code);
                if (sd != null)
                {
                    sd.Set(Ticks(exchange, stockId).GroupBy(t => t.Time / 100).Select(m => new MinuteDataItem
                    {
                        TimeStamp = m.Key,
                        LastPx = m.Last().Price,
                        Volume = m.Sum(t => t.Qty),
                        Amount = m.Sum(t => (double)t.Price * t.Qty)
                    }).ToArray());
                }
                if (MinuteDataResponsed != null)
                    MinuteDataResponsed(this, new ResponseEventArgs<StockItem<int>>(new StockItem<int>(code)));
            }, null);
        }

        /// <summary>
        /// Every reply starts with the request's exchange byte and 12-byte id. 90016: Int32 start,
        /// Int32 count, a PriceDetailItem a price. 20007: UInt32 count, a PriceDetailItem_GZQH a
        /// price, then the TradeSummary. 90017: UInt32 count, then a TradeDetailItem_GZQH a trade
        /// for DCE and a TradeDetailItem a trade for any other exchange, in time order.
        /// </summary>
        private void Respond(int command, byte[] request)
        {
            ExchangeType exchange = (ExchangeType)request[0];
            List<Tick> ticks = Ticks(exchange, Encoding.Unicode.GetString(request, 1, 12).TrimEnd('\0'));
            MemoryStream body = new MemoryStream();
            body.Write(request, 0, 13);
            if (command == 90016)
            {
                PriceDetailItem[] items = ticks.GroupBy(t => t.Price).Select(p => new PriceDetailItem
                {
                    Price = p.Key,
                    Volumn = p.Sum(t => t.Qty),
                    OuterVolume = p.Where(t => t.Type == 1).Sum(t => t.Qty),
                    InnerVolume = p.Where(t => t.Type == -1).Sum(t => t.Qty)
                }).ToArray();
                body.Write(BitConverter.GetBytes(0), 0, 4);
                body.Write(BitConverter.GetBytes(items.Length), 0, 4);
                Write(body, items);
            }
            else if (command == 20007)
            {
                // Outer: 多开 3, 空平 6, 多换 7; inner: 空开 4, 多平 5, 空换 8.
                PriceDetailItem_GZQH[] items = ticks.GroupBy(t => t.Price).Select(p => new PriceDetailItem_GZQH
                {
                    Price = p.Key,
                    Volumn = p.Sum(t => t.Qty),
                    OuterVolume = p.Where(t => t.Type == 3 || t.Type == 6 || t.Type == 7).Sum(t => t.Qty),
                    InnerVolume = p.Where(t => t.Type == 4 || t.Type == 5 || t.Type == 8).Sum(t => t.Qty)
                }).ToArray();
                Func<int, float> vol = type => ticks.Where(t => t.Type == type).Sum(t => t.Qty);
                body.Write(BitConverter.GetBytes((uint)items.Length), 0, 4);
                Write(body, items);
                Write(body, new TradeSummary
                {
                    DoubleOpenVol = vol(1), DoubleCloseVol = vol(2), BullOpenVol = vol(3), BearOpenVol = vol(4),
                    BullCloseVol = vol(5), BearCloseVol = vol(6), BullChangeVol = vol(7), BearChangeVol = vol(8),
                    TotalTradeVol = ticks.Sum(t => t.Qty)
                });
            }
            else if (command == 90017)
            {
                IEnumerable<Tick> trades = ticks.OrderBy(t => t.Time);
                body.Write(BitConverter.GetBytes((uint)ticks.Count), 0, 4);
                if (exchange == ExchangeType.DCE)
                    Write(body, trades.Select(t => new TradeDetailItem_GZQH { TradeTime = t.Time, TradePrice = t.Price, TradeQty = t.Qty, NewQty = t.Change, TradeType = t.Type }).ToArray());
                else
                    Write(body, trades.Select(t => new TradeDetailItem { TradeTime = t.Time, TradePrice = t.Price, TradeQty = t.Qty, TradeType = t.Type }).ToArray());
            }
            if (Responsed != null)
                Responsed(this, new ResponseEventArgs<ResponseData>(new ResponseData { Command = command, Usable = ticks.Count > 0, Body = body.ToArray() }));
        }

        private List<Tick> Ticks(ExchangeType exchange, string stockId)
        {
            List<Tick> ticks = new List<Tick>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(',');
                if (f.Length < 7 || (ExchangeType)Enum.Parse(typeof(ExchangeType), f[0]) != exchange || f[1] != stockId)
                    continue;
                ticks.Add(new Tick
                {
                    Time = int.Parse(f[2]),
                    Price = float.Parse(f[3], CultureInfo.InvariantCulture),
                    Qty = float.Parse(f[4], CultureInfo.InvariantCulture),
                    Type = int.Parse(f[5]),
                    Change = float.Parse(f[6], CultureInfo.InvariantCulture)
                });
            }
            return ticks;
        }

        private static void Write<T>(Stream stream, params T[] items) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                foreach (T item in items)
                {
                    Marshal.StructureToPtr(item, buffer, false);
                    Marshal.Copy(buffer, bytes, 0, size);
                    stream.Write(bytes, 0, size);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
