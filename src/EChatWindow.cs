/*
 * A Windows Forms control that shows chat text with inline tags for color, font style and animated
 * images, with its own scrollbar. Text is broken into positioned line segments by
 * TextStlitter.SplText against the usable width, and GetSizeTag gives the size of each tag. Every
 * change to text, font or size runs the same order: split, ResetScroll, pin to the bottom if
 * requested, then DrawAll. DrawAll composes everything into an off-screen bitmap and then copies
 * it to the window. A 50 ms timer reads the elapsed time from Utility, advances every EGif and
 * repaints only when an image drawn in the last pass asks for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

namespace SelsaLin
{
    /// <summary>
    /// Static high-resolution stopwatch. Its state is shared by every caller in the process, so
    /// each call measures from whichever call came before it.
    /// </summary>
    class Utility
    {
        static bool isTimerInitialized = false;
        static long lTicksPerSec = 0;
        static long lLastElapsedTime = 0;

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceFrequency(ref long PerformanceFrequency);

        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        static extern bool QueryPerformanceCounter(ref long PerformanceCount);

        /// <summary>
        /// Returns the seconds since the previous call. The first call returns 0 because it sets
        /// the last timestamp to the current one.
        /// </summary>
        public static float GetElapsedTime()
        {
            long lPresentTime = 0;
            QueryPerformanceCounter(ref lPresentTime); //Получение текущего времени

            //При первом запуске
            if (isTimerInitialized == false)
            {
                lTicksPerSec = 0;
                QueryPerformanceFrequency(ref lTicksPerSec); //Получение количества отсчетов в секунду

                lLastElapsedTime = lPresentTime;

                isTimerInitialized = true;
            }

            //Вычисление истекшего времени в секундах
            double elapsed = (double)(lPresentTime - lLastElapsedTime) / lTicksPerSec;
            lLastElapsedTime = lPresentTime;

            return (float)elapsed;
        }
    }
}



namespace SelsaLin
{
    [ToolboxBitmap(typeof(EChatWindow), "EWindowChatIcon.bmp")]
    public class EChatWindow : Control
    {
        /// <summary>
        /// bScroll says whether the scrollbar is shown. scrPos and scrMax are pixel offsets into
        /// the content, with scrPos kept in [0, scrMax]. scrDown is true while the thumb is being
        /// dragged.
        /// </summary>
        bool bScroll;
        int scrPos;
        int scrMax;
        bool scrDown;
        int scrW = 20;
        float elTime;
        string FPS = "";
        /// <summary>
        /// Draws a 1 px inner frame in the back color, so it is kept in sync by the BackColor
        /// setter.
        /// </summary>
        Pen pnBk = new Pen(SystemColors.Control);
        Pen pnBrd = new Pen(Color.SkyBlue);

        #region Properties - Свойства

        bool scrBtm = false;
        [DefaultValue(false)]
        public bool ScrollAlwaysInBottom
        {
            get
            {
                return scrBtm;
            }
            set
            {
                // Turning this on jumps to the bottom at once. The other mutators re-pin to the
                // bottom after every relayout while it stays on.
                scrBtm = value;
                if (scrBtm)
                {
                    scrPos = scrMax;
                    DrawAll();
                }
            }
        }

        /// <summary>
        /// Indexed by the style number used in DrawAll: 0 normal, 1 bold, 2 italic, 3 bold italic.
        /// </summary>
        Font[] fnt = {
            new Font("Arial", 10),
            new Font("Arial", 10, FontStyle.Bold),
            new Font("Arial", 10, FontStyle.Italic),
            new Font("Arial", 10, FontStyle.Bold | FontStyle.Italic)
        };
        [DefaultValue(10.0f)]
        public float FontSize
        {
            get
            {
                return fnt[0].Size;
            }
            set
            {
                // Sizes below 1 are ignored and leave the current fonts in place.
                if (value < 1.0f)
                {
                    return;
                }

                // The old fonts are disposed before being replaced. Line metrics come from fnt[0],
                // so the text is re-split afterwards.
                foreach (Font f in fnt)
                {
                    f.Dispose();
                }
                fnt[0] = new Font("Arial", value);
                fnt[1] = new Font("Arial", value, FontStyle.Bold);
                fnt[2] = new Font("Arial", value, FontStyle.Italic);
                fnt[3] = new Font("Arial", value, FontStyle.Bold | FontStyle.Italic);

                SplitAllText();
                ResetScroll();
                if (scrBtm)
                {
                    scrPos = scrMax;
                }
                DrawAll();
            }
        }

        /// <summary>
        /// Makes the first paint with a real size redo the layout.
        /// </summary>
        bool bFirst = true;
        List<TextStlitter.StringList> sl = new List<TextStlitter.StringList>();
        public override string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;

                SplitAllText();
                ResetScroll();
                if (scrBtm)
                {
                    scrPos = scrMax;
                }
                DrawAll();
            }
        }

        string text = "";
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value; 
                pnBk.Color = BackColor;
                DrawAll();
            }
        }
        [DefaultValue(typeof(Color), "SkyBlue")]
        public Color BorderColor
        {
            get
            {
                return pnBrd.Color;
            }
            set
            {
                pnBrd.Color = value;
                DrawAll();
            }
        }
        #endregion

        #region Constructors OverRiders - Конструктор
        Timer tmr = new Timer();
        public List<EGif> imL = new List<EGif>();
        /// <summary>
        /// The time is passed to Run in milliseconds. Run is evaluated before the drawn flag, so
        /// every image advances even when it is off screen. Only images drawn in the last paint can
        /// trigger a repaint. On the very first tick elTime is 0, so FPS becomes an infinite value
        /// rather than an error.
        /// </summary>
        protected void tmr_tick(Object sender, EventArgs e)
        {
            elTime = Utility.GetElapsedTime();
            FPS = (1.0f / elTime).ToString("F2");
            bool bdraw = false;
            for (int i = 0; i < imL.Count; i++)
            {
                if (imL[i].Run(elTime * 1000d) && imL[i].b)
                {
                    bdraw = true;
                }
            }
            if (bdraw)
            {
                DrawAll();
            }
        }
        public EChatWindow()
        {
            // The timer starts at construction and ticks every 50 ms.
            tmr.Interval = 50;
            tmr.Enabled = true;
            tmr.Tick += new EventHandler(tmr_tick);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tmr.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Override Functions - основные функции для управления компонентом
        protected override void OnPaint(PaintEventArgs e)
        {
            // The supplied Graphics is not used; DrawAll paints through its own window handle.
            DrawAll();
        }

        protected override void OnResize(EventArgs e)
        {
            // The usable width changed, so lines are re-split and the scroll range is recomputed.
            SplitAllText();
            ResetScroll();
            DrawAll();
            base.OnResize(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (bScroll)
            {
                if (e.X > Width - scrW)
                {
                    // Moves the click to the thumb's centre (half of the 16 px thumb plus 1) and
                    // scales track pixels to content pixels. For example, with Height 200 and
                    // content bottom 500, the ratio is 310/178 ≈ 1.742, so a click at Y=100 gives
                    // 91*1.742 ≈ 158.
                    scrPos = e.Y - (scrW - 4) / 2 - 1;
                    scrPos = (int)(scrPos * PointScrOnPixel());
                    if (scrPos < 0)
                    {
                        scrPos = 0;
                    }
                    if (scrPos > scrMax)
                    {
                        scrPos = scrMax;
                    }
                    DrawAll();
                    // Starts a drag that OnMouseMove follows until any mouse-up clears scrDown.
                    scrDown = true;
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (bScroll)
            {
                if (scrDown)
                {
                    scrPos = e.Y - (scrW - 4) / 2 - 1;
                    scrPos = (int)(scrPos * PointScrOnPixel());
                    if (scrPos < 0) { scrPos = 0; }
                    if (scrPos > scrMax) { scrPos = scrMax; }
                    DrawAll();
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            scrDown = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
        }
        #endregion

        private void SplitAllText()
        {
            sl.Clear();
            if (bScroll)
            {
                // Leaves a 5 px margin on each side, because segments are drawn at x+5, and also
                // leaves room for the scrollbar while it is shown.
                TextStlitter.SplText(sl, text, Width - 10 - scrW, fnt[0], GetSizeTag);
            }
            else
            {
                TextStlitter.SplText(sl, text, Width - 10, fnt[0], GetSizeTag);
            }
        }

        /// <summary>
        /// Appends the new lines after the existing ones without clearing, so only the added string
        /// is laid out.
        /// </summary>
        private void SplitAddText(string str)
        {
            if (bScroll)
            {
                TextStlitter.SplText(sl, str, Width - 10 - scrW, fnt[0], GetSizeTag);
            }
            else
            {
                TextStlitter.SplText(sl, str, Width - 10, fnt[0], GetSizeTag);
            }
        }

        public void AddText(string s)
        {
            SplitAddText(s);
            // Layout happens before the append, and the stored text is kept whole so that later
            // full re-splits give the same result.
            text = text + s;

            ResetScroll();
            if (scrBtm) 
            {
                scrPos = scrMax;
            }

            DrawAll();
        }

        /// <summary>
        /// Image tags take the image size plus 5 px of height. Color and style tags take no space.
        /// (-1,-1) is returned when no tag form matches.
        /// </summary>
        private Size GetSizeTag(string s)
        {
            int ind = GetImageIdByTag(s);
            if (ind != -1)
            {
                return new Size(imL[ind].Width, imL[ind].Height + 5);
            }
            if (GetColorByTag(s) != Color.Transparent)
            {
                return new Size(0, 0);
            }
            if (GetStyleByTag(s) != 0)
            {
                return new Size(0, 0);
            }
            return new Size(-1, -1);
        }

        private char GetStyleByTag(string s)
        {
            // Any 3-character tag counts as a style tag and yields its middle character. DrawAll
            // only acts on n, b, i and m.
            if (s.Length != 3)
            {
                return '\0';
            }
            return s[1];
        }

        private int GetImageIdByTag(string s)
        {
            int num = 0;
            // Needs a 5-character tag whose characters 1-3 parse as a number that is a valid index
            // into imL. For example, "012" there gives 12 only if imL has at least 13 entries.
            if (s.Length == 5 && int.TryParse(s.Substring(1, 3), out num) && num >= 0 & num < imL.Count)
            {
                return num;
            }
            else
            {
                return -1;
            }
        }

        private Color GetColorByTag(string s)
        {
            // Expects a 17-character tag with "clr" at positions 1-3 and three components at 5-7,
            // 9-11 and 13-15. Positions 4, 8, 12 and 16 are not checked. byte.TryParse rejects
            // values above 255. Transparent is the "not a color tag" result.
            if (s.Length != 17)
            {
                return Color.Transparent;
            }

            if (s.Substring(1, 3) != "clr")
            {
                return Color.Transparent;
            }

            byte r = 0, g = 0, b = 0;
            if (!byte.TryParse(s.Substring(5, 3), out r))
            {
                return Color.Transparent;
            }
            if (!byte.TryParse(s.Substring(9, 3), out g))
            {
                return Color.Transparent;
            }
            if (!byte.TryParse(s.Substring(13, 3), out b))
            {
                return Color.Transparent;
            }
            return Color.FromArgb(r, g, b);
        }

        private void DrawAll()
        {
            if (Width == 0 || Height == 0)//Почему-то при первом рисовании ширина = 0
            {
                return;
            }
            // The first paint that happens with a real size re-assigns the current Text, which
            // splits the text against the actual width and resets the scroll.
            if (bFirst)
            {
                bFirst = false;
                Text = text;
            }

            // Clears every drawn flag so that, after this pass, only images actually drawn are
            // marked for timer repaints.
            for (int i = 0; i < imL.Count; i++)
            {
                imL[i].b = false;
            }

            Graphics gr = Graphics.FromHwnd(Handle);
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics grb = Graphics.FromImage(bmp);
            grb.Clear(BackColor);
            grb.TextRenderingHint = TextRenderingHint.AntiAlias;
            // Color and style restart as black and normal on each paint, then carry forward from
            // segment to segment in order.
            Color clr = Color.Black;
            int st = 0;
            for (int i = 0; i < sl.Count; i++)
            {
                for (int j = 0; j < sl[i].strL.Count; j++)
                {
                    // A line spans from y - shH to y + h in content coordinates. It is drawn when
                    // that span overlaps the visible window from scrPos to scrPos + Height. Tags
                    // are applied only inside this test, so color and style come only from tags in
                    // lines that pass it.
                    int max = sl[i].y + sl[i].h;
                    int min = sl[i].y - sl[i].shH;
                    if (max >= scrPos && min <= scrPos + Height)
                    {
                        if (sl[i].strL[j].tag)
                        {
                            int id = GetImageIdByTag(sl[i].strL[j].s);
                            if (id != -1)
                            {
                                // Aligns the image's bottom with the line's bottom, so images
                                // taller than the line extend upward.
                                grb.DrawImage(imL[id].ActBmp, sl[i].strL[j].x + 5, sl[i].y - scrPos - (imL[id].Height - sl[i].h));
                                imL[id].b = true;
                                continue;
                            }
                            Color c = GetColorByTag(sl[i].strL[j].s);
                            if (c != Color.Transparent)
                            {
                                clr = c;
                                continue;
                            }
                            char style = GetStyleByTag(sl[i].strL[j].s);
                            if (style != 0)
                            {
                                if (style == 'n') { st = 0; }
                                if (style == 'b') { st = 1; }
                                if (style == 'i') { st = 2; }
                                if (style == 'm') { st = 3; }
                                continue;
                            }
                        }
                        TextRenderer.DrawText(grb, sl[i].strL[j].s, fnt[st], new Point(sl[i].strL[j].x + 5, sl[i].y - scrPos), clr);
                    }
                }
            }
            // The scrollbar, the outer border and the inner back-color frame are drawn last, over
            // the text. The frame's width leaves out the scrollbar.
            DrawScroll(grb);
            grb.DrawRectangle(pnBrd, 0, 0, Width - 1, Height - 1);
            int wid = Width - 3;
            if (bScroll) { wid -= scrW; }
            grb.DrawRectangle(pnBk, 1, 1, wid, Height - 3);
            gr.DrawImage(bmp, 0, 0);
            bmp.Dispose();
            grb.Dispose();
            gr.Dispose();
        }

        /// <summary>
        /// Content pixels per track pixel: the scroll range divided by the track length, Height - 2
        /// - scrW. It needs at least one line and is called only while bScroll is set.
        /// </summary>
        private double PointScrOnPixel()
        {
            int max = sl[sl.Count - 1].y + sl[sl.Count - 1].h;
            int dest = max - (Height - 10);
            return ((double)dest) / (Height - 2 - scrW);
        }

        private void ResetScroll()
        {
            int max;
            if (sl.Count == 0)
            {
                scrMax = 0;
            }
            else
            {
                max = sl[sl.Count - 1].y + sl[sl.Count - 1].h;
                // The scroll range is the content bottom minus the visible height less a 10 px
                // bottom padding.
                scrMax = max - (Height - 10);
            }
            if (scrMax < 0) { scrMax = 0; }
            if (scrPos > scrMax)
            { scrPos = scrMax; }
            // If a scrollbar is needed but hidden, or shown but not needed, it is flipped. The
            // text width then changes by scrW, so the text is re-split and the range recomputed
            // until the two agree.
            if ((!bScroll & scrMax > 0) || (bScroll & scrMax == 0))
            {
                bScroll = !bScroll;
                SplitAllText();
                ResetScroll();
            }
        }

        private void DrawScroll(Graphics gr)
        {
            if (!bScroll) { return; }
            gr.FillRectangle(Brushes.Thistle, Width - scrW, 1, scrW - 1, Height - 2);
            gr.DrawLine(pnBrd, Width - scrW, 1, Width - scrW, Height - 2);
            int w = scrW - 4;
            // Inverse of PointScrOnPixel plus a 2 px top offset. In the earlier example, scrPos
            // 310 puts the 18 px thumb at 180, ending at Height - 2.
            int dest = (int)(scrPos / PointScrOnPixel()) + 2;
            gr.FillRectangle(Brushes.SkyBlue, Width - scrW + 2, dest, w, w + 2);
            gr.FillRectangle(Brushes.LightCyan, Width - scrW + 2, dest, w - 1, w + 2 - 1);
        }
    }
}
