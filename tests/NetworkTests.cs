/*
 * Tests the TCP client against a PHP echo stub and a bare TcpListener, and the UDP pair on
 * loopback ports. Handlers record frames and set offThread whenever they run where the form would
 * need Invoke, so a test using ControlMainThread can assert its events came on the form's thread.
 * On the wire a TCP frame is a 4-byte little-endian length followed by the payload, as the
 * raw-listener test spells out. Dispose kills an echo process a test left running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelsaLin.Tests
{
	public class NetworkTests : IDisposable
	{
		Process echo;
		List<byte[]> frames = new List<byte[]>();
		/// <summary>
		/// offThread stays false only if every handler ran on the form's thread.
		/// </summary>
		bool offThread, disconnected;

		ETcpClient Client(int port)
		{
			var c = new ETcpClient { ServerPort = port, ControlMainThread = UI.Form };
			c.Recive += (s, e) => { offThread |= UI.Form.InvokeRequired; frames.Add(e.buf); };
			c.DisconnectFromServer += s => { offThread |= UI.Form.InvokeRequired; disconnected = true; };
			return c;
		}

		ETcpClient Echo(int maxPackSize = 1024 * 100)
		{
			int port = UI.FreePort();
			// The stub gets the port as its argument and sends each frame back.
			echo = UI.Php(port, null, UI.Stubs("echo_server.php"), port.ToString());
			var c = Client(port);
			// MaxPackSize caps the length of incoming frames the client accepts.
			c.MaxPackSize = maxPackSize;
			Assert.True(c.Connect());
			return c;
		}

		public void Dispose()
		{
			if (echo != null && !echo.HasExited) echo.Kill();
		}

		[Fact]
		public void ConnectWhereNothingListensFailsAndLogs()
		{
			var c = Client(UI.FreePort());
			// A failed Connect returns false, leaves IsConnect false and writes the checked line
			// to the log.
			Assert.False(c.Connect());
			Assert.False(c.IsConnect);
			Assert.Contains(c.GetLog(), l => l.Contains("Не удалось подключиться"));
		}

		[Fact]
		public void FramesComeBackOnTheFormThreadAndDisconnectIsRaised()
		{
			var c = Echo();
			// 300 bytes need more than one length byte, so the header is checked past its low
			// byte.
			byte[] a = { 1, 2, 3 }, b = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
			Assert.True(c.Send(a));
			Assert.True(c.Send(b));
			Assert.True(UI.Wait(() => frames.Count == 2));
			Assert.Equal(a, frames[0]);
			Assert.Equal(b, frames[1]);
			UI.Do(() => c.Disconnect());
			// Checked with no wait after Disconnect.
			Assert.True(disconnected);
			Assert.False(c.IsConnect);
			Assert.False(offThread);
			string log = string.Join("\n", c.GetLog());
			Assert.Contains("Подключение к серверу: 127.0.0.1", log);
			// The log names the server address, the 300-byte frame and the disconnect.
			Assert.Contains("принята телеграмма длиной 300", log);
			Assert.Contains("Отключение от сервера", log);
		}

		[Fact]
		public void FrameLongerThanMaxPackSizeIsDropped()
		{
			// A limit of 16 against a 40-byte frame: the client logs the length 40 and raises no
			// Recive, checked after 200 more ms.
			var c = Echo(16);
			Assert.True(c.Send(Enumerable.Repeat((byte)0xFF, 40).ToArray()));
			Assert.True(UI.Wait(() => c.GetLog().Any(l => l.Contains("слишком большая длина телеграммы в буфере 40"))));
			UI.Sleep(200);
			Assert.Empty(frames);
			UI.Do(() => c.Disconnect());
		}

		[Fact]
		public void ServerClosingRaisesDisconnect()
		{
			var c = Echo();
			// Killing the server process closes its socket, which the client must notice by
			// itself.
			echo.Kill();
			Assert.True(UI.Wait(() => disconnected));
			Assert.False(c.IsConnect);
			Assert.False(offThread);
		}

		[Fact]
		public void WithoutControlMainThreadSplitFramesArriveAndAResetDisconnects()
		{
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			// Without ControlMainThread, Recive runs off the form's thread, so the handler locks
			// frames.
			var c = new ETcpClient { ServerPort = ((IPEndPoint)server.LocalEndpoint).Port };
			c.Recive += (s, e) => { lock (frames) frames.Add(e.buf); };
			c.DisconnectFromServer += s => disconnected = true;
			Assert.True(c.Connect());
			using (Socket peer = server.AcceptSocket())
			{
				// The first frame's length header comes in two reads.
				peer.Send(new byte[] { 3, 0 });
				Thread.Sleep(200);
				// The rest of the first header and its payload ABC, then a second frame of length
				// 1 holding D, all in one send.
				peer.Send(new byte[] { 0, 0, 65, 66, 67, 1, 0, 0, 0, 68 });
				Assert.True(UI.Wait(() => { lock (frames) return frames.Count == 2; }));
				// Linger with a zero timeout makes closing the socket send a reset instead of a
				// normal close.
				peer.LingerState = new LingerOption(true, 0);
			}
			server.Stop();
			Assert.Equal(new byte[] { 65, 66, 67 }, frames[0]);
			Assert.Equal(new byte[] { 68 }, frames[1]);
			Assert.True(UI.Wait(() => disconnected));
			Assert.False(c.IsConnect);
		}

		static int FreeUdpPort()
		{
			// Binds port 0 to let the system pick a free port, then releases it; another socket
			// could take it before use.
			using (var u = new UdpClient(0)) return ((IPEndPoint)u.Client.LocalEndPoint).Port;
		}

		[Fact]
		public void UdpStartOnABusyPortFailsAndAnotherPortCanBeTried()
		{
			// ExclusiveAddressUse stops a second socket from binding the same port.
			using (var busy = new UdpClient { ExclusiveAddressUse = true })
			{
				busy.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
				var recv = new EUdpRecv { LocalPort = ((IPEndPoint)busy.Client.LocalEndPoint).Port, ControlMainThread = UI.Form };
				bool? started = null;
				// Start shows a modal message box when it cannot bind, so it is queued rather than
				// called directly.
				UI.Form.BeginInvoke((Action)(() => started = recv.Start()));
				Assert.True(UI.Wait(() => UI.MessageBoxForm() != null));
				UI.Do(() => UI.MessageBoxForm().Close());
				Assert.True(UI.Wait(() => started == false));
				int port = FreeUdpPort();
				// LocalPort may be changed after the failed start, and a new Start succeeds.
				recv.LocalPort = port;
				Assert.Equal(port, recv.LocalPort);
				Assert.True(UI.Do(() => recv.Start()));
				UI.Do(() => recv.Stop());
			}
		}

		[Fact]
		public void UdpReceivingGoesOnAfterAFailedDatagram()
		{
			int port = FreeUdpPort();
			var got = new List<byte[]>();
			var recv = new EUdpRecv { LocalPort = port };
			recv.Recive += (s, e) => got.Add(e.buf);
			Assert.True(UI.Do(() => recv.Start()));
			var send = new EUdpSend { RemotePort = port };
			// Without ControlMainThread the datagram can't be handed on, which is shown as an error.
			send.SendData(new byte[] { 1 });
			Assert.True(UI.Wait(() => UI.MessageBoxForm() != null));
			// Setting ControlMainThread on a running receiver lets the next datagram through while
			// the first one's error box is still open.
			recv.ControlMainThread = UI.Form;
			send.SendData(new byte[] { 2 });
			Assert.True(UI.Wait(() => got.Count == 1));
			Assert.Equal(new byte[] { 2 }, got[0]);
			Form box = UI.Do(() => UI.MessageBoxForm());
			box.Invoke((Action)box.Close);
			Assert.True(UI.Wait(() => UI.MessageBoxForm() == null));
			UI.Do(() => recv.Stop());
		}

		[Fact]
		public void UdpDatagramsArriveOnTheFormThreadUntilStop()
		{
			int port = FreeUdpPort();
			var got = new List<EUdpRecv.RecvEventArgs>();
			var recv = new EUdpRecv { LocalPort = port, ControlMainThread = UI.Form };
			recv.Recive += (s, e) => { offThread |= UI.Form.InvokeRequired; got.Add(e); };
			Assert.True(UI.Do(() => recv.Start()));
			var send = new EUdpSend { RemotePort = port };
			Assert.Equal(3, send.SendData(new byte[] { 7, 8, 9 }));
			Assert.True(UI.Wait(() => got.Count == 1));
			Assert.Equal(new byte[] { 7, 8, 9 }, got[0].buf);
			// Reads the sender's private client socket to get the port it sent from.
			var from = (IPEndPoint)((UdpClient)UI.Field(send, "client")).Client.LocalEndPoint;
			Assert.Equal(new IPEndPoint(IPAddress.Loopback, from.Port), got[0].sourcePoint);
			Assert.False(offThread);
			UI.Do(() => recv.Stop());
			send.SendData(new byte[] { 1 });
			// After Stop, a further datagram raises no Recive within 300 ms.
			UI.Sleep(300);
			Assert.Single(got);
		}
	}
}
