using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;

namespace SelsaLin
{
/// <summary>
/// Класс обеспечивающий двухстороннюю связь с веб-сервисом, написанным на PHP. Позволяет выполнят запросы SELECT/INSERT/UPDATE на языке, близком к SQL.
/// </summary>
public class PHPService : System.ComponentModel.Component
{
	private System.ComponentModel.IContainer components = null;

	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		// A container disposes through here; Dispose() below stops the send thread and the timer.
		if (disposing)
		{
			Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
	}

	#region Данные для подключения

	//данные для подключения
	private class ConnectData
	{
		public string url = "localhost";
		public bool proxy = false;
		public string proxyAddr = "";
		public int proxyPort = 8080;
		public bool proxyAuten = false;
		public string proxyLogin = "";
		public string proxyPass = "";
		public string postStr = "";
		public int timeout = ConnectData._timeout;
		private static int _timeout = 1000 * 5;
		public ConnectData()
		{
			Construct("localhost", false, "", 8080, false, "", "", "", ConnectData._timeout);
		}
		public ConnectData(string url, string postStr)
		{
			Construct(url, false, "", 0, false, "", "", postStr, ConnectData._timeout);
		}
		private void Construct(string url, bool proxy, string proxyAddr, int proxyPort, bool proxyAuten, string proxyLogin, string proxyPass, string postStr, int timeout)
		{
			this.url = url;
			this.proxy = proxy;
			this.proxyAddr = proxyAddr;
			this.proxyPort = proxyPort;
			this.proxyAuten = proxyAuten;
			this.proxyLogin = proxyLogin;
			this.proxyPass = proxyPass;
			this.postStr = postStr;
			this.timeout = timeout;
		}
		/// <summary>
		/// Copies every connection setting but replaces the post string.
		/// </summary>
		public ConnectData Clone(string postStr)
		{
			ConnectData x = new ConnectData(this.url, postStr);
			x.proxy = this.proxy;
			x.proxyAddr = this.proxyAddr;
			x.proxyPort = this.proxyPort;
			x.proxyAuten = this.proxyAuten;
			x.proxyLogin = this.proxyLogin;
			x.proxyPass = this.proxyPass;
			x.timeout = this.timeout;
			return x;
		}
	}

	ConnectData _conn = new ConnectData();

	/// <summary>
	/// Адрес вебсервиса
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - localhost</para>
	/// </remarks>
	public string Url
	{
		get { return _conn.url; }
		set { _conn.url = value; }
	}
	/// <summary>
	/// Доступ через прокси
	/// </summary>
	public bool Proxy
	{
		get { return _conn.proxy; }
		set { _conn.proxy = value; }
	}
	/// <summary>
	/// Адрес прокси-сервера
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - пустя строка</para>
	/// </remarks>
	public string ProxyAddr
	{
		get { return _conn.proxyAddr; }
		set { _conn.proxyAddr = value; }
	}
	/// <summary>
	/// Порт прокси-сервера
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - 8080</para>
	/// </remarks>
	public int ProxyPort
	{
		get { return _conn.proxyPort; }
		set { _conn.proxyPort = value; }
	}
	/// <summary>
	/// Используется ли авторизация на прокси-сервере.
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - false.</para>
	/// 	<para>Если true, тогда требуется указать логин и пароль в соответствующих полях ProxyLogin и ProxyPass</para>
	/// </remarks>
	public bool ProxyAuten
	{
		get { return _conn.proxyAuten; }
		set { _conn.proxyAuten = value; }
	}
	/// <summary>
	/// Логин для прокси
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - пустая строка</para>
	/// </remarks>
	public string ProxyLogin
	{
		get { return _conn.proxyLogin; }
		set { _conn.proxyLogin = value; }
	}
	/// <summary>
	/// Пароль для прокси
	/// </summary>
	/// <remarks>
	/// 	<para>По-умолчанию - пустая строка</para>
	/// </remarks>
	public string ProxyPass
	{
		get { return _conn.proxyPass; }
		set { _conn.proxyPass = value; }
	}

	/// <summary>
	/// Через какое время сдаваться при отсутствии соединения
	/// </summary>
	public int TimeoutConnect
	{
		get { return _conn.timeout; }
		set { _conn.timeout = value; }
	}
	int _timeoutAnswer = 1000 * 10;
	/// <summary>
	/// Время ожидания ответа сервера на запрос Select/Insert/Update
	/// </summary>
	public int TimeoutAnswer
	{
		get { return _timeoutAnswer; }
		set { _timeoutAnswer = value; }
	}
	#endregion

