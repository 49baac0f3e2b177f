/*
 * Drives the server over TCP with Peer clients that log in, send Command messages and record what
 * comes back, then checks the server's own state through TestServer.Manager and TestServer.Queue
 * and its console output. Every test but the first shares the one in-process server, so each uses
 * its own name prefix to keep its clients and queues apart, and the chain tests empty the shared
 * event store first. Waits go through Wait.Until polling, because the server answers on its own
 * threads.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DiscoFramework;
using Xunit;

/// <summary>
/// The server's jobs, driven by peers speaking Command over TCP to the server program.
/// </summary>
public class ServerTests
{
    /// <summary>
    /// Runs the server as a separate mono process, because pressing Enter ends that server and the
    /// shared in-process one must keep serving.
    /// </summary>
    [Fact]
    public void Enter_disconnects_every_client_stops_listening_and_exits()
    {
        int port = Wait.FreePort();
        // A fresh temporary working directory keeps files this server writes apart from other
        // runs.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SketchingAppServer.exe") + "\" 127.0.0.1 " + port);
        start.UseShellExecute = false;
        // Standard input is redirected so the test can press Enter, and standard output so it can
        // wait for the start-up and connect lines.
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.WorkingDirectory = folder;
        using (Process server = Process.Start(start))
        {
            // The first output line confirms the server is listening before any peer tries to
            // connect.
            Assert.Contains("Listening on port 127.0.0.1:" + port + " started", server.StandardOutput.ReadLine());
            using (Peer ann = new Peer("ann", port))
            {
                ann.Login();
                string line;
                // Skips output lines until the connect announcement; a null line means output
                // closed first, which the next assert reports.
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("has been Connected."))
                {
                }
                Assert.NotNull(line);
                // An empty line stands for the Enter press.
                server.StandardInput.WriteLine();
                Assert.True(server.WaitForExit(30000));
                // The peer itself must notice that the server closed its connection.
                Assert.True(Wait.Until(() => ann.Ended));
            }
            // Connecting throws once nothing listens on the port any more.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, port));
        }
    }

    [Fact]
    public void Login_names_the_manager_and_gives_a_new_name_its_queue()
    {
        // Connected and not yet logged in while another client connects.
        using (Peer quiet = new Peer("login-quiet", TestServer.Port))
        using (Peer ann = TestServer.LoggedIn("login-ann"))
        {
            // The manager found by name records the connecting peer's IP.
            Assert.Equal(ann.IP, TestServer.Manager("login-ann").IP);
            Assert.Contains("Client " + ann.IP + ":" + ann.Port + " has been Connected.", TestServer.Output);
            Assert.Empty(TestServer.Queue("login-ann").EventList);

            // quiet connected before ann but logs in only now, so its manager must have survived
            // ann's connection.
            quiet.Login();
            Assert.True(Wait.Until(() => TestServer.Manager("login-quiet") != null), "the earlier manager was dropped");
        }
    }

    [Fact]
    public void A_broadcast_message_reaches_every_other_client_but_not_its_sender()
    {
        // Three logged-in peers, so the test can check that delivery is one-to-many.
        using (Peer ann = TestServer.LoggedIn("relay-ann"))
        using (Peer bob = TestServer.LoggedIn("relay-bob"))
        using (Peer cid = TestServer.LoggedIn("relay-cid"))
        {
            string stroke = Peer.Meta("DrawingSketch", 1, 2, 3, 4);
            ann.Send(CommandType.Message, stroke);

            foreach (Peer other in new[] { bob, cid })
            {
                Command got = other.WaitFor(CommandType.Message);
                Assert.NotNull(got);
                Assert.Equal(stroke, got.MetaData);
                Assert.Equal("relay-ann", got.SenderName);
            }
            // The sender must get no echo; the shorter wait keeps this expected absence cheap.
            Assert.Null(ann.WaitFor(CommandType.Message, seconds: 2));
        }
    }

    [Fact]
    public void IsNameExists_is_answered_to_the_asking_client_only()
    {
        using (Peer ann = TestServer.LoggedIn("name-ann"))
        using (Peer bob = TestServer.LoggedIn("name-bob"))
        {
            // Three queries in order: another logged-in client, an unknown name, and the asker's
            // own name, which is answered False as well.
            ann.Send(CommandType.IsNameExists, "name-bob");
            ann.Send(CommandType.IsNameExists, "name-nobody");
            ann.Send(CommandType.IsNameExists, "name-ann");

            Assert.True(Wait.Until(() => ann.Received(CommandType.IsNameExists).Count == 3));
            // Answers come back in the order the questions were sent.
            Assert.Equal(new[] { "True", "False", "False" }, ann.Received(CommandType.IsNameExists).Select(c => c.MetaData));
            Assert.Empty(bob.Received(CommandType.IsNameExists));
        }
    }

    [Fact]
    public void SendClientList_is_answered_with_one_command_per_other_connected_client()
    {
        using (Peer ann = TestServer.LoggedIn("list-ann"))
        using (Peer bob = TestServer.LoggedIn("list-bob"))
        using (Peer cid = TestServer.LoggedIn("list-cid"))
        {
            ann.Send(CommandType.SendClientList, null);

            // After the first two answers, the pause lets any extra or duplicate answer arrive
            // before the checks below.
            Assert.True(Wait.Until(() => ann.Received(CommandType.SendClientList).Count >= 2));
            Thread.Sleep(500);
            string[] listed = ann.Received(CommandType.SendClientList).Select(c => c.MetaData).ToArray();
            // Each entry is the other client's IP and name, joined by a colon.
            Assert.Contains(bob.IP + ":list-bob", listed);
            Assert.Contains(cid.IP + ":list-cid", listed);
            Assert.DoesNotContain(listed, m => m.EndsWith(":list-ann"));
            Assert.Equal(listed.Length, listed.Distinct().Count());
        }
    }

    [Fact]
    public void Messages_are_queued_for_the_other_receivers_and_a_heartbeat_purges_its_senders_queue()
    {
        using (Peer ann = TestServer.LoggedIn("store-ann"))
        using (Peer bob = TestServer.LoggedIn("store-bob"))
        {
            // Three strokes, with i running from 0 to 2.
            for (int i = 0; i < 3; i++)
                ann.Send(CommandType.Message, Peer.Meta("DrawingSketch", i, i, i, i));

            ReceiverInfo bobs = TestServer.Queue("store-bob");
            Assert.True(Wait.Until(() => bobs.EventList.Count == 3));
            // Queued events are numbered from 1 in send order.
            Assert.Equal(new[] { 1, 2, 3 }, bobs.EventList.Select(e => e.SequenceNumber));
            Assert.All(bobs.EventList, e => Assert.Equal("store-ann", e.SenderName));
            // The sender's own queue gets nothing.
            Assert.Empty(TestServer.Queue("store-ann").EventList);

            // A heartbeat carrying 2 purges bob's events up to that number: 1, 2, 3 becomes 3
            // alone.
            bob.Send(CommandType.HeartBeat, "2");
            Assert.True(Wait.Until(() => bobs.EventList.Count == 1));
            Assert.Equal(3, bobs.EventList[0].SequenceNumber);
        }
    }

    [Fact]
    public void A_client_that_goes_away_is_announced_and_its_queue_marked_disconnected()
    {
        using (Peer ann = TestServer.LoggedIn("gone-ann"))
        {
            // Not in a using, because Leave disposes it.
            Peer bob = TestServer.LoggedIn("gone-bob");
            TestServer.Leave(bob);

            // Filtered to bob's log-off so no other client's announcement matches.
            Command logOff = ann.WaitFor(CommandType.ClientLogOffInform, c => c.SenderName == "gone-bob");
            Assert.NotNull(logOff);
            Assert.Equal(bob.IP, logOff.SenderIP);
            // The queue's disconnection time was set within the last 30 seconds.
            Assert.InRange(DateTime.Now - TestServer.Queue("gone-bob").DisconnectionTime, TimeSpan.Zero, TimeSpan.FromSeconds(30));
        }
    }

    [Fact]
    public void A_returning_client_gets_what_it_missed_in_one_message_resent_until_it_acknowledges()
    {
        // Four come back at once, and each gets re-sends of its own.
        string[] names = { "back-bob", "back-cid", "back-dan", "back-eve" };
        using (Peer ann = TestServer.LoggedIn("back-ann"))
        {
            // All four log in and leave, so each has a queue marked absent.
            foreach (string name in names)
                TestServer.Leave(TestServer.LoggedIn(name));
            string first = Peer.Meta("DrawingSketch", 1, 1, 5, 5);
            string second = Peer.Meta("DrawingSketch", 5, 5, 9, 9);
            ann.Send(CommandType.Message, first);
            ann.Send(CommandType.Message, second);
            Assert.True(Wait.Until(() => names.All(n => TestServer.Queue(n).EventList.Count == 2)));

            // All four log back in at once.
            Peer[] back = names.Select(TestServer.LoggedIn).ToArray();
            try
            {
                Peer bob = back[0];
                Command missed = bob.WaitFor(CommandType.Message);
                Assert.NotNull(missed);
                // One message: the count 2, a caret, a run of digits, dots and commas left
                // unpinned, a hash, then each missed event as sender&message followed by a bar.
                Assert.Matches("^2\\^[0-9.,]+#" + Regex.Escape("back-ann&" + first + "|back-ann&" + second + "|") + "$", missed.MetaData);
                // Once the backlog is sent, the queue is marked connected again and emptied.
                Assert.True(Wait.Until(() => !TestServer.Queue("back-bob").Disconnected && TestServer.Queue("back-bob").EventList.Count == 0));

                // Within 45 s every returning peer has received its message a second time.
                Assert.True(Wait.Until(() => back.All(p => p.Received(CommandType.Message).Count == 2), 45), "not re-sent to each");
                Assert.Equal(missed.MetaData, bob.Received(CommandType.Message)[1].MetaData);
                bob.Send(CommandType.ReconnectionMessageAck, null);
                // After bob's acknowledgement, its manager's ReconnectionAck flag reads false.
                Assert.True(Wait.Until(() => !TestServer.Manager("back-bob").ReconnectionAck));
            }
            finally
            {
                // Disposed even when an assert fails, so the four don't stay connected into later
                // tests.
                foreach (Peer peer in back)
                    peer.Dispose();
            }
        }
    }

    /// <summary>
    /// The server's chain, by time away: nothing folds at 30 s, strokes fold into one image and
    /// pointers into one event at 130 s, pointers go into the heat map at 700 s.
    /// </summary>
    [Fact]
    public void The_server_chain_compacts_an_absent_receivers_queue_by_its_time_away()
    {
        // Empties the shared store so only this test's queues are in it while the server's chain
        // runs.
        EventQueue.Instance.GetStoredEvents().Clear();
        using (Peer ann = TestServer.LoggedIn("chain-ann"))
        {
            TestServer.Leave(TestServer.LoggedIn("chain-bob"));
            ReceiverInfo bobs = TestServer.Queue("chain-bob");
            // Three horizontal strokes from x 10 to 200, at y 10, 11 and 12.
            for (int i = 0; i < 3; i++)
                ann.Send(CommandType.Message, Peer.Meta("DrawingSketch", 10, 10 + i, 200, 10 + i));
            string lastPointer = null;
            // Three pointer moves at x 100 to 102; lastPointer keeps the final one.
            for (int i = 0; i < 3; i++)
                ann.Send(CommandType.Message, lastPointer = Peer.Meta("TelepointerAwareness", 100 + i, 100));
            Assert.True(Wait.Until(() => bobs.EventList.Count == 6));

            // Backdating the disconnection makes bob look 30 s away; after a 12 s wait all six
            // events are still there.
            bobs.DisconnectionTime = DateTime.Now.AddSeconds(-30);
            Thread.Sleep(12000);
            Assert.Equal(6, bobs.EventList.Count);

            // At 130 s away the six events fold into two: one image and one pointer event.
            bobs.DisconnectionTime = DateTime.Now.AddSeconds(-130);
            Assert.True(Wait.Until(() => bobs.EventList.Count == 2, 25), "not folded");
            Event image = bobs.EventList.Single(e => e.Message.StartsWith("AggregateToState,"));
            // The third comma-separated field is a Base64 image; pixel (100, 11) lies on the
            // middle stroke and must be blue.
            using (Bitmap bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image.Message.Split(',')[2]))))
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(100, 11).ToArgb());
            // Of the three pointer moves, only the last survives.
            Assert.Equal(lastPointer, bobs.EventList.Single(e => e.Message.StartsWith("TelepointerAwareness")).Message);

            bobs.DisconnectionTime = DateTime.Now.AddSeconds(-700);
            Assert.True(Wait.Until(() => bobs.EventList.Any(e => e.Message.StartsWith("HeatMap:")), 25), "no heat map");
            // The heat-map event is compared as a whole string.
            Assert.Equal("HeatMap:0-62-62-62-62-1-Low+", bobs.EventList.Single(e => e.Message.StartsWith("HeatMap:")).Message);
            Assert.DoesNotContain(bobs.EventList, e => e.Message.Contains("Telepointer"));
        }
    }

    [Fact]
    public void The_queue_size_of_a_receiver_away_over_a_minute_is_logged()
    {
        EventQueue.Instance.GetStoredEvents().Clear();
        using (Peer ann = TestServer.LoggedIn("size-ann"))
        {
            TestServer.Leave(TestServer.LoggedIn("size-bob"));
            ann.Send(CommandType.Message, Peer.Meta("DrawingSketch", 1, 2, 3, 4));
            Assert.True(Wait.Until(() => TestServer.Queue("size-bob").EventList.Count == 1));

            // 90 s away is past the one-minute mark.
            TestServer.Queue("size-bob").DisconnectionTime = DateTime.Now.AddSeconds(-90);
            // 90 s gives about 1.5 minutes, hence the 1-dot-digits prefix; Multiline lets the
            // anchors match one line inside the collected output.
            Regex line = new Regex("^1\\.[0-9]+min Memory size long:[0-9]+ QueueLength:1$", RegexOptions.Multiline);
            Assert.True(Wait.Until(() => line.IsMatch(TestServer.Output), 25));
            // FileShare.ReadWrite lets the log be read while the server may still hold it open for
            // writing.
            using (StreamReader log = new StreamReader(new FileStream("MemorySize.txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Matches(line, log.ReadToEnd());
        }
    }
}
