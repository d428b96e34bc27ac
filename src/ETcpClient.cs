/*
 * Connects to a TCP server and exchanges length-prefixed frames, each a 4-byte little-endian Int32
 * length followed by that many payload bytes. Connect opens the socket synchronously and starts an
 * asynchronous read loop. In that loop EndReceive appends every chunk to recvDataList, and
 * GetTelegramm cuts complete frames out of it, raising Recive once per frame. Send adds the length
 * prefix the same way. When ControlMainThread is set and the caller is on another thread, Recive
 * and the disconnect path are marshalled to that control with Control.Invoke; otherwise they run
 * on the read callback's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace SelsaLin
{
	[ToolboxBitmap(typeof(ETcpClient), "TcpClient.bmp")]
	[DefaultEvent("Recive")]
	public class ETcpClient : Component
	{
		/// <summary>
		/// Carries one frame's payload, without its 4-byte length header.
		/// </summary>
		public class RecvEventArgs : EventArgs
		{
			public byte[] buf;
			public RecvEventArgs(byte[] buf)
			{
				this.buf = buf;
			}
		}

		private delegate void OnReciveEventDelegate(byte[] buf);
		public delegate void OnReciveDelegate(object Sender, RecvEventArgs e);
		public delegate void DisconnectDelegate();
		public delegate void OnDisconnectDelegate(object Sender);
		private delegate void OnDisconnectEventDelegate();

		System.Net.Sockets.TcpClient client;
		System.Net.Sockets.NetworkStream NetStream;
		/// <summary>
		/// Reused by every read, so each read's bytes are copied out before the next BeginRead.
		/// </summary>
		byte[] recvBuffer;
		Control ctrl;
		TcpLog Log;

		/// <summary>
		/// Holds received bytes not yet parsed into frames, so a frame split across several reads
		/// is rebuilt here.
		/// </summary>
		private List<byte> recvDataList = new List<byte>();

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsConnect
		{
			// True from a successful Connect until Disconnect or a failed Connect resets client;
			// the socket itself is not checked.
			get { return client != null; }
		}

		private string pServerIP = "127.0.0.1";
		[DefaultValue("127.0.0.1")]
		public string ServerIP
		{
			get { return pServerIP; }
			// Ignored while a client exists, so the new value applies at the next Connect.
			set { if (client == null) pServerIP = value; }
		}
		private int pServerPort = 654;
		[DefaultValue(654)]
		public int ServerPort
		{
			get { return pServerPort; }
			set { if (client == null) pServerPort = value; }
		}

		int pPackSize = 1024 * 100;
		[DefaultValue(1024*100)]
		public int MaxPackSize
		{
			get { return pPackSize; }
			// Also the largest payload length GetTelegramm accepts; a frame longer than one read
			// still parses within this cap because chunks accumulate in recvDataList.
			set
			{
				if (client == null)
				{
					pPackSize = value;
					recvBuffer = new Byte[pPackSize];
				}
			}
		}
		/// <summary>
		/// Setting this also gives the same control to the log.
		/// </summary>
		public Control ControlMainThread
		{ get { return ctrl; } set { ctrl = value; Log.MainCtrl = value; } }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public EndPoint EndPoint
		{
			get
			{
				if (client == null) return null;
				if (client.Client == null) return null;
				// This is the local endpoint of the socket, not the server's.
				return client.Client.LocalEndPoint;
			}
		}

		public string[] GetLog()
		{
			return Log.GetLog();
		}

		public ETcpClient()
		{
			Log = new TcpLog(ctrl);
		}

		public event OnReciveDelegate Recive;
		private void OnRecive(byte[] buf)
		{
			if (Recive != null)
			{
				Recive(this, new RecvEventArgs(buf));
			}
		}

		public event OnDisconnectDelegate DisconnectFromServer;
		private void OnDisconnect()
		{
			if (DisconnectFromServer != null)
			{
				DisconnectFromServer(this);
			}
		}

		public bool Connect()
		{// подключение к серверу
			// A second Connect returns false without reconnecting.
			if (client != null) return false;
			try
			{
				recvBuffer = new Byte[pPackSize];
				// A partial frame left by the previous connection is not part of this one.
				recvDataList.Clear();
				client = new System.Net.Sockets.TcpClient();
				client.Connect(pServerIP, pServerPort);
				NetStream = client.GetStream();
				// The stream is passed as state so EndReceive can finish this read and start the
				// next one on it.
				NetStream.BeginRead(recvBuffer, 0, recvBuffer.Length, new AsyncCallback(EndReceive), NetStream);
				Log.WriteLog("Подключение к серверу: " + client.Client.RemoteEndPoint.ToString() + " Клиент: " + client.Client.LocalEndPoint.ToString());
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLog("Подключение к серверу: Не удалось подключиться к серверу " + pServerIP + ":" + pServerPort.ToString() + ". " + ex);
				// Closing and resetting client lets Connect be retried and keeps IsConnect false
				// after a failure.
				if (client != null) client.Close();
				client = null;
				return false;
			}
		}
		/// <summary>
		/// Nulls client even when Close throws and then raises DisconnectFromServer; with no client
		/// it returns without raising it.
		/// </summary>
		public void Disconnect()
		{
			if (client == null) return;
			try
			{
				if (client != null)
				{
					if (client.Connected)
					{
						Log.WriteLog("Отключение от сервера: " + client.Client.RemoteEndPoint.ToString() + " Клиент: " + client.Client.LocalEndPoint.ToString());
					}
					client.Close();
					client = null;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("Ошибка отключения от сервера: " + ex.Message);
				client = null;
			}
			OnDisconnect();
		}

		void EndReceive(IAsyncResult ia)
		{// прием данных
			try
			{
				System.Net.Sockets.NetworkStream ns = (System.Net.Sockets.NetworkStream)ia.AsyncState;
				if (ns == null) return;
				int i = 0;
				try
				{
					i = ns.EndRead(ia);
				}
				catch
				{
					Log.WriteLog("Прием данных: Сервер принудительно отключил клиента или произошла ошибка. Клиент отключен");
					// The callback may run off the control's thread, so Disconnect is invoked on
					// that thread when a control is set.
					if (ctrl != null && ctrl.InvokeRequired)
					{
						ctrl.Invoke(new DisconnectDelegate(Disconnect));
					}
					else
					{
						Disconnect();
					}
					return;
				}
				// A zero-byte read means the peer closed; no new read is started and the client is
				// disconnected as on a read error.
				if (i == 0)
				{
					Log.WriteLog("Прием данных: !!!приняты данные длиной 0");
					if (ctrl != null && ctrl.InvokeRequired)
						ctrl.Invoke(new DisconnectDelegate(Disconnect));
					else
						Disconnect();
				}
				else
				{
					// Only the first i bytes are from this read; the rest of recvBuffer may hold
					// older data.
					byte[] by = new byte[i];
					Array.Copy(recvBuffer, 0, by, 0, by.Length);
					Log.WriteLog("Прием данных: приняты данные длиной " + i.ToString());
					// разбор приня
					recvDataList.AddRange(by);
					// Frames are parsed before the next read starts, so this chunk's Recive
					// handlers finish first.
					GetTelegramm();
					// продолжить прием
					ns.BeginRead(recvBuffer, 0, recvBuffer.Length, new AsyncCallback(EndReceive), ns);
				}
			}
			catch (Exception ex)
			{
				// Errors from parsing, handlers or the next BeginRead are logged here, and no
				// further read is started.
				Log.WriteLog("Ошибка приема данных: " + ex.Message);
			}
		}

		void GetTelegramm()
		{// разбор пришедшего буфера
			while (true)
			{
				if (recvDataList.Count == 0)
				{
					return;
				}
				// Fewer than 4 bytes left stay in the list, so a length header split across two
				// reads is completed by the next one.
				if (recvDataList.Count < 4)
				{
					Log.WriteLog("Ошибка разбора телеграммы: В буфере менее 4-х байт");
					return;
				}
				// длина сообщения
				using (MemoryStream ms = new MemoryStream(recvDataList.ToArray()))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						// длина
						int tlen = br.ReadInt32();
						// проверка ошибки длины
						if (tlen < 0)
						{// отрицательная длина телеграммы
							Log.WriteLog("Ошибка разбора телеграммы: недопустимая длина телеграммы в буфере " + tlen);
							recvDataList.Clear();
							// The header cannot be trusted, so all buffered bytes are dropped and
							// parsing waits for the next read.
							break;
						}
						if (tlen > pPackSize)
						{// слишком большой размер телеграммы
							Log.WriteLog("Ошибка разбора телеграммы: слишком большая длина телеграммы в буфере " + tlen);
							recvDataList.Clear();
							break;
						}
						// Example: 10 buffered bytes with header 3 hold a full frame (3 + 4 = 7 ≤
						// 10); bytes 4 to 6 become the payload, 7 bytes are removed, and the loop
						// sees the remaining 3.
						if (recvDataList.Count >= tlen + 4)
						{// телеграмма полная
							// выделить телеграмму
							byte[] b = new byte[tlen];
							br.Read(b, 0, tlen);
							// очистить буфер
							recvDataList.RemoveRange(0, tlen + 4);
							Log.WriteLog("Прием телеграммы: принята телеграмма длиной " + tlen.ToString());
							// обработка телеграммы
							if (ctrl != null && ctrl.InvokeRequired)
							{
								// Invoke blocks until the handler returns, so frames reach
								// handlers in order.
								ctrl.Invoke(new OnReciveEventDelegate(OnRecive), new object[] { b });
							}
							else
								OnRecive(b);
						}
						else
							break;
					}
				}
			}
		}

		public bool Send(byte[] buf)
		{// отправляет данные
			try
			{// создать буфер отправки
				byte[] sendbuf;
				using (MemoryStream ms = new MemoryStream())
				{
					using (BinaryWriter bw = new BinaryWriter(ms))
					{// длина телеграммы
						// Example: a 3-byte payload goes out as 03 00 00 00 followed by the 3
						// bytes, 7 bytes in all.
						bw.Write(buf.Length);
						// данные
						bw.Write(buf);
						ms.SetLength(buf.Length + 4);
						sendbuf = ms.ToArray();
					}
				}
				// Sent synchronously on the socket, not through NetStream.
				client.Client.Send(sendbuf);
				Log.WriteLog(String.Format("Отправлен пакет на сервер, длиной {0} (общей длиной {1})", buf.Length, sendbuf.Length));
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLog("Невозможно передать пакет:" + ex.Message);
				// Any failure disconnects an existing client, raising DisconnectFromServer, and
				// Send returns false.
				Disconnect();
				return false;
			}
		}
	}
}
