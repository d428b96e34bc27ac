using System.Drawing;
using System.IO;
using Xunit;

namespace SelsaLin.Tests
{
	public class ChatWindowTests
	{
		[Fact]
		public void PictureTagAnimatesThroughTheWindowTimer()
		{
			var w = UI.Do(() =>
			{
				var c = new EChatWindow { Width = 300, Height = 200 };
				c.imL.Add(new EGif(Image.FromFile(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "two-frame.gif"))));
				c.Text = "picture <000> here";
				return c;
			});
			UI.Add(w);
			Image first = UI.Do(() => w.imL[0].ActBmp);
			Assert.True(UI.Wait(() => w.imL[0].ActBmp != first, 3000));
			Assert.Empty(UI.Errors);
			UI.Do(() => w.Dispose());
		}
	}
}
