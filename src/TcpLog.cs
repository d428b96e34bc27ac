using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelsaLin
{
	/// <summary>
	/// Log of ETcpClient; written from socket callbacks on other threads, so every access is locked.
	/// </summary>
	public class TcpLog
	{
		public Control MainCtrl;
		List<string> lines = new List<string>();

		public TcpLog(Control ctrl)
		{
			MainCtrl = ctrl;
		}

		public void WriteLog(string s)
		{
			lock (lines)
			{
				lines.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + s);
			}
		}

		public string[] GetLog()
		{
			lock (lines)
			{
				return lines.ToArray();
			}
		}
	}
}
