// Stand-in for the client SDK's entities (BRITEZA.RENRILIN.Entity): security codes, the data the
// client keeps for each security, and the items that the quote server sends packed to 1 byte.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRITEZA.RENRILIN.Entity
{
    public enum ExchangeType : byte { SH = 1, SSE = 1, SZ = 2, GZQH = 3, CFFEX = 3, DCE = 4 }

    public enum InstrumentType { Stock, Index, Fund, ETF, LOF, Warrant, Bond, Future }

    public class StockCode
    {
        public StockCode(ExchangeType exchange, string stockId)
        {
            Exchange = exchange;
            StockId = stockId;
        }

        public ExchangeType Exchange { get; private set; }
        public string StockId { get; private set; }

        /// <summary>
        /// The id may be read back from zero-padded bytes, so trailing '\0' does not count.
        /// </summary>
        public bool Equals(ExchangeType exchange, string stockId)
        {
            return Exchange == exchange && StockId == stockId.TrimEnd('\0');
        }

        public override bool Equals(object obj)
        {
            StockCode other = obj as StockCode;
            return other != null && Equals(other.Exchange, other.StockId);
        }

        public override int GetHashCode()
        {
            return (int)Exchange ^ StockId.GetHashCode();
        }
    }

    public class StockInfo
    {
        public string StockId { get; set; }
        public string Symbol { get; set; }
        public InstrumentType InstrumentType { get; set; }
        public double PrevClosePx { get; set; }
        public int Decimals { get; set; }
        public bool IsIndex { get; set; }
    }

    /// <summary>
    /// What the client holds for one security, one value a type: its StockInfo, and its
    /// MinuteDataItem[] once minute data has come.
    /// </summary>
    public class StockData
    {
        private readonly Dictionary<Type, object> values = new Dictionary<Type, object>();

        public T Get<T>()
        {
            object value;
            return values.TryGetValue(typeof(T), out value) ? (T)value : default(T);
        }

        public void Set<T>(T value)
        {
            values[typeof(T)] = value;
        }
    }

    public class StockItem<T>
    {
        public StockItem(StockCode stockCode)
        {
            StockCode = stockCode;
        }

        public StockCode StockCode { get; private set; }
    }

    public struct MinuteDataItem
    {
        public int TimeStamp;
        public float LastPx;
        public float Volume;
        public double Amount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PriceDetailItem
    {
        public double Price;
        public float Volumn;
        public float InnerVolume;
        public float OuterVolume;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PriceDetailItem_GZQH
    {
        public double Price;
        public float Volumn;
        public float InnerVolume;
        public float OuterVolume;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TradeSummary
    {
        public float BullOpenVol;
        public float BearOpenVol;
        public float BullChangeVol;
        public float BearChangeVol;
        public float BearCloseVol;
        public float BullCloseVol;
        public float DoubleOpenVol;
        public float DoubleCloseVol;
        public float TotalTradeVol;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TradeDetailItem
    {
        public int TradeTime;
        public float TradePrice;
        public float TradeQty;
        public int TradeType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TradeDetailItem_GZQH
    {
        public int TradeTime;
        public float TradePrice;
        public float TradeQty;
        public float NewQty;
        public int TradeType;
    }
}
