/*
 * Tests EChatWindow layout, scrolling and picture animation, and TextStlitter.SplText on its own.
 * The window tests read private fields by name, so renaming sl, bScroll, scrPos or scrMax breaks
 * them. The SplText tests pass a size callback for tags and check wrapping and line positions
 * directly.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SelsaLin.Tests
{
	public class ChatWindowTests
	{
		static EChatWindow Chat(string text)
		{
			// A 300 by 200 window; the scroll test's bounds and its press at x 295 rely on this
			// size.
			return UI.Add(UI.Do(() => new EChatWindow { Width = 300, Height = 200, Text = text }));
		}

		static void Close(EChatWindow w)
		{
			UI.Do(() => w.Dispose());
		}

		static List<TextStlitter.StringList> Lines(EChatWindow w)
		{
			return (List<TextStlitter.StringList>)UI.Field(w, "sl");
		}

		[Fact]
		public void PictureTagAnimatesThroughTheWindowTimer()
		{
			var w = Chat("");
			UI.Do(() =>
			{
				w.imL.Add(new EGif(Image.FromFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "two-frame.gif"))));
				w.Text = "picture <000> here";
			});
			Image first = UI.Do(() => w.imL[0].ActBmp);
			// The two-frame GIF must move to another frame through the window's own timer within
			// three seconds.
			Assert.True(UI.Wait(() => w.imL[0].ActBmp != first, 3000));
			Close(w);
			// The window's timer stops with it, so the picture no longer advances.
			first = UI.Do(() => w.imL[0].ActBmp);
			UI.Sleep(300);
			Assert.Same(first, UI.Do(() => w.imL[0].ActBmp));
			Assert.Empty(UI.Errors);
		}

		[Fact]
		public void TagsTakeNoTextSpaceAndPictureSetsLineHeight()
		{
			const string text = "red <clr 255 000 000>bold<b> and <000> picture";
			var w = Chat("");
			UI.Do(() => { w.imL.Add(new EGif(new Bitmap(30, 40))); w.Text = text; });
			var items = Lines(w).SelectMany(l => l.strL).ToList();
			// The two remaining tags are <clr 255 000 000> and <b>; each has zero width and the
			// item after it starts at the same x.
			var tags = items.Where(i => i.tag && i.s != "<000>").ToList();
			Assert.Equal(2, tags.Count);
			foreach (var t in tags)
			{
				Assert.Equal(0, t.w);
				Assert.Equal(t.x, items[items.IndexOf(t) + 1].x);
			}
			var pic = Lines(w).Single(l => l.strL.Any(i => i.s == "<000>"));
			// The picture is 40 pixels high, and its line's h plus shH comes to 45.
			Assert.Equal(45, pic.h + pic.shH);
			Assert.Equal(text, UI.Do(() => w.Text));
			Close(w);
		}

		[Fact]
		public void TextSetBeforeTheSizeSurvivesTheFirstDraw()
		{
			var w = UI.Do(() => new EChatWindow { Text = "early text" });
			UI.Add(w);
			UI.Do(() => w.Size = new Size(200, 100));
			Assert.Equal("early text", UI.Do(() => w.Text));
			Assert.Equal("early text", Lines(w).Single().strL.Single().s);
			Close(w);
		}

		[Fact]
		public void LongTextBringsScrollBarAndBottomKeepsNewestLineInView()
		{
			// Thirty lines do not fit in 200 pixels, so the scroll bar appears.
			var w = Chat(string.Concat(Enumerable.Repeat("line\r\n", 30)));
			Assert.True((bool)UI.Field(w, "bScroll"));
			UI.Do(() => { w.ScrollAlwaysInBottom = true; w.AddText("newest"); });
			var last = Lines(w).Last();
			int pos = (int)UI.Field(w, "scrPos");
			Assert.Equal("newest", last.strL.Single().s);
			// The newest line lies wholly within the 200-pixel view at the scroll position, which
			// is the maximum.
			Assert.True(last.y - pos >= 0 && last.y + last.h - pos <= 200);
			Assert.Equal(pos, (int)UI.Field(w, "scrMax"));
			// A press at (295, 2), the top right corner, is expected to scroll back to 0.
			UI.Call(w, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 295, 2, 0));
			Assert.Equal(0, (int)UI.Field(w, "scrPos"));
			int h = last.h;
			// A larger FontSize lays the lines out again with taller heights.
			UI.Do(() => w.FontSize = 20);
			Assert.True(Lines(w).Last().h > h);
			Close(w);
		}

		[Fact]
		public void SplTextWrapsAtWidthAndBreaksAtCrLf()
		{
			var sl = new List<TextStlitter.StringList>();
			var font = new Font("Arial", 10);
			// Forty words at width 100 need more than three lines; the text has no tags.
			TextStlitter.SplText(sl, string.Concat(Enumerable.Repeat("word ", 40)) + "\r\nnext", 100, font, s => new Size(-1, -1));
			Assert.True(sl.Count > 3);
			Assert.All(sl, l => Assert.True(TextRenderer.MeasureText(l.strL.Single().s.TrimEnd(), font, Size.Empty, TextFormatFlags.NoPadding).Width <= 100));
			Assert.Equal("next", sl.Last().strL.Single().s);
			// The line after CRLF starts right under the line before it.
			Assert.Equal(sl[sl.Count - 2].y + sl[sl.Count - 2].h, sl.Last().y);
		}

		[Fact]
		public void TagLowerThanTheTextWrapsAWholeLineDown()
		{
			var sl = new List<TextStlitter.StringList>();
			// After ab, a 20-wide tag does not fit in 25 pixels, so it moves to a second line a
			// full line height lower, though the tag is only 5 high.
			TextStlitter.SplText(sl, "ab<t>", 25, new Font("Arial", 10), s => new Size(20, 5));
			Assert.Equal("<t>", sl[1].strL.Single().s);
			Assert.Equal(sl[0].y + sl[0].h, sl[1].y);
		}
	}
}
