/*
 * Checks that pressing Down on a focused CustomButton is not taken as dialog navigation: the key
 * reaches the button's own KeyDown handler and the focus stays on it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BRITEZA.RENRILIN.AddIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CustomButtonTests
{
    [Fact]
    public void ArrowKeyReachesKeyDownInsteadOfMovingFocus()
    {
        using (Form form = new Form())
        {
            CustomButton first = new CustomButton();
            form.Controls.Add(first);
            // The second button gives the arrow key another control to move the focus to.
            form.Controls.Add(new CustomButton { Top = 40 });
            // Showing the form creates the handles and makes the buttons visible, which Focus and
            // first.Handle need.
            form.Show();
            first.Focus();
            Keys pressed = Keys.None;
            first.KeyDown += (sender, e) => pressed = e.KeyCode;
            // As the message loop does: a key that PreProcessMessage leaves goes to the control.
            Message m = Message.Create(first.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Down, IntPtr.Zero);
            Assert.False(first.PreProcessMessage(ref m));
            // WndProc is protected, so it is called by reflection to deliver the WM_KEYDOWN, which
            // raises KeyDown.
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(first, new object[] { m });
            Assert.Equal(Keys.Down, pressed);
            Assert.True(first.Focused);
        }
    }
}
