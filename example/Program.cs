/*
 * Builds one window of the library's controls and wires three data paths into it. Send pushes the
 * typed text as UTF-8 bytes to the UDP sender and, while connected, to the TCP client. The UDP
 * receiver, the TCP client and the service raise events whose handlers all end in Say, which
 * appends a line to the chat window. The constructor attaches every handler before Start, Connect
 * and the first request, so early answers already have a handler. Main fills missing arguments
 * with defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SelsaLin;

namespace SelsaLin.Example
{
	/// <summary>
	/// Example program: one form with the library's controls. What is typed in the one-row box and
	/// sent with the button goes out by UDP to a receiver on loopback and by TCP to the echo stub;
	/// the answers, and those of the PHP stub service, are added to the chat window.
	/// Arguments: the PHP service's URL, the echo server's port, the UDP port.
	/// </summary>
	class Program : Form
	{
		EChatWindow chat = new EChatWindow { Location = new Point(10, 10), Size = new Size(420, 300) };
		ETextBoxOneRow input = new ETextBoxOneRow { Location = new Point(10, 320), Width = 330 };
		EButton send = new EButton { Text = "Send", Location = new Point(350, 318), Size = new Size(80, 24) };
		EButton edit = new EButton { Text = "Edit value...", Location = new Point(440, 318), Size = new Size(100, 24) };
		EClock clock = new EClock { Location = new Point(445, 10), Tick = true };
		EGrid1 grid = new EGrid1 { Location = new Point(555, 10) };
		EListBox list = new EListBox { Location = new Point(445, 120), Size = new Size(200, 120) };
		ETextBox notes = new ETextBox { Location = new Point(445, 250), Size = new Size(200, 60), Txt = "Escape locks this box, a click unlocks it" };
		EUdpSend udpSend = new EUdpSend();
		EUdpRecv udpRecv = new EUdpRecv();
		ETcpClient tcp = new ETcpClient();
		PHPService service = new PHPService(new Container());

		Program(string url, int tcpPort, int udpPort)
		{
			Text = "SelsaLin example";
			ClientSize = new Size(660, 355);
			Controls.AddRange(new Control[] { chat, input, send, edit, clock, grid, list, notes });
			grid.lbl[0, 0].Text = "1";
			grid.lbl[1, 1].Text = "2";
			grid.lbl[2, 2].Text = "3";
			// The picture goes into slot 0 of imL, which the <000> tag in the welcome text draws,
			// so it is added before Text is set; Image.FromFile throws if anim.gif is missing
			// beside the executable.
			chat.imL.Add(new EGif(Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "anim.gif"))));
			chat.ScrollAlwaysInBottom = true;
			// Tags take no width in the layout; <clr 000 000 000> returns to black after the
			// coloured word.
			chat.Text = "<b>Welcome<n> to the <clr 000 000 200>SelsaLin<clr 000 000 000> example <000>\r\n";

			send.MouseUp += (s, e) => Send();
			edit.MouseUp += (s, e) => EditValue();

			udpRecv.LocalPort = udpPort;
			udpRecv.ControlMainThread = this;
			// With ControlMainThread set, Recive arrives on the form's thread, so the handler may
			// touch the chat; bytes are read back as UTF-8, the encoding Send uses.
			udpRecv.Recive += (s, e) => Say("UDP from " + e.sourcePoint + ": " + Encoding.UTF8.GetString(e.buf));
			udpRecv.Start();
			// Sender and receiver share one port, so each sent datagram comes back to this window;
			// a port outside 1..65534 is ignored by the setter and the sender stays on 1234.
			udpSend.RemotePort = udpPort;

			tcp.ServerPort = tcpPort;
			tcp.ControlMainThread = this;
			tcp.Recive += (s, e) => Say("TCP echo: " + Encoding.UTF8.GetString(e.buf));
			tcp.DisconnectFromServer += s => Say("<clr 200 000 000>TCP disconnected<clr 000 000 000>");
			// Connect returns false when nothing listens, so the chat shows the red notice and
			// Send then skips TCP.
			Say(tcp.Connect() ? "TCP connected to 127.0.0.1:" + tcpPort : "<clr 200 000 000>TCP: no server on port " + tcpPort + "<clr 000 000 000>");

			service.Url = url;
			service.Regist += (s, e) => Say("Service registration: " + (e.Error ? e.ErrorString : "ok"));
			service.ErrorResp += (s, e) => Say("<clr 200 000 000>Service error " + e.Answer + ": " + e.ErrorString + "<clr 000 000 000>");
			service.ResponseData += (s, e) => ShowRows(e.strL);
			service.Login = "demo";
			service.md5Pass = PHPService.GetMD5("demo");
			// Login and md5Pass are set first because later data requests authenticate with them;
			// the answers come back in order: registration, create, insert, then the last three
			// rows through ShowRows.
			service.RequestRegistration(service.Login, service.md5Pass);
			// The last argument is true only for the select, the one statement whose answer
			// carries rows.
			service.RequestData(PHPService.FreeSql.GetPostData("create table if not exists notes (id integer primary key, text text)", null, false));
			service.RequestData(PHPService.FreeSql.GetPostData_InsertRow("notes", new Dictionary<string, string> { { "text", "started " + DateTime.Now } }));
			service.RequestData(PHPService.FreeSql.GetPostData("select id, text from notes order by id desc limit 3", null, true));
		}

		void Say(string s)
		{
			chat.AddText(s + "\r\n");
		}

		void Send()
		{
			string s = input.Text;
			// An empty box sends nothing and adds nothing to the list.
			if (s == "") return;
			list.Add(s);
			byte[] b = Encoding.UTF8.GetBytes(s);
			udpSend.SendData(b);
			// UDP failures come back as -1 and are not shown; TCP is tried only while IsConnect is
			// true.
			if (tcp.IsConnect) tcp.Send(b);
			input.Text = "";
		}

		void EditValue()
		{
			using (var f = new FormEditValue())
			{
				f.SetParams("A number from 1 to 100", 160, null, "");
				// Opens with 50 and accepts integers from 1 to 100; Enter with a valid value
				// returns true, Escape false, and out-of-range input is refused with a message box
				// while the dialog stays open.
				if (f.ShowDialog(50, false, 1, 100)) Say("Value: " + f.Value);
			}
		}

		void ShowRows(List<string> strL)
		{
			string err;
			// err is empty on success; rows are keyed by upper-cased column names, so id and text
			// are read as ID and TEXT.
			var rows = PHPService.FreeSql.ParseRequestString(strL, out err);
			if (err != "") Say("Service: " + err);
			else if (rows == null) Say("Service: done");
			else foreach (var r in rows) Say("Service row " + r["ID"] + ": " + r["TEXT"]);
		}

		[STAThread]
		static void Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
			// int.Parse throws FormatException on a non-numeric port, ending the program before
			// the window opens.
			int tcpPort = args.Length > 1 ? int.Parse(args[1]) : 6540;
			int udpPort = args.Length > 2 ? int.Parse(args[2]) : 6541;
			Application.Run(new Program(url, tcpPort, udpPort));
		}
	}
}
