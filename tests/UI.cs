using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaLin.Tests
{
	/// <summary>
	/// One Windows Forms thread for all tests: a shown form with its message loop running.
	/// </summary>
	static class UI
	{
		static Form form;
		public static List<Exception> Errors = new List<Exception>();

		public static Form Form
		{
			get { lock (Errors) if (form == null) Start(); return form; }
		}

		static void Start()
		{
			Form f = null;
			var ready = new ManualResetEvent(false);
			var t = new Thread(() =>
			{
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				Application.ThreadException += (s, e) => Errors.Add(e.Exception);
				f = new Form { Width = 640, Height = 480 };
				f.Shown += (s, e) => ready.Set();
				Application.Run(f);
			});
			t.SetApartmentState(ApartmentState.STA);
			t.IsBackground = true;
			t.Start();
			ready.WaitOne();
			form = f;
		}

		/// <summary>Runs f on the form's thread; fails instead of waiting for a thread that died.</summary>
		public static T Do<T>(Func<T> f)
		{
			if (!Form.InvokeRequired) return f();
			IAsyncResult r = Form.BeginInvoke(f);
			if (!r.AsyncWaitHandle.WaitOne(30000)) throw new TimeoutException("The form's thread does not answer");
			return (T)Form.EndInvoke(r);
		}
		public static void Do(Action a) { Do(() => { a(); return 0; }); }

		/// <summary>Puts the control alone on the form, shows it and lets it paint.</summary>
		public static T Add<T>(T c) where T : Control
		{
			Do(() =>
			{
				while (Form.Controls.Count > 0) Form.Controls[0].Dispose();
				Form.Controls.Add(c);
				c.Show();
				Form.Refresh();
			});
			Sleep(100);
			return c;
		}

		/// <summary>Polls cond on the form's thread until it holds or ms pass.</summary>
		public static bool Wait(Func<bool> cond, int ms = 5000)
		{
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				if (Do(cond)) return true;
				Thread.Sleep(20);
			}
			return Do(cond);
		}

		public static void Sleep(int ms) { Wait(() => false, ms); }

		/// <summary>Calls a control's own non-public handler, as a mouse or key event does.</summary>
		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == args.Length)
						return Do(() => m.Invoke(o, args));
			throw new MissingMethodException(name);
		}

		public static object Field(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null) return f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		/// <summary>A message box that is open on any thread.</summary>
		public static Form MessageBoxForm()
		{
			return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && !(f is FormEditValue) && f.Visible);
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int p = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return p;
		}

		/// <summary>The repository's stubs/ folder, found upwards from the test assembly.</summary>
		public static string Stubs(string file)
		{
			for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "stubs", file)))
					return Path.Combine(d.FullName, "stubs", file);
			throw new FileNotFoundException(file);
		}

		/// <summary>Starts php-cli with the arguments and waits until port accepts connections.</summary>
		public static Process Php(int port, string db, params string[] args)
		{
			var si = new ProcessStartInfo("php", string.Join(" ", args)) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			if (db != null) si.EnvironmentVariables["PHPSERVICE_DB"] = db;
			var p = Process.Start(si);
			p.BeginErrorReadLine(); p.BeginOutputReadLine();
			for (int i = 0; i < 100; i++)
			{
				try { using (var c = new TcpClient("127.0.0.1", port)) return p; }
				catch (SocketException) { Thread.Sleep(50); }
			}
			p.Kill();
			throw new Exception("php did not start");
		}
	}
}
