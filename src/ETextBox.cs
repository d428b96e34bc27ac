/*
 * Wraps a multiline, vertically scrolling TextBox that fills the user control, and re-raises its
 * text, key and mouse events as public txb-prefixed events. Each of these events has the user
 * control, not the inner box, as sender. When ExitByEsc is true, Escape disables the inner box
 * through Exit. A mouse press on the control itself enables and focuses it again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaLin
{
    [ToolboxBitmap(typeof(ETextBox), "ETextBox.bmp"),
     DefaultEvent("txbTextChanged")]
    public partial class ETextBox : UserControl
    {
        /// <summary>
        /// Backs ExitByEsc and starts true, matching the DefaultValue attribute, so Escape disables
        /// the box unless this is turned off.
        /// </summary>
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
        public ETextBox()
        {
            InitializeComponent();
        }

        public event EventHandler txbTextChanged;
        /// <summary>
        /// Every forwarding handler follows this pattern: when there is a subscriber, it passes the
        /// inner box's event arguments on unchanged but with this control as sender.
        /// </summary>
        private void txb_TextChanged(object sender, EventArgs e)
        {
            if (txbTextChanged != null)
            {
                txbTextChanged(this, e);
            }
        }

        public event KeyEventHandler txbKeyDown;
        private void txb_KeyDown(object sender, KeyEventArgs e)
        {
            if (txbKeyDown != null)
            {
                txbKeyDown(this, e);
            }
            // Runs after txbKeyDown subscribers, so they see Escape while the box is still
            // enabled.
            if (ExitByEsc && e.KeyCode == Keys.Escape)
            {
                Exit();
            }
        }
        public event KeyPressEventHandler txbKeyPress;
        private void txb_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (txbKeyPress != null)
            {
                txbKeyPress(this, e);
            }
        }

        public event KeyEventHandler txbKeyUp;
        private void txb_KeyUp(object sender, KeyEventArgs e)
        {
            if (txbKeyUp != null)
            {
                txbKeyUp(this, e);
            }
        }

        public event EventHandler txbMouseLeave;
        private void txb_MouseLeave(object sender, EventArgs e)
        {
            if (txbMouseLeave != null)
            {
                txbMouseLeave(this, e);
            }
        }

        public event EventHandler txbMouseEnter;
        private void txb_MouseEnter(object sender, EventArgs e)
        {
            if (txbMouseEnter != null)
            {
                txbMouseEnter(this, e);
            }
        }

        public event MouseEventHandler txbMouseDown;
        private void txb_MouseDown(object sender, MouseEventArgs e)
        {
            if (txbMouseDown != null)
            {
                txbMouseDown(this, e);
            }
        }

        public event MouseEventHandler txbMouseMove;
        private void txb_MouseMove(object sender, MouseEventArgs e)
        {
            if (txbMouseMove != null)
            {
                txbMouseMove(this, e);
            }
        }

        public event MouseEventHandler txbMouseUp;
        private void txb_MouseUp(object sender, MouseEventArgs e)
        {
            if (txbMouseUp != null)
            {
                txbMouseUp(this, e);
            }
        }

        public event MouseEventHandler txbMouseWheel;
        private void txb_MouseWheel(object sender, MouseEventArgs e)
        {
            if (txbMouseWheel != null)
            {
                txbMouseWheel(this, e);
            }
        }

        /// <summary>
        /// Reads and writes the inner box directly, so setting a different value also raises
        /// txbTextChanged through txb_TextChanged.
        /// </summary>
        public string Txt
        {
            get { return txb.Text; }
            set { txb.Text = value; }
        }

        public void Exit()
        {
            // Reads the background before disabling and assigns it again afterwards, so the box
            // keeps that color as its set background while it cannot be edited.
            Color c = txb.BackColor;
            txb.Enabled = false;
            txb.BackColor = c;
        }

        /// <summary>
        /// Undoes Exit: a mouse press on the user control itself enables the inner box and moves
        /// focus into it.
        /// </summary>
        private void ETextBox_MouseDown(object sender, MouseEventArgs e)
        {
            txb.Enabled = true;
            txb.Focus();
        }
    }
}
