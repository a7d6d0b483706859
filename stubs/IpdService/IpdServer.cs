// Stands in for the IPD service that drives the lens motor (the server ConnectToServer talks to):
// a small TCP server on loopback that keeps one IPD value, answers getIpd with it and stores what
// setIpd sends. Wire format, as ConnectToServer writes it: one JSON object per line each way,
// {"message":0|1,"ready":true,"parameter":{"ipd":63.0}} with message 0 = getIpd, 1 = setIpd (the
// name as a string is taken too). The reply carries the same message, ready = true and the IPD now
// held; a request it cannot read or does not know gets ready = false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IpdService
{
    public class IpdServer
    {
        public const int GetIpd = 0;
        public const int SetIpd = 1;

        /// <summary>Connections served at once; more are closed at once.</summary>
        public const int MaxConnections = 8;

        private readonly object _lock = new object();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private Thread _acceptThread;
        private double _ipd;
        private int _port;

        /// <param name="port">The loopback port; 0 picks a free one (read it from Port after Start).</param>
        /// <param name="ipd">The IPD held at first, in mm.</param>
        public IpdServer(int port, double ipd)
        {
            _port = port;
            _ipd = ipd;
        }

        public int Port => _port;

        public double Ipd
        {
            get { lock (_lock) { return _ipd; } }
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            _port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "IpdServer" };
            _acceptThread.Start();
        }

        /// <summary>Stops listening, closes every connection and waits for the threads.</summary>
        public void Stop()
        {
            TcpListener listener = _listener;
            _listener = null;
            if (listener == null)
            {
                return;
            }
            listener.Stop();
            TcpClient[] clients;
            lock (_lock)
            {
                clients = _clients.ToArray();
                _clients.Clear();
            }
            foreach (TcpClient client in clients)
            {
                client.Close();
            }
            _acceptThread.Join(2000);
        }

        private void AcceptLoop()
        {
            TcpListener listener = _listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (_lock)
                {
                    if (_listener == null || _clients.Count >= MaxConnections)
                    {
                        client.Close();
                        continue;
                    }
                    _clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "IpdServer client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        writer.WriteLine(Answer(line));
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or Stop closed the connection.
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        private string Answer(string line)
        {
            lock (_lock)
            {
                int message = -1;
                try
                {
                    JObject request = JObject.Parse(line);
                    message = ReadMessage(request["message"]);
                    switch (message)
                    {
                        case GetIpd:
                            return Reply(message, true);
                        case SetIpd:
                            JToken ipd = request["parameter"]?["ipd"];
                            if (ipd == null || (ipd.Type != JTokenType.Float && ipd.Type != JTokenType.Integer))
                            {
                                return Reply(message, false);
                            }
                            _ipd = ipd.Value<double>();
                            return Reply(message, true);
                    }
                }
                catch (Exception)
                {
                    // Not JSON, not an object, or a parameter that is not an object.
                }
                return Reply(message, false);
            }
        }

        private static int ReadMessage(JToken token)
        {
            if (token == null)
            {
                return -1;
            }
            if (token.Type == JTokenType.Integer)
            {
                return token.Value<int>();
            }
            if (token.Type == JTokenType.String)
            {
                switch (token.Value<string>())
                {
                    case "getIpd": return GetIpd;
                    case "setIpd": return SetIpd;
                }
            }
            return -1;
        }

        /// <summary>Called under _lock.</summary>
        private string Reply(int message, bool ready)
        {
            var reply = new JObject
            {
                ["message"] = message,
                ["ready"] = ready,
                ["parameter"] = new JObject { ["ipd"] = _ipd },
            };
            return reply.ToString(Formatting.None);
        }
    }
}