	#region Данные для отправки серверу

	public string Login = "";
	public string md5Pass = "";
	List<string> PostStrList = new List<string>();

	#endregion

	#region События

	//---------------------------------------------
	//События и их обработка
	public event OnRespDelegate ResponseData;

	/// <summary>
	/// Выполняет обработку события ResponseData
	/// </summary>
	/// <param name="strL">Строки ответа сервера</param>
	public virtual void OnResponseData(List<string> strL)
	{
		if (ResponseData != null)
		{
			ResponseData(this, new RespEventArgs(strL));
		}
	}

	public event OnRegistDelegate Regist;

	/// <summary>
	/// Выполняет обработку события Regist
	/// </summary>
	/// <param name="e">Параметры события</param>
	public void OnRegist(RegistEventArgs e)
	{
		if (this.Regist != null)
		{
			Regist(this, e);
		}
	}

	public event OnRegistDelegate ChangePass;

	/// <summary>
	/// Выполняет обработку события ChangePass
	/// </summary>
	/// <param name="e">Параметры события</param>
	public void OnChangePass(RegistEventArgs e)
	{
		if (this.ChangePass != null)
		{
			ChangePass(this, e);
		}
	}

	public event OnErrorDelegate ErrorResp;

	/// <summary>
	/// Выполняет обработку события ErrorResp
	/// </summary>
	/// <param name="e">Параметры события</param>
	public void OnErrorResp(ErrEventArgs e)
	{
		if (this.ErrorResp != null)
		{
			ErrorResp(this, e);
		}
	}

	#region Делегаты
	/// <summary>
	/// Перечисление, определяющее ошибку сервера.
	/// </summary>
	public enum ErrorAnswer : int
	{
		/// <summary>
		/// Где-то в вебсервисе (ошибки и т.д.)
		/// </summary>
		ErrorServer,
		/// <summary>
		/// При соединении
		/// </summary>
		ErrorConnect,
		/// <summary>
		/// При обработке ответа сервера
		/// </summary>
		ErrorProcessing,
		/// <summary>
		/// При авторизации
		/// </summary>
		ErrorLogin
	}

	//---------------

	public class RespEventArgs : System.EventArgs
	{
		public List<string> strL;
		public RespEventArgs(List<string> strL)
		{
			this.strL = strL;
		}
	}

	//---------------

	public class RegistEventArgs : System.EventArgs
	{
		/// <summary>
		/// Ошибка
		/// </summary>
		public bool Error = false;
		/// <summary>
		/// Строка с описанием ошибки
		/// </summary>
		public string ErrorString = "";
		public RegistEventArgs(string ErrorString)
		{
			// Error is true exactly when ErrorString is not empty.
			this.Error = (ErrorString != "");
			this.ErrorString = ErrorString;
		}
	}

	//---------------
	public class ErrEventArgs : System.EventArgs
	{
		/// <summary>
		/// Код ошибки
		/// </summary>
		public ErrorAnswer Answer;
		/// <summary>
		/// Текст ошибки
		/// </summary>
		public string ErrorString = "";
		public ErrEventArgs(ErrorAnswer Answer, string ErrorString)
		{
			this.Answer = Answer;
			this.ErrorString = ErrorString;
		}
	};
	public delegate void OnRespDelegate(object Sender, RespEventArgs e);
	public delegate void OnRegistDelegate(object Sender, RegistEventArgs e);
	public delegate void OnErrorDelegate(object Sender, ErrEventArgs e);

	#endregion

	#endregion

	#region Данные для получения ответа от сервера

	/// <summary>
	/// Когда это время истекает, поток SendThread убивается
	/// </summary>
	DateTime dtTimeOut = DateTime.MaxValue;

	string lastPostString = "";
	/// <summary>
	/// Последний посланный запрос
	/// </summary>
	public string LastPostString
	{
		get { return lastPostString; }
	}

	string answer = "";
	/// <summary>
	/// Ответ на последних запрос
	/// </summary>
	public string LastAnswerString
	{
		get { return answer; }
	}

	enum CommResult
	{
		None,
		Done,
		Error
	}
	CommResult connRes;
	Exception connEx;
	Thread th;
	object locker = new object();

	#endregion

