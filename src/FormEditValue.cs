/*
 * A borderless modal popup asks for one string, int or double value, checks it when Enter is
 * pressed and reports whether it was accepted. A ShowDialog overload sets the type, initial text
 * and bounds. ShowDlg then sizes the form for the caption, optionally centres the box on the
 * mouse, clears the accept flag and runs the modal loop. The key handler parses and validates the
 * trimmed text and closes the form. Caption, width, position and excluded values are read only
 * while the form is shown, so SetParams or SetExceptValues must come before ShowDialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaLin
{
    public partial class FormEditValue : Form
    {
        public string Caption = "";

        /// <summary>
        /// Becomes true only when Enter passes every check; ShowDlg resets it, so each ShowDialog
        /// call returns the result of its own session.
        /// </summary>
        bool bOk = false;
        /// <summary>
        /// Set by the ShowDialog overload; it selects the parse rules, the cast used for excluded
        /// values and what Value returns.
        /// </summary>
        ValueTp Tp;
        int valInt;
        int minIVal, maxIVal;
        double valDouble;
        double minDVal, maxDVal;
        string valString;

        /// <summary>
        /// Values the user may not enter, rejected with ExMess; null disables the check. Each
        /// element is cast directly to the dialog's type, so boxed string, int or double elements
        /// must match that type.
        /// </summary>
        object[] ExVal;
        /// <summary>
        /// данные вводятся с учетом регистра, по умолчанию - регистр игнорируется
        /// </summary>
        public bool TakeRegister = false;
        string ExMess = "";
        /// <summary>
        /// Изменить ширину TextBox
        /// </summary>
        public void SetWidth(int w)
        {
            // Size limits are loosened so Width can change, then locked to the text box size so
            // the user cannot resize the form.
            if (w < 1) return;
            MinimumSize = new System.Drawing.Size(30, Height);
            MaximumSize = new System.Drawing.Size(3000, Height);
            Width = w;
            this.txbValue.Width = w;
            MinimumSize = txbValue.Size;
            MaximumSize = txbValue.Size;
        }
        /// <summary>
        /// Указать неоходимость позиционирования окна ввода в точке, соотв. расположению курсора
        /// </summary>
        public bool PosByCursor = true;
        public void SetParams(string Caption, int Wdth, object[] ExVal, string ExMess)
        {
            this.Caption = Caption;
            SetWidth(Wdth);
            this.ExVal = ExVal;
            this.ExMess = ExMess;
            // The box will be centred on the cursor when shown.
            PosByCursor = true;
        }
        public void SetParams(string Caption, int Wdth, object[] ExVal, string ExMess, int Top, int Left)
        {
            this.Caption = Caption;
            SetWidth(Wdth);
            this.ExVal = ExVal;
            this.ExMess = ExMess;
            // ShowDlg leaves Top and Left as given here.
            PosByCursor = false;
            this.Top = Top;
            this.Left = Left;
        }

        public void SetExceptValues(object[] ExVal, string ExMess)
        {
            this.ExVal = ExVal;
            this.ExMess = ExMess;
        }
        /// <summary>
        /// Значение, введенное в TextBox. Тип может быть int, double, string
        /// </summary>
        public object Value
        {
            get
            {
                // Read this only after ShowDialog returned true: every Enter press overwrites the
                // fields, even when the input is then rejected.
                if (Tp == ValueTp.String || Tp == ValueTp.StringNotEmpty) return valString;
                if (Tp == ValueTp.Int) return valInt;
                if (Tp == ValueTp.Float) return valDouble;
                return null;
            }
        }

        public FormEditValue()
        {
            InitializeComponent();
            // Locks the form to the text box size; ShowDlg recalculates it for the caption.
            MinimumSize = txbValue.Size;
            MaximumSize = txbValue.Size;
        }
        public bool ShowDialog(string InitialValue, bool NotNull)
        {
            valString = InitialValue;
            txbValue.Text = InitialValue;
            Tp = ValueTp.String;
            // With NotNull, text that is empty after trimming is refused.
            if (NotNull) Tp = ValueTp.StringNotEmpty;
            ShowDlg();
            return bOk;
        }

        public bool ShowDialog(int InitialValue, bool EmptyValue)
        {
            // With the full Int32 range, only parsing and excluded values can refuse input.
            return ShowDialog(InitialValue, EmptyValue, Int32.MinValue, Int32.MaxValue);
        }

        public bool ShowDialog(int InitialValue, bool EmptyValue, int minValue, int maxValue)
        {
            valInt = InitialValue;
            minIVal = minValue; maxIVal = maxValue;
            Tp = ValueTp.Int;
            // EmptyValue shows a blank box while valInt keeps InitialValue.
            txbValue.Text = EmptyValue ? "" : InitialValue.ToString();
            ShowDlg();
            return bOk;
        }
        public bool ShowDialog(double InitialValue, bool EmptyValue)
        {
            // Double.MinValue is the most negative finite double, so every finite number is in
            // range.
            return ShowDialog(InitialValue, EmptyValue, Double.MinValue, Double.MaxValue);
        }

        public bool ShowDialog(double InitialValue, bool EmptyValue, double minValue, double maxValue)
        {
            valDouble = InitialValue;
            minDVal = minValue; maxDVal = maxValue;
            Tp = ValueTp.Float;
            txbValue.Text = EmptyValue ? "" : InitialValue.ToString();
            ShowDlg();
            return bOk;
        }

        void ShowDlg()
        {
            if (Caption != "")
            {
                // Adds 15 pixels above the bottom-docked text box for the caption label.
                MinimumSize = new Size(txbValue.Width, txbValue.Height + 15);
                MaximumSize = new Size(txbValue.Width, txbValue.Height + 15);
                lblCaption.Visible = true;
                lblCaption.Text = Caption;
            }
            else
            {
                MinimumSize = txbValue.Size;
                MaximumSize = txbValue.Size;
                lblCaption.Visible = false;
            }
            if (PosByCursor)
            {
                // For example, a cursor at (10, 300) with a 158×20 box gives Top 290 and Left -69,
                // which is clamped to 0. Only the top and left screen edges are clamped.
                Top = System.Windows.Forms.Cursor.Position.Y - txbValue.Height / 2;
                Left = System.Windows.Forms.Cursor.Position.X - txbValue.Width / 2;
                if (Top < 0) Top = 0;
                if (Left < 0) Left = 0;
            }
            bOk = false;
            // Blocks until Close is called from the key handler.
            base.ShowDialog();
        }

        private void txbValue_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.IsInputKey = false;
                // Stored before any check, so a rejected entry still replaces valString.
                string sVal = txbValue.Text.Trim();
                valString = sVal;
                if (Tp == ValueTp.StringNotEmpty && sVal == "")
                {
                    MessageBox.Show("Поле не может быть пустым");
                    return;
                }
                if (Tp == ValueTp.Int)
                {
                    // TryParse uses the current culture, and ToString above uses it too.
                    if (!int.TryParse(sVal, out valInt)) { MessageBox.Show("Значение не является целым числом"); return; }
                    if (valInt < minIVal || valInt > maxIVal)
                    {
                        MessageBox.Show("Значение должно быть в диапазоне от " + minIVal + " до " + maxIVal + " включительно"); return;
                    }
                }
                if (Tp == ValueTp.Float)
                {
                    if (!Double.TryParse(sVal, out valDouble)) { MessageBox.Show("Значение не является числом"); return; }
                    if (valDouble < minDVal || valDouble > maxDVal)
                    {
                        MessageBox.Show("Значение должно быть в диапазоне от " + minDVal + " до " + maxDVal + " включительно"); return;
                    }
                }
                // Upper-cases only the copy used for the exclusion test; valString keeps the
                // user's case.
                if (!TakeRegister && (Tp == ValueTp.String || Tp == ValueTp.StringNotEmpty)) sVal = sVal.ToUpper();
                if (ExVal != null)
                {
                    bool bForbidden = false;
                    for (int i = 0; i < ExVal.Length; i++)
                    {
                        if (Tp == ValueTp.String || Tp == ValueTp.StringNotEmpty)
                        {
                            string exv = (string)ExVal[i];
                            // Excluded strings are upper-cased as well, so "abc" blocks "ABC"
                            // unless TakeRegister is set.
                            if (!TakeRegister) exv = exv.ToUpper(); 
                            if (exv == sVal) { bForbidden = true; break; }
                        }
                        if (Tp == ValueTp.Int)
                        {
                            int exv = (int)ExVal[i];
                            if (exv == valInt) { bForbidden = true; break; }
                        }
                        if (Tp == ValueTp.Float) 
                        {
                            double exv = (double)ExVal[i];
                            // Exact double equality, so 0.1 and a parsed 0.10000001 differ.
                            if (exv == valDouble) { bForbidden = true; break; }
                        }
                    }
                    // After any message the form stays open so the user can correct the value.
                    if (bForbidden) { MessageBox.Show(ExMess); return; }
                }

                bOk = true;
                Close();
            }
            // Closing without setting bOk makes ShowDialog return false.
            if (e.KeyCode == Keys.Escape)
            {
                e.IsInputKey = false;
                Close();
            }
        }

        enum ValueTp
        {
            /// <summary>
            /// As the first member, String is Tp's value before any ShowDialog call.
            /// </summary>
            String,
            StringNotEmpty,
            Int,
            Float
        }

    }
}
