/*
 * Test harness for the views. RecordingStyle turns each draw call into a record tagged with the
 * view being painted. Start builds the example form with that style and a tick file, finds the
 * price view, the trade view and the code box, watches both views and shows the form. Tests then
 * pump messages with PumpUntil or Redrawn and reach private members with Field and Call. Dispose
 * closes the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRITEZA.RENRILIN.AddIns;
using BRITEZA.RENRILIN.Entity;
using Xunit;

/// <summary>
/// Records what is drawn, and for which view: a view's Paint event comes just before its OnDraw,
/// and starts its record anew.
/// </summary>
public class RecordingStyle : Style
{
    /// <summary>
    /// One draw call; a null Text marks a filled rectangle rather than a string.
    /// </summary>
    public class Drawn
    {
        public Control View;
        public string Text;
        public RectangleF Rect;
        public Color Color;
    }

    /// <summary>
    /// Null until a watched view starts painting, so draws done outside any watched paint are
    /// recorded under null.
    /// </summary>
    public Control Painting;
    public readonly List<Drawn> All = new List<Drawn>();

    public override void DrawString(string text, Color color, RectangleF rect, StringAlignment alignment, Graphics g)
    {
        // Nothing reaches the Graphics; the call is only recorded.
        All.Add(new Drawn { View = Painting, Text = text, Rect = rect, Color = color });
    }

    public override void FillRectangle(RectangleF rect, Color color, Graphics g)
    {
        All.Add(new Drawn { View = Painting, Rect = rect, Color = color });
    }

    public void Watch(Control view)
    {
        // Clearing the view's old records when its paint starts means its texts always reflect its
        // latest paint only.
        view.Paint += (sender, e) =>
        {
            Painting = view;
            All.RemoveAll(d => d.View == view);
        };
    }

    public List<string> Texts(Control view)
    {
        return All.Where(d => d.View == view && d.Text != null).Select(d => d.Text).ToList();
    }
}

/// <summary>
/// The start's form, shown, with the views as Program joins them.
/// </summary>
public class Start : IDisposable
{
    public static readonly string Ticks = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ticks.csv");
    public readonly RecordingStyle Style = new RecordingStyle();
    public readonly Form Form;
    public readonly PriceView Price;
    public readonly TradeDetailView Trade;
    public readonly TextBox CodeBox;

    public Start(string tickFile = null)
    {
        // A Windows Forms context makes posted callbacks run on this thread when DoEvents pumps
        // the queue.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Form = Example.Program.CreateForm(Style, tickFile ?? Ticks);
        // Single throws unless the form holds exactly one control of the type.
        Price = Form.Controls.OfType<PriceView>().Single();
        Trade = Form.Controls.OfType<TradeDetailView>().Single();
        CodeBox = Form.Controls.OfType<TextBox>().Single();
        Style.Watch(Price);
        Style.Watch(Trade);
        // Showing the form creates the handles, so paints and posted callbacks can run.
        Form.Show();
    }

    public void PumpUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Checks the condition before each pump and fails after 10 seconds; the 5 ms sleep keeps
        // the loop from spinning.
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for the views");
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Pumps until the view has painted again by itself and done holds.
    /// </summary>
    public void Redrawn(Control view, Func<bool> done)
    {
        bool painted = false;
        PaintEventHandler handler = (sender, e) => painted = true;
        // The handler is attached before pumping, so only paints from this point count; removing
        // it afterwards keeps handlers from piling up across calls.
        view.Paint += handler;
        PumpUntil(() => painted && done());
        view.Paint -= handler;
    }

    public static object Field(object target, string name)
    {
        // Reads a private instance field by name; an unknown name leaves GetField returning null,
        // and the GetValue call then throws.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    public static void Call(object target, string method, EventArgs e)
    {
        // Finds a non-public instance method taking the argument's runtime type and invokes it
        // directly.
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });
    }

    public void Dispose()
    {
        Form.Dispose();
    }
}
