/*
 * Tests drawing and input handling of the library's controls by calling their protected OnMouse
 * and OnKeyDown methods by name and reading private fields such as im and txb. Screen copies one
 * pixel from the screen, so that check needs the control shown and uncovered. The clock checks
 * count non-transparent pixels of its Image in fixed rectangles, and the grid checks compare exact
 * bounds, so changes to drawing positions or sizes break them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SelsaLin.Tests
{
	public class ControlTests
	{
		static void Mouse(Control c, string what, int x, int y)
		{
			// what completes the method name, so it must be Down, Up or Move.
			UI.Call(c, "OnMouse" + what, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
		}

		static void Click(Control c, int x, int y)
		{
			Mouse(c, "Down", x, y);
			Mouse(c, "Up", x, y);
		}

		static Color Screen(Control c, int x, int y)
		{
			return UI.Do(() =>
			{
				var bmp = new Bitmap(1, 1);
				using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(c.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
				return bmp.GetPixel(0, 0);
			});
		}

		[Fact]
		public void ButtonDrawsAndDownStandKeepsItPressed()
		{
			var b = UI.Add(UI.Do(() => new EButton { Text = "", Width = 80, Height = 30 }));
			// With empty text the centre pixel shows the Lavender face.
			Assert.Equal(Color.Lavender.ToArgb(), Screen(b, 40, 15).ToArgb());
			// Without DownStand a click leaves the button up; with it each click toggles Down.
			Click(b, 5, 5);
			Assert.False(b.Down);
			UI.Do(() => b.DownStand = true);
			Click(b, 5, 5);
			Assert.True(b.Down);
			Click(b, 5, 5);
			Assert.False(b.Down);
		}

		[Fact]
		public void ClockTicksWithTheTimeAndDrawsDateTimeAndAmPm()
		{
			var c = UI.Add(UI.Do(() => new EClock()));
			UI.Do(() => c.Now = new DateTime(2026, 1, 2, 12, 0, 0));
			// Counts pixels with nonzero alpha in the half-open rectangle from (x0, y0) to (x1,
			// y1) of the clock's Image.
			Func<int, int, int, int, int> dark = (x0, y0, x1, y1) => UI.Do(() =>
			{
				var img = (Bitmap)c.Image;
				int n = 0;
				for (int x = x0; x < x1; x++)
					for (int y = y0; y < y1; y++)
						if (img.GetPixel(x, y).A > 0) n++;
				return n;
			});
			Assert.True(dark(28, 60, 80, 73) > 0 && dark(28, 75, 80, 88) > 0 && dark(76, 47, 92, 59) > 0);
			UI.Do(() => { c.ShowDate = false; c.ShowTime = false; c.ShowAmPm = false; });
			// With ShowDate, ShowTime and ShowAmPm off, all three regions are empty; the third is
			// checked two pixels wider on each side.
			Assert.Equal(0, dark(28, 60, 80, 73) + dark(28, 75, 80, 88) + dark(74, 45, 94, 61));
			UI.Do(() => c.Tick = true);
			UI.Sleep(400);
			DateTime shown = UI.Do(() => c.Now);
			// While Tick is on, Now follows the system clock to within a second.
			Assert.InRange((DateTime.Now - shown).TotalSeconds, 0, 1);
			UI.Do(() => c.Now = new DateTime(2000, 1, 1));
			// Today is expected to equal the system date right after Now is set to 2000.
			Assert.Equal(DateTime.Today, UI.Do(() => c.Today));
			UI.Do(() => c.Tick = false);
		}

		[Fact]
		public void DraggingTheHourHandMovesTheTimeByTheAngle()
		{
			var c = UI.Add(UI.Do(() => new EClock()));
			UI.Do(() => c.Now = new DateTime(2026, 1, 2, 3, 0, 0));
			// At 3:00 the hour hand points right; dragging from (70, 50) to (76, 65) turns it
			// clockwise, and one hour, 30 degrees of the hour hand, is expected, within 30
			// seconds.
			Mouse(c, "Down", 70, 50);
			Mouse(c, "Move", 76, 65);
			Mouse(c, "Up", 76, 65);
			Assert.InRange(UI.Do(() => c.Now), new DateTime(2026, 1, 2, 3, 59, 30), new DateTime(2026, 1, 2, 4, 0, 30));
		}

		[Fact]
		public void GridSetsColumnWidthsAndRowHeights()
		{
			var g = UI.Add(UI.Do(() => new EGrid1()));
			// Read before X reports the first of the two resizes back, which would briefly undo the second.
			var bounds = UI.Do(() => { g.SetColWidth(1, 50); g.SetRowHeight(new[] { 10, 20, 30 }); return new[] { g.lbl[1, 2].Bounds, g.Bounds }; });
			// Column 1 at width 50 and row 2 at height 30 give a cell 51 by 31 at (33, 33).
			Assert.Equal(new Rectangle(33, 33, 51, 31), bounds[0]);
			Assert.Equal(new Size(119, 69), bounds[1].Size);
			var w = new EGrid1.FldSize(3);
			w[0] = w[1] = w[2] = 40;
			UI.Do(() => g.ColWidth = w);
			// With three 40-wide columns the third starts at 83.
			Assert.Equal(83, g.lbl[2, 0].Left);
		}

		/// <summary>An EListBox holding a, b and c, and the picture that takes its mouse input.</summary>
		static EListBox List(out Control im)
		{
			var l = UI.Add(UI.Do(() => new EListBox()));
			im = (Control)UI.Field(l, "im");
			UI.Do(() => l.Refill(new[] { "a", "b", "c" }));
			return l;
		}

		[Fact]
		public void ListKeepsSelectionOnItsItem()
		{
			Control im;
			var l = List(out im);
			var im0 = UI.Do(() => ((PictureBox)im).Image);
			// Inserting before the selected item shifts the selection to index 2, still b, and
			// replaces the list's bitmap.
			UI.Do(() => { l.SelectedIndex = 1; l.InsertBefor(0, "z", false); });
			// The bitmap of the shorter list is released.
			Assert.Throws<ArgumentException>(() => im0.Width);
			Assert.Equal("b", l.Itm[l.SelectedIndex].Str);
			UI.Do(() => l.RemoveAt(0));
			Assert.Equal("b", l.Itm[l.SelectedIndex].Str);
			UI.Do(() => l.RemoveAt(1));
			// Removing the selected item clears the selection to -1.
			Assert.Equal(-1, l.SelectedIndex);
			UI.Do(() => { l.Add("d"); l.Clear(); });
			Assert.Equal(0, l.Count);
		}

		[Fact]
		public void ListClickSelectsAndTicksOneCheckWithoutMultCheck()
		{
			Control im;
			var l = List(out im);
			var changed = new List<int>();
			l.CheckChanged += (s, i) => changed.Add(i);
			// y 20 lies in the second row; the later clicks at y 5 and 35 hit the first and third.
			Click(im, 40, 20);
			Assert.Equal(1, l.SelectedIndex);
			UI.Do(() => { l.CheckMode = true; l.MultCheck = false; });
			Click(im, 5, 5);
			Click(im, 5, 35);
			Assert.Equal(new[] { false, false, true }, l.Itm.Select(i => i.Checked));
			// In CheckMode without MultCheck, ticking c unticks a, yet CheckChanged reports only
			// the two clicked indices, and clicks at x 5 leave the selection on b.
			Assert.Equal(new[] { 0, 2 }, changed);
			Assert.Equal(1, l.SelectedIndex);
		}

		[Fact]
		public void ListDragMovesItem()
		{
			Control im;
			var l = List(out im);
			var moves = new List<string>();
			l.MoveItem += (s, o, n) => moves.Add(o + ">" + n);
			Mouse(im, "Down", 40, 5);
			Mouse(im, "Move", 40, 35);
			Mouse(im, "Up", 40, 35);
			// Dragging a from the first row to the third moves it to the end, raises MoveItem once
			// and keeps it selected.
			Assert.Equal(new[] { "b", "c", "a" }, l.Itm.Select(i => i.Str));
			Assert.Equal(new[] { "0>2" }, moves);
			Assert.Equal(2, l.SelectedIndex);
		}

		[Fact]
		public void TextBoxLocksOnEscapeAndReraisesInnerEvents()
		{
			var t = UI.Add(UI.Do(() => new ETextBox()));
			var txb = (TextBox)UI.Field(t, "txb");
			var senders = new List<object>();
			// Handlers get the ETextBox, not the inner TextBox, as sender.
			t.txbTextChanged += (s, e) => senders.Add(s);
			t.txbKeyDown += (s, e) => senders.Add(s);
			UI.Do(() => txb.Text = "inner");
			Assert.Equal("inner", t.Txt);
			UI.Call(txb, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			// Escape disables the inner box; a press on the outer control enables it again.
			Assert.False(txb.Enabled);
			Mouse(t, "Down", 2, 2);
			Assert.True(txb.Enabled);
			Assert.Equal(new object[] { t, t }, senders);
			UI.Do(() => t.ExitByEsc = false);
			UI.Call(txb, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			// With ExitByEsc off, Escape leaves the box enabled.
			Assert.True(txb.Enabled);
		}

		[Fact]
		public void OneRowBoxLocksOnEscapeAndUnlocksOnClick()
		{
			var t = UI.Add(UI.Do(() => new ETextBoxOneRow { Text = "row" }));
			var txb = (TextBox)UI.Field(t, "txb");
			// Text set on the one-row box reaches its inner TextBox.
			Assert.Equal("row", txb.Text);
			UI.Call(txb, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			Assert.False(txb.Enabled);
			Mouse(t, "Down", 2, 2);
			Assert.True(txb.Enabled);
		}
	}
}
