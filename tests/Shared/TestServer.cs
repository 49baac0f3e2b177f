extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ServerSide = server::DiscoFramework;

/// <summary>
/// The server program (SketchingAppServer) run once in the test process as its Main runs it, on a
/// free port of 127.0.0.1. Enter is never pressed: it serves until the process ends.
/// </summary>
public static class TestServer
{
    public static readonly int Port = Wait.FreePort();
    private static readonly StringWriter _text = new StringWriter();
    private static readonly TextWriter _output = TextWriter.Synchronized(_text);

    static TestServer()
    {
        Console.SetOut(_output);
        Console.SetIn(new NoInput());
        MethodInfo main = Assembly.Load("SketchingAppServer").EntryPoint;
        Exception failure = null;
        string[] args = { "127.0.0.1", Port.ToString() };
        new Thread(() =>
        {
            try { main.Invoke(null, new object[] { args }); }
            catch (Exception e) { failure = e; }
        }) { IsBackground = true }.Start();
        Assert.True(Wait.Until(() => Output.Contains("Listening on port 127.0.0.1:" + Port) || failure != null), Output);
        Assert.Null(failure);
    }

    public static string Output
    {
        get { lock (_output) return _text.ToString(); }
    }

    public static ServerSide.ClientManager Manager(string name)
    {
        return ServerSide.ClientManagerList.Instance.getClientManagerList().ToArray().FirstOrDefault(c => c.ClientName == name);
    }

    public static ServerSide.ReceiverInfo Queue(string name)
    {
        ServerSide.ReceiverInfo info;
        return ServerSide.EventQueue.Instance.GetStoredEvents().TryGetValue(name, out info) ? info : null;
    }

    /// <summary>A peer that has logged in and been named by the server.</summary>
    public static Peer LoggedIn(string name)
    {
        Peer peer = new Peer(name, Port);
        peer.Login();
        Assert.True(Wait.Until(() => Manager(name) != null && Queue(name) != null), name + " not logged in");
        return peer;
    }

    /// <summary>The peer goes away and the server has marked its queue absent.</summary>
    public static void Leave(Peer peer)
    {
        peer.Dispose();
        Assert.True(Wait.Until(() => Manager(peer.Name) == null && Queue(peer.Name).Disconnected));
    }

    private class NoInput : TextReader
    {
        public override string ReadLine()
        {
            Thread.Sleep(Timeout.Infinite);
            return null;
        }
    }
}
