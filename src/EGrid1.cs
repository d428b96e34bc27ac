/*
 * Lays out a fixed 3-by-3 grid of bordered labels inside a 3D-bordered panel, with column widths
 * and row heights held in two resizable int arrays. Each sizing method writes new values, then
 * calls ReSetPosLbl, which repositions every label and resizes the panel to fit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaLin
{
    public class EGrid1 : System.Windows.Forms.Panel
    {

        /// <summary>
        /// ReSetPosLbl loops over W and H, so the lengths of clW and clH must not exceed the
        /// dimensions of lbl.
        /// </summary>
        public int W { get { return clW.Length; } }
        public int H { get { return clH.Length; } }
        public Label[,] lbl = new Label[3, 3];

        private FldSize clW;
        private FldSize clH;

        public FldSize ColWidth
        {
            get { return clW; }
            set { clW = value; ReSetPosLbl(); }
        }

        public void SetColWidth(int indCol, int newSize)
        {
            clW[indCol] = newSize;
            ReSetPosLbl();
        }

        public void SetColWidth(int[] newSize)
        {
            // newSize needs at least clW.Length entries; any extra entries are ignored.
            for (int i = 0; i < clW.Length; i++) clW[i] = newSize[i];
            ReSetPosLbl();
        }

        public void SetRowHeight(int indRow, int newSize)
        {
            clH[indRow] = newSize;
            ReSetPosLbl();
        }

        public void SetRowHeight(int[] newSize)
        {
            for (int i = 0; i < clH.Length; i++) clH[i] = newSize[i];
            ReSetPosLbl();
        }

        private void ReSetPosLbl()
        {
            int posX = 3;
            int posY = 3;

            for (int i = 0; i < W; i++)
            {
                // posY restarts for each column, so after the loops it holds the total height of
                // the last column.
                posY = 3;
                for (int j = 0; j < H; j++)
                {
                    // Labels are one pixel larger than their cells so neighbouring borders
                    // overlap. With default widths of 30, columns start at x = 3, 33 and 63.
                    lbl[i, j].Size = new Size(clW[i] + 1, clH[j] + 1);
                    lbl[i, j].Location = new Point(posX, posY);
                    posY += clH[j];
                }
                posX += clW[i];
            }
            // With default widths, posX ends at 93 and the panel is 99 wide: a 3-pixel offset plus
            // 6 extra.
            this.Size = new Size(posX + 6, posY + 6);
        }

        public EGrid1()
        {
            int W = 3;
            int H = 3;

            lbl = new Label[W, H];
            clW = new FldSize(W);
            clH = new FldSize(H);
            this.BorderStyle = BorderStyle.Fixed3D;
            for (int i = 0; i < W; i++)
            {
                clW[i] = 30;
                for (int j = 0; j < H; j++)
                {
                    clH[j] = 15;
                    lbl[i, j] = new Label();
                    lbl[i, j].AutoSize = false;
                    lbl[i, j].BorderStyle = BorderStyle.FixedSingle;
                    lbl[i, j].Text = "";
                    this.Controls.Add(lbl[i, j]);
                }
            }
            ReSetPosLbl();
        }
        public class FldSize
        {
            private int[] val;

            public FldSize(int size)
            {
                val = new int[size];
            }

            public int this[int ind]
            {
                get { return val[ind]; }
                set { val[ind] = value; }
            }

            public int Length
            {
                get { return val.Length; }
                // Array.Resize keeps existing values and zero-fills any new slots.
                set { Array.Resize<int>(ref val, value); }
            }
        }
    }
}
