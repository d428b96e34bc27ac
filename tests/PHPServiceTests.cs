/*
 * Tests PHPService against the phpservice.php stub run by PHP's built-in web server on a free
 * port, given the temporary file db; xUnit creates a new instance, so a new server and file, for
 * each test. Every event handler adds its argument to answers, so the type of the single answer
 * tells which event fired: a List<string> for data, RegistEventArgs for registration or password
 * change, ErrEventArgs for errors. Ask relies on one request giving exactly one answer. An answer
 * is fields split at ~, DONE at index 1 after success, as the proxy test's reply shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Sql = SelsaLin.PHPService.FreeSql;

namespace SelsaLin.Tests
{
	public class PHPServiceTests : IDisposable
	{
		Process php;
		/// <summary>
		/// GetTempFileName creates an empty file; Dispose deletes it.
		/// </summary>
		string db = Path.GetTempFileName();
		PHPService svc;
		List<object> answers = new List<object>();

		public PHPServiceTests()
		{
			int port = UI.FreePort();
			php = UI.Php(port, db, "-S", "127.0.0.1:" + port, UI.Stubs("phpservice.php"));
			svc = Service("http://127.0.0.1:" + port + "/");
		}

		PHPService Service(string url)
		{
			return UI.Do(() =>
			{
				var s = new PHPService(new Container()) { Url = url };
				s.ResponseData += (o, e) => answers.Add(e.strL);
				s.Regist += (o, e) => answers.Add(e);
				s.ChangePass += (o, e) => answers.Add(e);
				s.ErrorResp += (o, e) => answers.Add(e);
				return s;
			});
		}

		public void Dispose()
		{
			UI.Do(() => svc.Dispose());
			php.Kill();
			File.Delete(db);
		}

		/// <summary>Sends a request on the form's thread and returns the event that answers it.</summary>
		T Ask<T>(Action<PHPService> send)
		{
			answers.Clear();
			UI.Do(() => send(svc));
			// Up to 10 seconds for the first answer; Single then fails if more than one has
			// arrived.
			Assert.True(UI.Wait(() => answers.Count > 0, 10000));
			return Assert.IsType<T>(answers.Single());
		}

		List<string> Run(string data)
		{
			return Ask<List<string>>(s => s.RequestData(data));
		}

		void LogIn()
		{
			Assert.False(Ask<PHPService.RegistEventArgs>(s => s.RequestRegistration("ann", PHPService.GetMD5("pw"))).Error);
			svc.Login = "ann";
			// Later requests authenticate with Login and md5Pass, so they are set once
			// registration succeeded.
			svc.md5Pass = PHPService.GetMD5("pw");
		}

		[Fact]
		public void RegisterLoginAndChangePassword()
		{
			LogIn();
			// Registering ann again with another password is an error.
			Assert.True(Ask<PHPService.RegistEventArgs>(s => s.RequestRegistration("ann", PHPService.GetMD5("other"))).Error);
			string select = Sql.GetPostData("select 1 as one", null, true);
			svc.md5Pass = PHPService.GetMD5("wrong");
			// A wrong md5Pass makes a data request fail with ErrorLogin instead of a data answer.
			Assert.Equal(PHPService.ErrorAnswer.ErrorLogin, Ask<PHPService.ErrEventArgs>(s => s.RequestData(select)).Answer);
			svc.md5Pass = PHPService.GetMD5("pw");
			// RequestChangePass authenticates with the current md5Pass and answers with
			// RegistEventArgs; afterwards only the new hash logs in.
			Assert.False(Ask<PHPService.RegistEventArgs>(s => s.RequestChangePass(PHPService.GetMD5("new"))).Error);
			Assert.Equal(PHPService.ErrorAnswer.ErrorLogin, Ask<PHPService.ErrEventArgs>(s => s.RequestData(select)).Answer);
			svc.md5Pass = PHPService.GetMD5("new");
			Assert.Equal("DONE", Run(select)[1]);
		}

		[Fact]
		public void InsertUpdateAndSelectKeepEscapedValues()
		{
			LogIn();
			string err;
			Run(Sql.GetPostData("create table t (id integer, name text)", null, false));
			// The value mixes ~, which splits answer fields, with & + and %, which have meaning in
			// the form-encoded request, plus ; and \; all must read back unchanged.
			Run(Sql.GetPostData_InsertRow("t", new Dictionary<string, string> { { "id", "1" }, { "name", @"a;b\c~d&e+f%" } }));
			Run(Sql.GetPostData_InsertRow("t", new Dictionary<string, string> { { "id", "2" }, { "name", "x" } }));
			Run(Sql.GetPostData_UpdateRow("t", new Dictionary<string, string> { { "name", @"y\;~" } }, "id = 2"));
			var rows = Sql.ParseRequestString(Run(Sql.GetPostData("select id, name from t order by id", null, true)), out err);
			Assert.Equal("", err);
			Assert.Equal(new[] { "1", "2" }, rows.Select(r => r["ID"]));
			Assert.Equal(new[] { @"a;b\c~d&e+f%", @"y\;~" }, rows.Select(r => r["NAME"]));
			// ?0 takes the list's first item; a select with no rows parses to an empty list, not
			// null.
			Assert.Empty(Sql.ParseRequestString(Run(Sql.GetPostData("select * from t where id = ?0", new List<string> { "9" }, true)), out err));
			Assert.Equal("", err);
			Sql.ParseRequestString(Run(Sql.GetPostData("selec nothing", null, true)), out err);
			// An SQL error comes back as a data answer with the message in err.
			Assert.Contains("syntax error", err);
		}

		[Fact]
		public void OneRequestReachesTheServiceOnce()
		{
			LogIn();
			Run(Sql.GetPostData("create table t (n integer)", null, false));
			// About half a second of work, so the request is still waiting over several timer ticks.
			Run(Sql.GetPostData("insert into t select count(*) from (with recursive c(x) as (select 1 union all select x+1 from c limit 1000000) select x from c)", null, false));
			// Waits past more timer ticks; a resent insert would add a second row.
			UI.Sleep(1500);
			string err;
			var rows = Sql.ParseRequestString(Run(Sql.GetPostData("select count(*) as n from t", null, true)), out err);
			Assert.Equal("1", rows.Single()["N"]);
		}

		[Fact]
		public void AFailingHandlerNeitherReplaysTheAnswerNorDropsTheNextRequest()
		{
			LogIn();
			bool thrown = false;
			// Only the first data answer's extra handler throws.
			svc.ResponseData += (o, e) => { if (!thrown) { thrown = true; throw new Exception("handler"); } };
			answers.Clear();
			UI.Do(() =>
			{
				svc.RequestData(Sql.GetPostData("select 1 as one", null, true));
				svc.RequestData(Sql.GetPostData("select 2 as two", null, true));
			});
			// The throw yields one ErrorProcessing error after the first answer, the second
			// request is still answered, and the 500 ms wait shows nothing is replayed.
			Assert.True(UI.Wait(() => answers.Count == 3, 10000));
			UI.Sleep(500);
			Assert.Equal(3, answers.Count);
			// Index 2 holds the first column's name, one.
			Assert.Equal("one", ((List<string>)answers[0])[2]);
			Assert.Equal(PHPService.ErrorAnswer.ErrorProcessing, Assert.IsType<PHPService.ErrEventArgs>(answers[1]).Answer);
			Assert.Equal("two", ((List<string>)answers[2])[2]);
		}

		[Fact]
		public void ProxyRequestGetsItsCounterAsAQuery()
		{
			var proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			// With Proxy set, the request goes to ProxyAddr and ProxyPort, the local listener,
			// carrying the service URL only in its request line.
			UI.Do(() => { svc.Url = "http://phpservice.test/"; svc.Proxy = true; svc.ProxyAddr = "127.0.0.1"; svc.ProxyPort = ((IPEndPoint)proxy.LocalEndpoint).Port; });
			string line = null;
			var serve = new Thread(() =>
			{
				using (var c = proxy.AcceptTcpClient())
				{
					var r = new StreamReader(c.GetStream());
					line = r.ReadLine();
					// Skips headers up to the blank line, then replies with a fixed 18-byte body
					// of three ~-separated fields.
					while (r.ReadLine() != "") { }
					byte[] a = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 18\r\nConnection: close\r\n\r\nDONE~DONE~NOT_DATA");
					c.GetStream().Write(a, 0, a.Length);
				}
			});
			serve.Start();
			Assert.Equal("NOT_DATA", Run("&sql=select+1")[2]);
			serve.Join();
			proxy.Stop();
			// The request line holds the absolute URL plus the request counter as query up, 0 for
			// the first request.
			Assert.Equal("POST http://phpservice.test/?up=0 HTTP/1.1", line);
		}

		[Fact]
		public void MissingOrFailingServiceGivesErrors()
		{
			UI.Do(() => svc.Dispose());
			svc = Service("http://127.0.0.1:" + UI.FreePort() + "/");
			// Nothing listens on the fresh port, so the request fails with ErrorConnect.
			Assert.Equal(PHPService.ErrorAnswer.ErrorConnect, Ask<PHPService.ErrEventArgs>(s => s.RequestData("&sql=select+1")).Answer);
			// A database path that is a folder makes the service itself fail.
			php.Kill();
			int port = UI.FreePort();
			php = UI.Php(port, Path.GetTempPath(), "-S", "127.0.0.1:" + port, UI.Stubs("phpservice.php"));
			svc.Url = "http://127.0.0.1:" + port + "/";
			// The stub's own failure arrives as ErrorServer, not as a connection error.
			Assert.Equal(PHPService.ErrorAnswer.ErrorServer, Ask<PHPService.ErrEventArgs>(s => s.RequestData("&sql=select+1")).Answer);
		}
	}
}
