// Stand-in for DevExpress, a commercial package that no registry here serves: the scroll bar and the
// look-and-feel component that the add-ins use, and nothing more.
using System;
using System.ComponentModel;

namespace DevExpress.XtraEditors
{
    public class VScrollBar : System.Windows.Forms.VScrollBar
    {
        /// <summary>
        /// The bar never takes the focus from the control it scrolls.
        /// </summary>
        public VScrollBar()
        {
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
            TabStop = false;
        }

        /// <summary>
        /// A value outside Minimum..Maximum is kept within them.
        /// </summary>
        public new int Value
        {
            get { return base.Value; }
            set { base.Value = Math.Max(Minimum, Math.Min(Maximum, value)); }
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public class DefaultLookAndFeel : Component
    {
        private readonly UserLookAndFeel lookAndFeel = new UserLookAndFeel();

        public DefaultLookAndFeel(IContainer container)
        {
            container.Add(this);
        }

        public UserLookAndFeel LookAndFeel
        {
            get { return lookAndFeel; }
        }
    }

    public class UserLookAndFeel
    {
        public string SkinName { get; set; }
    }
}
