// Stand-in for the trading client's SDK, written from what the add-ins call: the attributes by which
// the client finds an add-in's parts (they only carry their arguments), the quote interface and its
// reply, the chart control, and the client's stock list and byte helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BRITEZA.RENRILIN.Entity;

namespace BRITEZA.RENRILIN.AddIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInPartAttribute : Attribute
    {
        public AddInPartAttribute(params string[] values) { Values = values; }
        public string[] Values { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AddInParameterAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Event)]
    public class LinkageEventPublicationAttribute : Attribute
    {
        public LinkageEventPublicationAttribute(string topic) { Topic = topic; }
        public string Topic { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LinkageEventSubscriptionAttribute : Attribute
    {
        public LinkageEventSubscriptionAttribute(string topic) { Topic = topic; }
        public string Topic { get; private set; }
    }
}

namespace BRITEZA.RENRILIN.IoC
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DependencyAttribute : Attribute { }
}

namespace BRITEZA.RENRILIN.MVC.EventBroker
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic) { Topic = topic; }
        public string Topic { get; private set; }
    }

    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs(T data) { Data = data; }
        public T Data { get; private set; }
    }
}

namespace BRITEZA.RENRILIN.Entity.Interface
{
    public interface IStockQuote
    {
        void Request(int command, byte[] body);
        void RequestMinuteData(ExchangeType exchange, string stockId, int count);
    }

    public class ResponseData
    {
        public int Command { get; set; }
        public bool Usable { get; set; }
        public byte[] Body { get; set; }
    }

    public class ResponseEventArgs<T> : EventArgs
    {
        public ResponseEventArgs(T data) { Data = data; }
        public T Data { get; private set; }
    }
}

namespace BRITEZA.RENRILIN.Controls
{
    /// <summary>
    /// A chart control: painting hands the client area to OnDraw, and a click gives it the focus.
    /// </summary>
    public class JChart : UserControl
    {
        public JChart()
        {
            DoubleBuffered = true;
        }

        protected virtual void OnDraw(Graphics g, RectangleF bounds) { }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            OnDraw(e.Graphics, ClientRectangle);
        }

        /// <summary>
        /// Repaints; callable before the handle exists and from any thread.
        /// </summary>
        public void Draw()
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(Invalidate));
            else
                Invalidate();
        }
    }
}

namespace BRITEZA.RENRILIN.Client.Common
{
    /// <summary>
    /// The client's stock list, read once from stocks.csv beside the program: a line a security,
    /// exchange,id,symbol,instrument type,previous close,decimals,index (1) or not (0).
    /// </summary>
    public static class StockDA
    {
        private static Dictionary<StockCode, StockData> stocks;

        public static StockData Get(StockCode code)
        {
            if (stocks == null)
            {
                stocks = new Dictionary<StockCode, StockData>();
                foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stocks.csv")))
                {
                    string[] f = line.Split(',');
                    StockData sd = new StockData();
                    sd.Set(new StockInfo
                    {
                        StockId = f[1],
                        Symbol = f[2],
                        InstrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), f[3]),
                        PrevClosePx = double.Parse(f[4], CultureInfo.InvariantCulture),
                        Decimals = int.Parse(f[5]),
                        IsIndex = f[6] == "1"
                    });
                    stocks[new StockCode((ExchangeType)Enum.Parse(typeof(ExchangeType), f[0]), f[1])] = sd;
                }
            }
            StockData data;
            return stocks.TryGetValue(code, out data) ? data : null;
        }
    }

    public static class BinaryUtility
    {
        public static T GetObject<T>(byte[] bytes, int offset) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (offset < 0 || offset + size > bytes.Length)
                throw new ArgumentOutOfRangeException("offset");
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject() + offset, typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static T[] GetObjects<T>(byte[] bytes, int offset, int count) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            T[] items = new T[count];
            for (int i = 0; i < count; i++)
                items[i] = GetObject<T>(bytes, offset + i * size);
            return items;
        }
    }

    public static class UnicodeUtility
    {
        /// <summary>
        /// The UTF-16 bytes of text, padded with zeros or cut to length.
        /// </summary>
        public static byte[] GetBytes(string text, int length)
        {
            byte[] bytes = new byte[length];
            byte[] textBytes = Encoding.Unicode.GetBytes(text);
            Array.Copy(textBytes, bytes, Math.Min(length, textBytes.Length));
            return bytes;
        }
    }
}
