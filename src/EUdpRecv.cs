/*
 * A component that listens for UDP datagrams on LocalPort and raises Recive on the thread of
 * ControlMainThread. Start binds a UdpClient to any address and begins an asynchronous receive.
 * Each completion in EndReceive copies the bytes and the sender and runs OnRecive through
 * Control.Invoke. It then begins the next receive while bStart is set. Stop clears bStart and
 * closes the client. ControlMainThread must be set before a datagram arrives.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Forms;
namespace SelsaLin
{
	[DefaultEvent("Recive")]
	public class EUdpRecv:Component
	{
		private class UdpState
		{
			public UdpClient u;
			public IPEndPoint e;
		}
		
		[DefaultValue(1234)]
		public int LocalPort
		{
			get
			{
				return pLocalPort;
			}
			set
			{
				// Port changes are ignored while listening.
				if (!bStart)
				{
					pLocalPort = value;
				}
			}
		}
		public Control ControlMainThread
		{
			get
			{
				return ctrl;
			}
			set
			{
				ctrl = value;
			}
		}
 		public delegate void OnReciveDelegate(object Sender, RecvEventArgs e);
 		private delegate void OnReciveEventDelegate(RecvEventArgs e);
 		
	  public event OnReciveDelegate Recive;
	  public class RecvEventArgs: EventArgs
	  {
	  	public byte[] buf;
	  	public System.Net.IPEndPoint sourcePoint;
	  	public RecvEventArgs(byte[] buf, System.Net.IPEndPoint sourcePoint)
	  	{
	  		this.buf=buf;
	  		this.sourcePoint=sourcePoint;	
	  	}
	  }
	  public void OnRecive(RecvEventArgs e)
    {
      if (Recive != null) 
      {
		Recive(this,e);
      }
    }
		private int pLocalPort = 1234;
		private bool bStart;
		private object locker = new object();
		private Control ctrl;
		public EUdpRecv()
		{
			
		}
		
		public bool Start()
		{
			try
			{
				this.bStart = true;
				s=new UdpState();
				s.e=new IPEndPoint(IPAddress.Any,pLocalPort);
				s.u=new UdpClient(s.e);
		        s.u.BeginReceive(new AsyncCallback(EndReceive), s);
		        return true;
		    }
		    catch (Exception ex)
		    {
		    	// Not started, so LocalPort can be changed for another try.
		    	this.bStart = false;
		    	MessageBox.Show("Не удалось запустить UDP прослушиватель порта:\r\n"+ex.Message);
		    	return false;
		    }
		}
		public void Stop()
		{
			try
			{
				bStart = false;
				s.u.Close();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Не удалось остановить UDP прослушиватель порта:\r\n"+ex.Message);
			}			
		}
		void EndReceive(IAsyncResult ar)
	    {
	        try
	        {
	          UdpState s = ((UdpState)(ar.AsyncState));
	          // EndReceive overwrites s.e with the sender. The args get their own array and
	          // endpoint, so later receives do not change them.
	          Byte[] receiveBytes = s.u.EndReceive(ar, ref s.e);
	          // Invoke waits for the handlers, so the next receive begins only after they return.
	          ctrl.Invoke(new OnReciveEventDelegate(OnRecive),new RecvEventArgs((byte[])receiveBytes.Clone(),new System.Net.IPEndPoint(s.e.Address,s.e.Port)));	          
	        	lock(locker)
	        	{
		          if (bStart)
		          {
		          	s.u.BeginReceive(new AsyncCallback(EndReceive), s);
		          }
		       }	          
	        }
	        catch (Exception e)
	        {
	        	lock(locker)
	        	{
		          if (bStart)
		          {
			        	// The next receive is started before the error is shown, so one failed
			        	// datagram does not end listening.
			        	this.s.u.BeginReceive(new AsyncCallback(EndReceive), this.s);
			        	MessageBox.Show("Ошибка приема данных:\r\n"+e.Message);
		          }
		        }
	        }
	    }
	    UdpState s;
	}
}
