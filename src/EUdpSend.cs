using System.Net;
using System.Net.Sockets;

namespace SelsaLin
{
    public class EUdpSend : System.ComponentModel.Component
    {
        UdpClient client;
        string RemAddr = "127.0.0.1";
        int RemPort = 1234;
        public string RemoteAddr
        {
            set
            {
                IPAddress ip = IPAddress.None;
                // An address that fails TryParse is ignored, so RemAddr keeps the previous literal
                // IP.
                if (IPAddress.TryParse(value, out ip))
                {
                    RemAddr = value;
                }
            }
            get
            {
                return RemAddr;
            }
        }
        public int RemotePort
        {
            set
            {
                // Accepts 1 to 65534; 0, 65535 and negatives leave the previous port.
                if (value > 0 && value < 65535)
                {
                    RemPort = value;
                }
            }
            get
            {
                return RemPort;
            }
        }
        public EUdpSend()
        {
            client = new UdpClient();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                client.Close();
            }
            base.Dispose(disposing);
        }
        public int SendData(byte[] mas)
        {
            return SendData(mas, RemAddr, RemPort);
        }
        public int SendData(byte[] mas, string ip, int port)
        {
            try
            {
                return client.Send(mas, mas.Length, ip, port);
            }
            catch
            {
                return -1;
            }
        }
    }
}
