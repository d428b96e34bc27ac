/*
 * Lays a string out into lines that fit a given pixel width and appends them to an existing list
 * of lines. Plain text is collected character by character into a pending run, measured with
 * TextRenderer, and written out as a StrItem when it would overflow, when a tag or a \r\n breaks
 * it, or at the end. A run of the form <...> becomes its own item only when the caller's size
 * callback accepts it. Each StringList holds one line's top y, its height and the extra height shH
 * that taller tags add.
 */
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
        /// <summary>
        /// One placed piece of a line: x is its left offset and w its width, both in pixels; tag
        /// tells a tag from text, and shH is how much taller than the line a tag is.
        /// </summary>
        public class StrItem
        {
            public int x;
            public int w;
            public string s;
            public bool tag; public int shH;
            public StrItem(int X, int W, string S, bool bTag, int ShH) { x = X; s = S; w = W; tag = bTag; shH = ShH; }
        }
        /// <summary>
        /// One laid-out line: y is its top, h the font's line height, and strL its pieces from left
        /// to right.
        /// </summary>
        public class StringList
        {
            public int y; public int shH;
            public int h; public List<StrItem> strL = new List<StrItem>();
            public StringList(int Y, int H) { y = Y; h = H; }
        }

        /// <summary>
        /// Returns the pixel size of a tag, or a width of -1 if the text should stay ordinary
        /// characters.
        /// </summary>
        public delegate Size DelegateGetTagSize(string tag);
        public static void SplText(List<StringList> sl, string s, int Width, Font fnt, DelegateGetTagSize GetTagSize)
        {
            // MeasureText pads its result, so a third of a space's width is taken as the padding
            // on each side and subtracted twice from every text measurement.
            Size sz = TextRenderer.MeasureText(" ", fnt);
            int spaceWidth = sz.Width / 3;
            int h = sz.Height;
            Size tagSize = new Size(-1, -1);
            int w = Width;
            string pending = "";
            int x = 0;
            if (sl.Count == 0) sl.Add(new StringList(0, h));
            // Layout resumes on the last line, after its last item, so repeated calls keep adding
            // to the same list.
            int line = sl.Count - 1;
            bool bEnter = false;
            if (sl[line].strL.Count > 0)
            {
                StrItem si = sl[line].strL[sl[line].strL.Count - 1];
                x = si.x + si.w;
            }
            int pendingW = 0;
            for (int i = 0; i < s.Length; i++)
            {
                bool bTag = false;
                string tag = "";
                // Takes the text up to the first following '>' as the candidate tag.
                if (s[i] == '<' && i<s.Length-2)
                {
                    for (int j=i+1; j<s.Length; j++)
                    {
                        if (s[j] == '>')
                        {
                            tag = s.Substring(i, j-i+1);
                            tagSize = GetTagSize(tag);
                            if (tagSize.Width == -1) break;
                            bTag = true;
                            break;
                        }
                    }
                }
                if (bTag)
                {
                    // Pending text is flushed first so that it keeps its place before the tag.
                    if (pending.Length > 0)
                    {
                        sz = TextRenderer.MeasureText(pending, fnt);
                        pendingW = sz.Width - spaceWidth*2;
                        sl[line].strL.Add(new StrItem(x, pendingW, pending, false, 0));
                        pending = ""; x += pendingW; pendingW = 0;
                    }
                    int tw = tagSize.Width;
                    int th = tagSize.Height;
                    if (x+tw > w)
                    { //放下个字符穿过了分割线，换行
                        // The new line starts at least one line height below the current line, and
                        // lower by the extra height of a taller tag.
                        int y = sl[line].y + (th > h ? th : h);
                        sl.Add(new StringList(y, h));
                        line++; int sh = th - h;
                        if (sh < 0) sh = 0;
                        if (sl[line].shH < sh) sl[line].shH = sh;
                        x = 0; pendingW = 0;
                        sl[line].strL.Add(new StrItem(x, tw, tag, true, sh)); x += tw;
                    }
                    else
                    {
                        int sh = th - h;
                        if (sh < 0) sh = 0;
                        // A taller tag on the current line grows shH and pushes the line's y down
                        // by the same amount.
                        if (sl[line].shH < sh)
                        {
                            int deltaH = sh - sl[line].shH;
                            sl[line].shH += deltaH;
                            sl[line].y += deltaH;
                        }
                        sl[line].strL.Add(new StrItem(x, tw, tag, true, sh)); x += tw;
                        pendingW = 0;
                    }
                    // Skips the rest of the tag; the loop's own increment steps past the '>'.
                    i += tag.Length-1;
                }
                else
                {
                    bEnter = false;
                    if (i < s.Length - 1 && s[i] == '\r' && s[i+1]=='\n')
                    {
                        bEnter = true;
                    }
                    if (!bEnter)
                    {
                        // Wrapping is per character: the width is measured with the next character
                        // added.
                        sz = TextRenderer.MeasureText(pending + s[i], fnt);
                        pendingW = sz.Width - 2*spaceWidth;
                    }
                    // For example, at x 90 in a 100-pixel width, a pendingW of 105 minus 90, that
                    // is 15, overflows, so the pending run stays on this line and the character
                    // starts the next.
                    if (pendingW + x > w || bEnter)
                    {//放下个字符穿过了分割线，换行
                        if (pending.Length > 0) sl[line].strL.Add(new StrItem(x, TextRenderer.MeasureText(pending, fnt).Width - 2 * spaceWidth, pending, false, 0));
                        pending = "";
                        int y = sl[line].y + sl[line].h;
                        sl.Add(new StringList(y, h));
                        line++; x = 0; pendingW = 0;
                        // Steps onto the '\n' of the pair, which the check below does not add to
                        // the text.
                        if (bEnter) i++;
                    }
                    if (s[i] != '\n')
                    {
                        pending += s[i];
                    }
                }
            }
            if (pending.Length > 0) {
                pendingW = TextRenderer.MeasureText(pending, fnt).Width - 2 * spaceWidth;
                sl[line].strL.Add(new StrItem(x, pendingW, pending, false, 0));
            }
            // A trailing empty line is dropped unless bEnter is still set from a \r\n break.
            if (sl[line].strL.Count == 0 && bEnter==false) sl.RemoveAt(line);
        }//SplText()

    }//class TextStlitter
}//namespace SelsaLin
