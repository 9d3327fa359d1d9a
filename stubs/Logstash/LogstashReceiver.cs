// Stand-in for the log server (a Logstash TCP input with a line codec) that LogstashLogger sends match
// reports to (outside service, not rebuilt): listens on 127.0.0.1, accepts any number of connections and
// collects every newline-terminated line it receives, in arrival order.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Logstash
{
    public class LogstashReceiver
    {
        readonly List<string> lines = new List<string>();
        readonly List<TcpClient> clients = new List<TcpClient>();
        TcpListener listener;

        public int Port { get; private set; }

        // A copy of the lines received so far.
        public List<string> Lines
        {
            get { lock (lines) { return new List<string>(lines); } }
        }

        // Port 0 picks a free port; Port tells which.
        public void Start(int a_port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, a_port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "LogstashReceiver" }.Start();
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener = null;
            lock (clients)
            {
                foreach (TcpClient client in clients)
                    client.Close();
                clients.Clear();
            }
        }

        void AcceptLoop()
        {
            TcpListener current = listener;
            try
            {
                while (true)
                {
                    TcpClient client = current.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Receive(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (System.ObjectDisposedException) { }
        }

        void Receive(TcpClient a_client)
        {
            try
            {
                using (StreamReader reader = new StreamReader(a_client.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lock (lines)
                            lines.Add(line);
                    }
                }
            }
            catch (IOException) { }
            catch (System.ObjectDisposedException) { }
            finally
            {
                lock (clients)
                    clients.Remove(a_client);
                a_client.Close();
            }
        }
    }
}
