using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// The messages the IPD service understands. They go on the wire as numbers, in this order.
/// </summary>
public enum ProtoSocket
{
    getIpd = 0,
    setIpd = 1,
}

[Serializable]
public class Parameter
{
    /// <summary>Lens spacing in mm.</summary>
    public double ipd;
}

/// <summary>
/// One request or reply: one JSON object on one line, e.g.
/// {"message":0,"ready":true,"parameter":{"ipd":63.0}}. The service answers with the same message,
/// ready true and the IPD it holds; ready false means it could not serve the request.
/// </summary>
[Serializable]
public class ProtoClass
{
    public ProtoSocket message;
    public bool ready;
    public Parameter parameter;
}

/// <summary>
/// Keeps one handler per message and hands each reply to the handler of its message. The table
/// is locked; the handler runs on the thread that dispatches (ConnectToServer's caller).
/// </summary>
public class ProtoManager
{
    private static readonly ProtoManager m_Instance = new ProtoManager();
    public static ProtoManager Instance
    {
        get { return m_Instance; }
    }

    private readonly object m_Lock = new object();
    private readonly Dictionary<ProtoSocket, Action<Parameter>> m_DelegateDic = new Dictionary<ProtoSocket, Action<Parameter>>();

    /// <summary>
    /// A second handler for the same message replaces the first.
    /// </summary>
    public void AddDelegateToDic(ProtoSocket message, Action<Parameter> action)
    {
        lock (m_Lock)
        {
            m_DelegateDic[message] = action;
        }
    }

    public void RemoveDelegateToDic(ProtoSocket message)
    {
        lock (m_Lock)
        {
            m_DelegateDic.Remove(message);
        }
    }

    /// <summary>
    /// A reply that is not ready, or that no handler waits for, is logged and dropped.
    /// </summary>
    public void Dispatch(ProtoClass reply)
    {
        if (reply == null || !reply.ready)
        {
            Debug.Log("ProtoManager: reply not ready: " + (reply == null ? "null" : reply.message.ToString()));
            return;
        }

        Action<Parameter> action;
        lock (m_Lock)
        {
            m_DelegateDic.TryGetValue(reply.message, out action);
        }

        if (action == null)
        {
            Debug.Log("ProtoManager: no handler for " + reply.message);
            return;
        }
        action(reply.parameter ?? new Parameter());
    }
}

/// <summary>
/// The client of the IPD service on this machine (loopback; the port is the IPD_SERVICE_PORT
/// environment variable, else DefaultPort, and code may set Port). SendMessage is synchronous:
/// it sends one line, reads the reply line and dispatches it at once on the caller's thread. The
/// connection is kept and opened again after a failure; when the service is absent the message is
/// logged and dropped.
/// </summary>
public class ConnectToServer
{
    public const string PortVariable = "IPD_SERVICE_PORT";
    public const int DefaultPort = 6363;
    /// <summary>A reply later than this counts as a failed connection.</summary>
    public const int TimeoutMs = 2000;

    /// <summary>The service's port on loopback; read from PortVariable at start.</summary>
    public static int Port = ReadPort();

    private static readonly ConnectToServer m_Instance = new ConnectToServer();

    private readonly object m_Lock = new object();
    private TcpClient m_Client;
    private StreamReader m_Reader;
    private StreamWriter m_Writer;
    private int m_ConnectedPort;

    public static ConnectToServer GetInstance()
    {
        return m_Instance;
    }

    private static int ReadPort()
    {
        string value = Environment.GetEnvironmentVariable(PortVariable);
        if (int.TryParse(value, out int port) && port > 0 && port <= 65535)
        {
            return port;
        }
        return DefaultPort;
    }

    public void SendMessage(ProtoClass message)
    {
        ProtoClass reply;
        lock (m_Lock)
        {
            while (true)
            {
                // A kept connection may have been closed by the service since; then one fresh try.
                bool fresh = m_Client == null || m_ConnectedPort != Port;
                try
                {
                    if (fresh)
                    {
                        Connect();
                    }
                    m_Writer.WriteLine(JsonUtility.ToJson(message));
                    string line = m_Reader.ReadLine();
                    if (line == null)
                    {
                        throw new IOException("connection closed by the service");
                    }
                    reply = JsonUtility.FromJson<ProtoClass>(line);
                    break;
                }
                catch (Exception e)
                {
                    Close();
                    if (!fresh)
                    {
                        continue;
                    }
                    Debug.Log("ConnectToServer: " + message.message + " failed: " + e.Message);
                    return;
                }
            }
        }
        ProtoManager.Instance.Dispatch(reply);
    }

    private void Connect()
    {
        Close();
        var client = new TcpClient();
        client.ReceiveTimeout = TimeoutMs;
        client.SendTimeout = TimeoutMs;
        try
        {
            client.Connect(IPAddress.Loopback, Port);
        }
        catch
        {
            client.Close();
            throw;
        }
        m_Client = client;
        m_ConnectedPort = Port;
        NetworkStream stream = client.GetStream();
        m_Reader = new StreamReader(stream, new UTF8Encoding(false));
        m_Writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
    }

    private void Close()
    {
        if (m_Client != null)
        {
            m_Client.Close();
        }
        m_Client = null;
        m_Reader = null;
        m_Writer = null;
    }
}
