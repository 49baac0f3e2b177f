/*
 * Connects test clients to the server and records what the server sends them, while Wait polls
 * conditions and finds free ports. Each Peer binds its own loopback address, writes Commands on
 * its TCP stream and collects replies on a background thread. That thread and the Received and
 * WaitFor readers share the received list under its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DiscoFramework;
using Xunit;

/// <summary>
/// A client that speaks Command over TCP from a loopback address of its own, so that the server
/// tells the peers apart by address as it tells machines apart.
/// </summary>
public class Peer : IDisposable
{
    /// <summary>
    /// Starts at 1, so the first peer gets 127.0.0.2. Interlocked gives concurrent constructors
    /// distinct addresses.
    /// </summary>
    private static int _lastHost = 1;
    private TcpClient _client;
    private readonly List<Command> _received = new List<Command>();
    public readonly string Name;
    public readonly IPAddress IP;
    public volatile bool Ended;

    public Peer(string name, int port)
    {
        Name = name;
        IP = IPAddress.Parse("127.0.0." + Interlocked.Increment(ref _lastHost));
        Assert.True(Wait.Until(() =>
        {
            // Port 0 lets the system choose the local port. A refused attempt is closed and
            // retried every 50 ms until Wait.Until times out.
            TcpClient client = new TcpClient(new IPEndPoint(IP, 0));
            try
            {
                client.Connect(IPAddress.Loopback, port);
                _client = client;
                return true;
            }
            catch (SocketException)
            {
                client.Close();
                return false;
            }
        }), "server not reachable");
        new Thread(Receive) { IsBackground = true }.Start();
    }

    public int Port
    {
        get { return ((IPEndPoint)_client.Client.LocalEndPoint).Port; }
    }

    /// <summary>A message in the comma layout of ApplicationEvent: tag, binary time, data.</summary>
    public static string Meta(string tag, params object[] data)
    {
        // Meta("DrawingSketch", 1, 1, 5, 5) gives "DrawingSketch,<binary time>,1,1,5,5".
        return tag + "," + DateTime.Now.ToBinary() + string.Concat(data.Select(d => "," + d));
    }

    public void Send(CommandType type, string metaData)
    {
        Command cmd = new Command(type, IPAddress.Broadcast, metaData);
        cmd.SenderName = Name;
        cmd.SenderIP = IP;
        cmd.WriteTo(_client.GetStream());
    }

    public void Login()
    {
        Send(CommandType.ClientLoginInform, IP + ":" + Name);
    }

    public List<Command> Received(CommandType type)
    {
        // The lock is needed because Receive adds to the list on its own thread. ToList hands back
        // a copy.
        lock (_received)
            return _received.Where(c => c.CommandType == type).ToList();
    }

    /// <summary>The first command of that type (and match) received so far or within the wait; null if none.</summary>
    public Command WaitFor(CommandType type, Func<Command, bool> match = null, int seconds = 15)
    {
        Command found = null;
        // A null match takes the first command of the type. The result of Until is ignored, so a
        // timeout returns null.
        Wait.Until(() => (found = Received(type).FirstOrDefault(match ?? (c => true))) != null, seconds);
        return found;
    }

    private void Receive()
    {
        NetworkStream stream = _client.GetStream();
        Command cmd;
        while ((cmd = Command.ReadFrom(stream)) != null)
            lock (_received)
                _received.Add(cmd);
        // Set once ReadFrom returns null, which ends the loop.
        Ended = true;
    }

    public void Dispose()
    {
        _client.Close();
    }
}

public static class Wait
{
    public static bool Until(Func<bool> condition, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // The condition is checked before the deadline, so a condition that already holds returns
        // true even with zero seconds.
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            Thread.Sleep(50);
        }
        return true;
    }

    public static int FreePort()
    {
        // Binding to port 0 gets an unused port from the system. Stopping the listener then leaves
        // that port for the caller to bind.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
