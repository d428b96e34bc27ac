using System.Linq;
using Xunit;

namespace SelsaLin.Tests
{
	public class TcpClientTests
	{
		[Fact]
		public void ConnectWhereNothingListensFailsAndLogs()
		{
			var c = new ETcpClient { ServerPort = UI.FreePort(), ControlMainThread = UI.Form };
			Assert.False(c.Connect());
			Assert.False(c.IsConnect);
			Assert.Contains(c.GetLog(), l => l.Contains("Не удалось подключиться"));
		}
	}
}
