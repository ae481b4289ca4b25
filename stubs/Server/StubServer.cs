// Stand-in for the servers the program reaches over HTTP and HTTPS: an HTTP proxy on 127.0.0.1 that answers for every host itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;

namespace Stubs.Server
{
    /// <summary>
    /// Receives proxy requests (absolute-URI request lines, or CONNECT tunnels for https) and plain
    /// requests with a Host header, and dispatches on the host: the feed server, the weather service, then the sharing services.
    /// One thread per connection, one request per connection.
    /// </summary>
    public class StubServer
    {
        public int Port;
        public FeedServer Feeds;
        public WeatherService Weather;
        public SharingServices Sharing;
        public TlsCertificates Certificates;

        /// <summary>Every request handled, one line each: "METHOD scheme://host/path status".</summary>
        public List<string> Requests = new List<string>();

        /// <summary>When set, each request line is also written here (the console for Main).</summary>
        public TextWriter Echo;

        TcpListener m_listener;
        Thread m_acceptThread;
        volatile bool m_running;

        public StubServer(string dataDir)
        {
            Feeds = new FeedServer(dataDir);
            Weather = new WeatherService(dataDir);
            Sharing = new SharingServices(dataDir);
            Certificates = new TlsCertificates(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Version the feed server reports in clientVersion (read from clientversion.txt).</summary>
        public string ClientVersion
        {
            get { return Feeds.ClientVersion; }
            set { Feeds.ClientVersion = value; }
        }

        /// <summary>Starts listening on 127.0.0.1; port 0 picks a free port. Returns the port.</summary>
        public int Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_running = true;
            m_acceptThread = new Thread(AcceptLoop);
            m_acceptThread.IsBackground = true;
            m_acceptThread.Start();
            return Port;
        }

        public void Stop()
        {
            m_running = false;
            if (m_listener != null)
                m_listener.Stop();
            if (m_acceptThread != null)
                m_acceptThread.Join(2000);
        }

        void AcceptLoop()
        {
            while (m_running)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    // Mono can interrupt a blocking accept; only a stop ends the loop.
                    if (m_running)
                        continue;
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                Thread t = new Thread(Serve);
                t.IsBackground = true;
                t.Start(client);
            }
        }

        void Serve(object state)
        {
            TcpClient client = (TcpClient)state;
            try
            {
                client.ReceiveTimeout = 30000;
                client.SendTimeout = 30000;
                NetworkStream stream = client.GetStream();
                HttpWire wire = new HttpWire(stream);
                HttpRequestData req = wire.ReadRequest();
                string scheme = "http://";
                if (req != null && req.Method == "CONNECT")
                {
                    // A tunnel for https: the request inside it comes over TLS with this host's certificate.
                    byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                    stream.Write(established, 0, established.Length);
                    SslStream tls = new SslStream(stream);
                    tls.AuthenticateAsServer(Certificates.ForHost(req.Host), false, SslProtocols.Tls12, false);
                    wire = new HttpWire(tls);
                    req = wire.ReadRequest();
                    scheme = "https://";
                }
                if (req == null)
                    return;
                HttpResponseData resp;
                try
                {
                    resp = Dispatch(req);
                }
                catch (Exception e)
                {
                    resp = HttpResponseData.Text(e.GetType().Name + ": " + e.Message, "text/plain; charset=utf-8", 500);
                }
                wire.WriteResponse(resp, req.Method == "HEAD");
                Record(req.Method + " " + scheme + req.Host + req.Path + " " + resp.Status);
                client.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception e)
            {
                Record("connection error: " + e.Message);
            }
            finally
            {
                client.Close();
            }
        }

        void Record(string line)
        {
            lock (Requests)
            {
                Requests.Add(line);
                if (Echo != null)
                {
                    Echo.WriteLine(line);
                    Echo.Flush();
                }
            }
        }

        /// <summary>Answers one request: feed server, weather service, sharing services, else 502.</summary>
        HttpResponseData Dispatch(HttpRequestData req)
        {
            HttpResponseData resp = null;
            if (Feeds.IsHost(req.Host))
                resp = Feeds.Handle(req);
            else if (Weather.IsHost(req.Host))
                resp = Weather.Handle(req);
            else
                resp = Sharing.Handle(req);
            if (resp == null)
                resp = HttpResponseData.Text("No stand-in answers for host '" + req.Host + "'", "text/plain; charset=utf-8", 502);
            return resp;
        }

        /// <summary>mono StubServer.exe [--port N] [--data DIR] [--ask-captcha]</summary>
        public static int Main(string[] args)
        {
            int port = 8765;
            string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            bool askCaptcha = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = Int32.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataDir = args[++i];
                else if (args[i] == "--ask-captcha")
                    askCaptcha = true;
                else
                {
                    Console.Error.WriteLine("usage: mono StubServer.exe [--port N] [--data DIR] [--ask-captcha]");
                    return 2;
                }
            }
            StubServer server = new StubServer(Path.GetFullPath(dataDir));
            server.Echo = Console.Out;
            server.Sharing.AskCaptcha = askCaptcha;
            server.Start(port);
            Console.WriteLine("Stand-in server on 127.0.0.1:" + server.Port + ", data " + Path.GetFullPath(dataDir));
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
