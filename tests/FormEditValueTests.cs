/*
 * Drives the modal FormEditValue dialog from outside. Open queues ShowDialog so the test goes on
 * while the dialog is open, and result is filled when it closes. Key types into the private
 * txbValue box, queues a key press and tells a refusal, shown by a message box that it then
 * closes, from a closed dialog. Each test alternates key presses with checks of result and Value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SelsaLin.Tests
{
	public class FormEditValueTests
	{
		FormEditValue dlg;
		bool? result;

		void Open(Func<FormEditValue, bool> show, Action<FormEditValue> setup = null)
		{
			dlg = UI.Do(() => new FormEditValue());
			if (setup != null) UI.Do(() => setup(dlg));
			result = null;
			// ShowDialog blocks until the dialog closes, hence BeginInvoke; result stays null
			// until then.
			UI.Form.BeginInvoke((Action)(() => result = show(dlg)));
			Assert.True(UI.Wait(() => dlg.Visible));
		}

		/// <summary>
		/// Types text and presses the key in the dialog's box; returns true if the dialog refused
		/// it with a message box, which is then closed.
		/// </summary>
		bool Key(Keys k, string text = null)
		{
			var txb = (TextBox)UI.Field(dlg, "txbValue");
			if (text != null) UI.Do(() => txb.Text = text);
			UI.Form.BeginInvoke((Action)(() => UI.Call(txb, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(k))));
			// Either the dialog has returned or a refusal box is up.
			Assert.True(UI.Wait(() => result != null || UI.MessageBoxForm() != null));
			Form box = UI.Do(() => UI.MessageBoxForm());
			if (box == null) return false;
			UI.Do(() => box.Close());
			Assert.True(UI.Wait(() => UI.MessageBoxForm() == null));
			Assert.True(UI.Do(() => dlg.Visible));
			return true;
		}

		[Fact]
		public void IntOutOfRangeIsRefusedAndInRangeAccepted()
		{
			Open(d => d.ShowDialog(5, false, 1, 10));
			// 11 is out of range and x is no number; spaces around 7 are trimmed.
			Assert.True(Key(Keys.Enter, "11"));
			Assert.True(Key(Keys.Enter, "x"));
			Assert.False(Key(Keys.Enter, " 7 "));
			Assert.True(result);
			Assert.Equal(7, dlg.Value);
		}

		[Fact]
		public void StringsRefuseEmptyAndForbiddenValues()
		{
			Open(d => d.ShowDialog("start", true), d => d.SetExceptValues(new object[] { "Bob" }, "taken"));
			// Whitespace alone is refused, and bob matches the forbidden Bob regardless of case.
			Assert.True(Key(Keys.Enter, "  "));
			Assert.True(Key(Keys.Enter, "bob"));
			Assert.False(Key(Keys.Enter, " Ann "));
			Assert.True(result);
			Assert.Equal("Ann", dlg.Value);
			Open(d => d.ShowDialog("", false), d => { d.SetExceptValues(new object[] { "Bob" }, "taken"); d.TakeRegister = true; });
			// With TakeRegister the case counts, so bob passes and is kept as typed.
			Assert.False(Key(Keys.Enter, "bob"));
			Assert.Equal("bob", dlg.Value);
		}

		[Fact]
		public void DoubleIsCheckedAndEscapeCancels()
		{
			Open(d => d.ShowDialog(1.5, true));
			// Escape returns false and keeps the initial 1.5 though 2.5 was typed.
			Assert.False(Key(Keys.Escape, 2.5.ToString()));
			Assert.False(result);
			Assert.Equal(1.5, dlg.Value);
			Open(d => d.ShowDialog(1.5, true, 0, 3));
			// ToString uses the current culture's decimal separator; 3.5 is above the range 0 to
			// 3.
			Assert.True(Key(Keys.Enter, 3.5.ToString()));
			Assert.False(Key(Keys.Enter, 2.5.ToString()));
			Assert.True(result);
			Assert.Equal(2.5, dlg.Value);
		}

		[Fact]
		public void OpensByTheCursorOrAtTheGivenPlace()
		{
			UI.Do(() => Cursor.Position = new Point(300, 200));
			Open(d => d.ShowDialog("", false));
			var txb = (TextBox)UI.Field(dlg, "txbValue");
			// Without a location the dialog's box is centred on the cursor.
			Assert.Equal(new Point(300 - txb.Width / 2, 200 - txb.Height / 2), UI.Do(() => dlg.Location));
			Key(Keys.Escape);
			Open(d => d.ShowDialog("", false), d => d.SetParams("Name", 200, null, "", 40, 60));
			// The last two SetParams arguments, 40 and 60, become top and left.
			Assert.Equal(new Point(60, 40), UI.Do(() => dlg.Location));
			Key(Keys.Escape);
		}
	}
}