	System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="container">Контэйнер</param>
	public PHPService(System.ComponentModel.IContainer container)
	{
		// The container must not be null. The component is owned by and disposed with it.
		container.Add(this);

		tmr.Interval = 100;
		tmr.Tick += new EventHandler(Timer_Tick);

		locker = new object();
	}

	/// <summary>
	/// Обрабатывает очередь запросов: запускает поток отправки, следит за таймаутом и разбирает ответ
	/// </summary>
	void Timer_Tick(object source, EventArgs e)
	{
		// The timer stays stopped while a tick runs and is restarted only at the end, or early
		// while the send thread is still alive, so ticks never overlap.
		tmr.Stop();
		try
		{
			if (th != null && th.IsAlive)
			{
				if (DateTime.Now >= dtTimeOut)
				{
					th.Abort();
					th = null;
					OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorConnect, "Время ожидания ответа истекло"));
				}
				tmr.Start();
				return;
			}
			// A non-None result is left by the send thread and is handled exactly once, then reset
			// to None.
			if (connRes != CommResult.None)
			{
				// A thread aborted on timeout has already been reported above.
				if (connRes == CommResult.Error && !(connEx.GetBaseException() is ThreadAbortException))
				{
					OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorConnect, connEx.Message));
				}
				if (connRes == CommResult.Done)
				{
					ParseAnswer();
				}
				connRes = CommResult.None;
				// The head of the queue stays in place while its request is in flight and is
				// removed only after its result has been handled, so the queue advances one
				// request per result.
				PostStrList.RemoveAt(0);
			}
			else if (PostStrList.Count > 0)
			{
				answer = "";
				connEx = null;
				// The deadline is set before the thread starts, so the first tick that sees the
				// thread alive can already compare against it.
				dtTimeOut = DateTime.Now.AddMilliseconds(TimeoutAnswer);
				th = new Thread(this.SendThread);
				// The send thread gets its own copy carrying the head request, so property changes
				// made while it runs do not reach that request.
				ConnectData conn = this._conn.Clone(this.PostStrList[0]);
				th.Start(conn);
			}
		}
		catch (Exception ex)
		{
			OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorProcessing, "Ошибка в коде: " + ex.Message + "\r\nТрассировка: " + ex.StackTrace));
			dtTimeOut = DateTime.MaxValue;
			// The answer is handled, so the next tick sends the next request instead of replaying it.
			connRes = CommResult.None;
			PostStrList.RemoveAt(0);
		}
		if (this.PostStrList.Count > 0)
		{
			tmr.Start();
			return;
		}
		// With the queue empty, no deadline is pending.
		dtTimeOut = DateTime.MaxValue;
	}

	#region Разбор ответа от сервера ParseAnswer()

	void ParseAnswer()
	{
		// Fewer than two items means the answer held no unescaped '~', so there is no status to
		// read.
		List<string> strResp = GetStringList(answer, '~');
		if (strResp.Count < 2)
		{
			OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorServer, "Невозможно разобрать ответ: " + answer));
			return;
		}
		string err = strResp[0];
		switch (err)
		{
			case "ERROR":
				OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorServer, "Ошибка на стороне сервиса: " + answer));
				break;
			case "NOT_LOGIN":
				OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorLogin, "Не удалось авторизироваться"));
				break;
			case "DONE":
				// Handlers receive the whole list with the status still at index 0.
				// ParseRequestString reads the SQL status at index 1.
				OnResponseData(strResp);
				break;
			case "LOGIN_EXIST":
				OnRegist(new RegistEventArgs("Такой логин уже существует"));
				break;
			case "REGIST_OK":
				OnRegist(new RegistEventArgs(""));
				break;
			case "CHANGE_PASS_OK":
				OnChangePass(new RegistEventArgs(""));
				break;
			default:
				OnErrorResp(new ErrEventArgs(ErrorAnswer.ErrorServer, "Пришел неизвестный ответ: '" + err + "'"));
				break;
		}
	}

	#endregion

	#region Отправка запроса серверу SendThread()

	ushort proxyCnt = 0;
	void SendThread(object o)
	{
		ConnectData Conn = (ConnectData)o;

		HttpWebRequest myReq;
		HttpWebResponse myResp = null;
		string url;
		HttpRequestCachePolicy cachePolicy;
		try
		{
			url = Conn.url;
			if (Conn.proxy)
			{
				// Through a proxy every request gets a new "up" value, so consecutive URLs differ.
				// The ushort counter wraps from 65535 to 0.
				url += (url.Contains("?") ? "&" : "?") + "up=" + proxyCnt.ToString();
				proxyCnt++;
			}
			myReq = (HttpWebRequest)WebRequest.Create(url);
			cachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
			myReq.CachePolicy = cachePolicy;
			if (Conn.proxy)
			{
				WebProxy p = new WebProxy(Conn.proxyAddr, Conn.proxyPort);
				if (Conn.proxyAuten)
				{
					p.Credentials = new NetworkCredential(Conn.proxyLogin, Conn.proxyPass);
				}
				myReq.Proxy = p;
			}
			else
			{
				// A null proxy sends the request directly, without the system default proxy.
				myReq.Proxy = null;
			}
			myReq.Method = "POST";
			// This per-call timeout is TimeoutConnect. The overall limit, TimeoutAnswer, is
			// enforced by the timer.
			myReq.Timeout = Conn.timeout;
			myReq.ContentType = "application/x-www-form-urlencoded";
			byte[] req = Encoding.UTF8.GetBytes(Conn.postStr);
			// The length is the UTF-8 byte count, not the character count. A Cyrillic letter takes
			// two bytes.
			myReq.ContentLength = req.Length;
			Stream os = myReq.GetRequestStream();
			os.Write(req, 0, req.Length);
			os.Close();
		}
		catch (Exception e)
		{
			lock (locker)
			{
				this.connEx = e;
				this.connRes = CommResult.Error;
			}
			// If the request could not be sent, no response is read.
			return;
		}

		try
		{
			myResp = (HttpWebResponse)myReq.GetResponse();
			StreamReader sr = new StreamReader(myResp.GetResponseStream(), System.Text.Encoding.UTF8);
			string res = sr.ReadToEnd();
			lock (locker)
			{
				// The answer is stored before the result flag, both under the lock.
				this.answer = res;
				this.connRes = CommResult.Done;
			}
		}
		catch (Exception e)
		{
			lock (locker)
			{
				this.connEx = e;
				this.connRes = CommResult.Error;
			}
		}
		finally
		{
			// A read that fails or is aborted still gives the connection back.
			if (myResp != null) myResp.Close();
		}
	}

	#endregion

	/// <summary>
	/// Отправляет данные серверу
	/// </summary>
	/// <param name="PostData">Данные без Login и PasswordMd5</param>
	public void RequestData(string PostData)
	{
		// Login and md5Pass are inserted as they are. PostData is expected to begin with '&', as
		// GetPostParam output does.
		this.PostStrList.Add("l=" + this.Login + "&p=" + this.md5Pass + PostData);
		// This records the last request queued, which may not have been sent yet.
		lastPostString = "l=" + this.Login + "&p=" + this.md5Pass + PostData;
		tmr.Start();
	}

	public void RequestRegistration(string login, string md5Pass)
	{
		this.PostStrList.Add("l=" + login + "&pn=" + md5Pass + "&reg=1");
		lastPostString =  "l=" + login + "&pn=" + md5Pass + "&reg=1";
		tmr.Start();
	}

	public void RequestChangePass(string md5NewPass)
	{
		this.PostStrList.Add("l=" + this.Login + "&p=" + this.md5Pass + "&pn=" + md5NewPass + "&reg=2");
		lastPostString = "l=" + this.Login + "&p=" + this.md5Pass +  "&pn=" + md5NewPass + "&reg=2";
		tmr.Start();
	}

	public static string GetMD5(string s)
	{
		MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
		byte[] bs = System.Text.Encoding.UTF8.GetBytes(s);
		bs = x.ComputeHash(bs);
		StringBuilder s2 = new StringBuilder(32);
		foreach (byte b in bs)
		{
			s2.Append(b.ToString("X2"));
		}
		// The 16 hash bytes give 32 lowercase hex characters.
		return s2.ToString().ToLower();
	}

	public static string GetMySqlDateTime(DateTime dt)
	{
		// HH is the 24-hour clock, so 2:05:09 PM becomes "14:05:09".
		return dt.ToString("yyyy-MM-dd HH:mm:ss");
	}
	public static List<string> GetStringList(string str, char splitChar)
	{
		List<string> strL = new List<string>();
		int cur = 0;
		int prev = 0;
		// Splits on splitChar unless it follows an odd number of backslashes. For example
		// "a~b\~c~" gives "a", "b~c" and "". An empty string gives one empty item, so the result
		// is never empty.
		while (cur <= str.Length)
		{
			int i = str.IndexOf(splitChar, cur);
			if (i == -1)
			{
				//была найдена строка, после которой нет splitChar
				break;
			}

			//определить, не экранирован-ли splitChar
			int backCnt = 0;
			// Backslashes are counted only back to cur, the position just after the last separator
			// found.
			for (int ind = i - 1; ind >= cur; ind--)
			{
				if (str[ind] != '\\')
				{
					break;
				}
				backCnt++;
			}
			if (backCnt % 2 == 0)
			{
				// Не экранирован
				strL.Add(str.Substring(prev, i - prev).Replace(@"\" + splitChar, splitChar.ToString()));
				prev = i + 1;
			}

			cur = i + 1;
		}
		// A trailing separator yields a final empty item.
		if (prev >= str.Length)
		{
			//Строка полностью вошла в список
			strL.Add("");
		}
		else
		{
			strL.Add(str.Substring(prev, str.Length - prev).Replace(@"\" + splitChar, splitChar.ToString()));
		}
		return strL;
	}

	public static void DeleteEscapeCharacters(string[] StrL)
	{
		for (int i = 0; i < StrL.Length; i++)
		{
			StrL[i] = StrL[i].Replace(@"\\",@"\");
		}
	}

	public static void DeleteEscapeCharacters(List<string> StrL)
	{
		for (int i = 0; i < StrL.Count; i++)
		{
			StrL[i] = StrL[i].Replace(@"\\", @"\");
		}
	}

	public static string GetPostParam(string ParamName, string ValueString)
	{
		// '%' is replaced first so the escapes added after it are not escaped again. For example
		// "a&b%" becomes "a%26b%25". Only these four characters are encoded.
		return "&" + ParamName + "=" + ValueString.Replace("%", "%25").Replace("&", "%26").Replace("+", "%2B").Replace("?", "%3f");
	}

	/// <summary>
	/// Функции работы с SQL
	/// </summary>
	public class FreeSql
	{
		/// <summary>
		/// Разбирает ответ сервера на SELECT-запрос.
		/// </summary>
		/// <param name="strL">Ответ сервера</param>
		/// <param name="sqlErr">Описание ошибки в запросе. "", если ошибок нет</param>
		/// <returns>Результат запроса</returns>
		public static List<Dictionary<string, string>> ParseRequestString(List<string> strL, out string sqlErr)
		{
			sqlErr = "";
			List<Dictionary<string, string>> lst = new List<Dictionary<string, string>>();

			//Разбираем ответ
			//1-я строка - резулат: NOT_LOGIN/ERROR/DONE
			//2-я строка - результат SQL-запроса: DONE/ERROR_SQL
			//3-я строка - названия полей, разделенных ';'
			//4-я строка и до конца - значения полей, разделенных ';'

			if (strL[1] == "DONE")
			{
				sqlErr = "";
			}
			else
			{
				if (strL[1] == "ERROR_SQL")
				{
					sqlErr = "Ошибка в SQL-запросе: " + strL[2];
					return lst;
				}
				else
				{
					sqlErr = "Неизвестный ответ: " + strL[1];
					return lst;
				}
			}
			// "NOT_DATA" gives an empty list, while an empty field line gives null. Callers must
			// handle both.
			if (strL[2] == "NOT_DATA")
			{
				return lst;
			}
			else if (strL[2] == "")
			{
				return null;
			}

			List<string> strFields = PHPService.GetStringList(strL[2], ';');
			PHPService.DeleteEscapeCharacters(strFields);
			for (int i = 0; i < strFields.Count; i++)
			{
				// Field names are upper-cased, so rows must be looked up with upper-case keys. A
				// repeated name keeps the last value.
				strFields[i] = strFields[i].ToUpper();
			}
			for (int i = 3; i < strL.Count; i++)
			{
				Dictionary<string, string> row = new Dictionary<string, string>();
				List<string> strVals = PHPService.GetStringList(strL[i], ';');
				// The check runs on the raw split, and the row number in the message starts at 0.
				if (strVals.Count != strFields.Count)
				{
					throw new Exception("размер массива названий полей (" + strFields.Count + ") и размер массива значений (" + strVals.Count + ") не совпадают. Строка " + (i - 3).ToString());
				}
				PHPService.DeleteEscapeCharacters(strVals);
				for (int k = 0; k < strFields.Count; k++)
				{
					row[strFields[k]] = strVals[k];
				}
				lst.Add(row);
			}
			return lst;
		}

		/// <summary>
		/// Placeholders ?0, ?1 and so on in CommantText pair with prm0, prm1 and so on by index.
		/// prmLen is sent only when Params is not null.
		/// </summary>
		public static string GetPostData(string CommantText, List<string> Params, bool GetAnswer)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(PHPService.GetPostParam("sql", CommantText));
			if (GetAnswer)
			{
				sb.Append("&rdr=1");
			}
			if (Params != null)
			{
				sb.Append("&prmLen=" + Params.Count.ToString());
				for (int i = 0; i < Params.Count; i++)
				{
					sb.Append(PHPService.GetPostParam("prm" + i.ToString(), Params[i]));
				}
			}
			return sb.ToString();
		}

		public static string GetPostData_InsertRow(string TblName, Dictionary<string, string> Fields)
		{
			if (Fields == null)
			{
				throw new Exception("Нет полей для вставки в таблицу");
			}
			if (Fields.Count == 0)
			{
				throw new Exception("Нет полей для вставки в таблицу");
			}

			List<string> Params = new List<string>();
			StringBuilder sqlCmdNames = new StringBuilder();
			StringBuilder sqlCmdVals = new StringBuilder();

			//sql-команда для вставки
			sqlCmdNames.Append("insert into " + TblName + " (");

			int i = 0;
			// Names and values come from the same enumeration, so they stay paired. {name:"x",
			// age:"5"} gives "insert into T (name, age) values(?0, ?1)".
			foreach (KeyValuePair<string, string> pair in Fields)
			{
				if (i > 0)
				{
					sqlCmdNames.Append(", ");
					sqlCmdVals.Append(", ");
				}
				sqlCmdNames.Append(pair.Key);
				sqlCmdVals.Append("?" + i.ToString());
				Params.Add(pair.Value);
				i++;
			}
			sqlCmdNames.Append(") values(");
			sqlCmdNames.Append(sqlCmdVals.ToString());
			sqlCmdNames.Append(")");

			return PHPService.FreeSql.GetPostData(sqlCmdNames.ToString(), Params, false);
		}

		/// <summary>
		/// Возвращает данные, которые нужно добавить к запросу для Update-запроса
		/// </summary>
		/// <param name="TblName">Название таблицы (без приписок и{или} скобок)</param>
		/// <param name="Fields">Пары значений "поле таблицы - значение"</param>
		/// <param name="SQLAfterWhere">Строка, идущая после ключевого слова where</param>
		/// <returns>Данные для послыки на сервер</returns>
		public static string GetPostData_UpdateRow(string TblName, Dictionary<string, string> Fields, string SQLAfterWhere)
		{
			if (Fields == null)
			{
				throw new Exception("Нет полей для вставки в таблицу");
			}
			if (Fields.Count == 0)
			{
				throw new Exception("Нет полей для вставки в таблицу");
			}

			List<string> Params = new List<string>();
			StringBuilder sqlCmdUpd = new StringBuilder();
			StringBuilder sqlCmdVals = new StringBuilder();

			//sql-команда для обновления
			sqlCmdUpd.Append("update " + TblName + " set ");

			int i = 0;
			foreach (KeyValuePair<string, string> pair in Fields)
			{
				if (i > 0)
				{
					sqlCmdUpd.Append(", ");
				}
				sqlCmdUpd.Append(pair.Key + "=?" + i.ToString());
				Params.Add(pair.Value);
				i++;
			}
			// A null SQLAfterWhere throws here. A blank one adds no where clause, so every row of
			// the table is updated.
			if (SQLAfterWhere.Trim() != "")
			{
				sqlCmdUpd.Append(" where " + SQLAfterWhere);
			}

			return PHPService.FreeSql.GetPostData(sqlCmdUpd.ToString(), Params, false);
		}
	}

	/// <summary>
	/// Stops the send thread if it is running, then disposes the timer, so no tick fires
	/// afterwards.
	/// </summary>
	public void Dispose()
	{
		if (th != null)
		{
			if (th.IsAlive)
			{
				th.Abort();
			}
		}
		tmr.Dispose();
	}
}
}
