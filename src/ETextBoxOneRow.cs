/*
 * Wraps a single-line TextBox that fills the user control, and forwards the control's Text
 * property to it. When ExitByEsc is true, Escape disables the box through Exit, and a mouse press
 * on the control itself enables and focuses it again.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaLin
{
    public partial class ETextBoxOneRow : UserControl
    {
        private bool pExitByEsc = true;
        /// <summary>
        /// 单击Escape键时，使得该控件只读
        /// </summary>
        [DefaultValue(true)]
        public bool ExitByEsc
        {
            get { return pExitByEsc; }
            set { pExitByEsc = value; }
        }

        public ETextBoxOneRow()
        {
            InitializeComponent();
        }

        public override string Text
        {
            get
            {
                return txb.Text;
            }
            set
            {
                txb.Text = value;
            }
        }

        public void Exit()
        {
            // Saves the background before disabling and assigns it again, so the box keeps that
            // color while disabled.
            Color c = txb.BackColor;
            txb.Enabled = false;
            txb.BackColor = c;
        }

        private void ETextBoxOneRow_MouseDown(object sender, MouseEventArgs e)
        {
            txb.Enabled = true;
            txb.Focus();
        }

        /// <summary>
        /// The only handler wired to the inner box, so no key or text events reach users of this
        /// control.
        /// </summary>
        private void txb_KeyDown(object sender, KeyEventArgs e)
        {
            if (ExitByEsc && e.KeyCode == Keys.Escape)
            {
                Exit();
            }
        }
    }
}
