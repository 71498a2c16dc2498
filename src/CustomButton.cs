/*
 * Claims the four arrow keys as input keys, so they raise this button's own key events rather than
 * moving focus to another control.
 */
using System.Windows.Forms;

namespace BRITEZA.RENRILIN.AddIns {
    public class CustomButton : Button {
        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }
    }
}
