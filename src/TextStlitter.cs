using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelsaLin
{
    /// <summary>
    /// 分割文本
    /// </summary>
    public class TextStlitter
    {
        public class StrItem
        {
            public int x;
            public int w;
            public string s;
            public bool tag; public int shH;
            public StrItem(int X, int W, string S, bool bTag, int ShH) { x = X; s = S; w = W; tag = bTag; shH = ShH; }
        }
        public class StringList
        {
            public int y; public int shH;
            public int h; public List<StrItem> strL = new List<StrItem>();
            public StringList(int Y, int H) { y = Y; h = H; }
        }

        public delegate System.Drawing.Size DelegateGetTagSize(string tag);
        public static void SplText(List<StringList> sl, string s, int Width, Font fnt, DelegateGetTagSize GetTagSize)
        {
            Size sz = TextRenderer.MeasureText(" ", fnt);
            // TextRenderer pads each measurement by about a third of a space on each side, so that
            // padding is subtracted from every measured width.
            int spaceWidth = sz.Width / 3;
            int h = sz.Height;
            Size s4tag = new Size(-1, -1);
            int w = Width;
            string zf = "";
            int x = 0;
            // Appends to any existing lines, continuing on the last line after its last piece, so
            // several calls can lay out one run of mixed text.
            if (sl.Count == 0) sl.Add(new StringList(0, h));
            int mind = sl.Count - 1;
            bool bEnter = false;
            if (sl[mind].strL.Count > 0)
            {
                StrItem si = sl[mind].strL[sl[mind].strL.Count - 1];
                x = si.x + si.w;
            }
            int zfW = 0;
            for (int i = 0; i < s.Length; i++)
            {
                bool bTag = false;
                string tag = "";
                // A tag is only taken when GetTagSize returns a width other than -1; otherwise '<'
                // is treated as ordinary text.
                if (s[i] == '<' && i<s.Length-2)
                {
                    for (int j=i+1; j<s.Length; j++)
                    {
                        if (s[j] == '>')
                        {
                            tag = s.Substring(i, j-i+1);
                            s4tag = GetTagSize(tag);
                            if (s4tag.Width == -1) break;
                            bTag = true;
                            break;
                        }
                    }
                }
                if (bTag)
                {
                    // Pending text is flushed first so the tag gets its own piece positioned after
                    // it.
                    if (zf.Length > 0)
                    {
                        sz = TextRenderer.MeasureText(zf, fnt);
                        zfW = sz.Width - spaceWidth*2;
                        sl[mind].strL.Add(new StrItem(x, zfW, zf, false, 0));
                        zf = ""; x += zfW; zfW = 0;
                    }
                    int tw = s4tag.Width;
                    int th = s4tag.Height;
                    if (x+tw > w)
                    { //放下个字符穿过了分割线，换行
                        // The new line starts at least one line height below the current line, and
                        // lower by the extra height of a taller tag.
                        int y = sl[mind].y + (th > h ? th : h);
                        sl.Add(new StringList(y, h));
                        mind++; int sh = th - h;
                        if (sh < 0) sh = 0;
                        if (sl[mind].shH < sh) sl[mind].shH = sh;
                        x = 0; zfW = 0;
                        sl[mind].strL.Add(new StrItem(x, tw, tag, true, sh)); x += tw;
                    }
                    else
                    {
                        int sh = th - h;
                        if (sh < 0) sh = 0;
                        if (sl[mind].shH < sh)
                        {
                            // A taller tag pushes the whole line down by the extra height so its
                            // top stays on the line.
                            int deltaH = sh - sl[mind].shH;
                            sl[mind].shH += deltaH;
                            sl[mind].y += deltaH;
                        }
                        sl[mind].strL.Add(new StrItem(x, tw, tag, true, sh)); x += tw;
                        zfW = 0;
                    }
                    i += tag.Length-1;
                }
                else
                {
                    bEnter = false;
                    // Only a "\r\n" pair counts as a break; a lone '\n' is dropped and a lone '\r'
                    // is kept as text.
                    if (i < s.Length - 1 && s[i] == '\r' && s[i+1]=='\n')
                    {
                        bEnter = true;
                    }
                    if (!bEnter)
                    {
                        // The whole pending run is re-measured with the next char, so kerning
                        // between chars is included.
                        sz = TextRenderer.MeasureText(zf + s[i], fnt);
                        zfW = sz.Width - 2*spaceWidth;
                    }
                    if (zfW + x > w || bEnter)
                    {//放下个字符穿过了分割线，换行
                        if (zf.Length > 0) sl[mind].strL.Add(new StrItem(x, TextRenderer.MeasureText(zf, fnt).Width - 2 * spaceWidth, zf, false, 0));
                        zf = "";
                        int y = sl[mind].y + sl[mind].h;
                        sl.Add(new StringList(y, h));
                        mind++; x = 0; zfW = 0;
                        // Skips the '\r' so the '\n' is the char handled below and then discarded.
                        if (bEnter) i++;
                    }
                    if (s[i] != '\n')
                    {
                        zf += s[i];
                    }
                }
            }
            if (zf.Length > 0) {
                zfW = TextRenderer.MeasureText(zf, fnt).Width - 2 * spaceWidth;
                sl[mind].strL.Add(new StrItem(x, zfW, zf, false, 0));
            }
            // A trailing empty line is removed unless the text ended with a line break.
            if (sl[mind].strL.Count == 0 && bEnter==false) sl.RemoveAt(mind);
        }//SplText()

    }//class TextStlitter
}//namespace SelsaLin
