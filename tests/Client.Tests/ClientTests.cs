/*
 * Drives the sketching client's window through SketchClient and checks each job in three places:
 * the pixels its paint handler draws, the server's per-name queues and managers reached through
 * TestServer, and the commands a Peer logged in beside it receives. The tests share one window and
 * the DISCOFramework, EventQueue and Replayer singletons, so each relies on those left by the
 * tests before it. Ordinal name order runs every Job test first, then the Library tests, then
 * Window, because 'J' < 'L' < 'W'.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DiscoFramework;
using FreeSkectchingApp;
using Xunit;

/// <summary>
/// The sketching client's jobs and the client library's, against the server program and a peer
/// speaking Command. The tests run in the order of their names, on one window: Job13 signs it in
/// as "sketcher", and the Window test closes it last.
/// </summary>
public class ClientTests
{
    private static SketchingForm Form
    {
        get { return SketchClient.Form; }
    }

    /// <summary>
    /// Job12 sorts first, so it sees the window before any sign-in.
    /// </summary>
    [Fact]
    public void Job12_The_window_starts_with_its_buttons_picture_box_and_Login_menu()
    {
        Assert.True(Form.Visible);
        Assert.Equal("Sketching Application", Form.Text);
        // Sorting the texts keeps the check independent of the order in which the buttons were
        // added to the form.
        Assert.Equal(new[] { "AutomaticLines", "ClearWindow", "Disconnect", "Reconnect" },
            Form.Controls.OfType<Button>().Select(b => b.Text).OrderBy(t => t));
        Assert.Single(Form.Controls.OfType<PictureBox>());
        ToolStripMenuItem login = (ToolStripMenuItem)Form.MainMenuStrip.Items[0];
        Assert.Equal("Login", login.Text);
        Assert.Equal(new[] { "Signin", "Exit" }, login.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        // ConfiguredServer was read in SketchClient's static constructor before PointAt redirected
        // the endpoint, so it holds the address the client set up for itself.
        Assert.Equal(IPAddress.Parse("127.0.0.1"), SketchClient.ConfiguredServer);
        Assert.False(DISCOFramework.Instance.Connected);
    }

    [Fact]
    public void Job13_Signin_connects_under_the_name_an_empty_name_changes_nothing_and_an_unreachable_server_shows_a_box()
    {
        // An empty name gives nothing to wait for, so the test sleeps and then checks that neither
        // the title nor the connection changed.
        SketchClient.SignIn("");
        Thread.Sleep(500);
        Assert.Equal("Sketching Application", Form.Text);
        Assert.False(DISCOFramework.Instance.Connected);

        bool failed = false;
        ConnectingFailedEventHandler onFailed = (s, e) => failed = true;
        DISCOFramework.Instance.ConnectingFailed += onFailed;
        // The endpoint is moved to a port where the test expects no listener, so signing in must
        // fail.
        SketchClient.PointAt(Wait.FreePort());
        SketchClient.SignIn("nobody");
        // Dialog finds a visible form other than the main window; here it must be the message box
        // reporting the failure.
        Form box = SketchClient.Dialog();
        Assert.NotNull(box);
        Assert.Equal("MessageBoxForm", box.GetType().Name);
        // The box is closed through Invoke so that it is closed on the thread that owns it.
        box.Invoke(new Action(box.Close));
        Assert.True(Wait.Until(() => failed));
        // Unhooked at once so that the handler does not stay attached to the shared framework for
        // the later tests.
        DISCOFramework.Instance.ConnectingFailed -= onFailed;
        Assert.False(DISCOFramework.Instance.Connected);

        // The endpoint still points at the unused port, so it is moved back to the test server
        // before the real sign-in.
        SketchClient.PointAt(TestServer.Port);
        SketchClient.SignIn("sketcher");
        Assert.True(Wait.Until(() => Form.Text == "Sketching Application-sketcher"));
        // The login must also reach the server, which registers a manager under the name that
        // later tests look up.
        Assert.True(Wait.Until(() => TestServer.Manager("sketcher") != null));
        Assert.True(DISCOFramework.Instance.Connected);
    }

    [Fact]
    public void Job14_Drawing_with_the_left_button_draws_here_and_on_the_other_clients()
    {
        // Disposing the peer at the end of the block logs it out again, so each test brings its
        // own.
        using (Peer pen = TestServer.LoggedIn("pen14"))
        {
            // The handlers are called directly on the form's thread, simulating a left-button drag
            // from (100,100) to (200,100).
            SketchClient.Call("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 100, 0));
            SketchClient.Call("OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 200, 100, 0));

            // (150,100) lies halfway along the stroke.
            Assert.True(SketchClient.AllBlue(new Point(150, 100)));
            Command stroke = pen.WaitFor(CommandType.Message);
            Assert.NotNull(stroke);
            // The fields are the tag, a signed integer that the FormingDiscoEventFromMetaData test
            // shows to be the time's ToBinary value, then the stroke's points: the move point
            // (200,100) first and the down point (100,100) second.
            Assert.Matches("^DrawingSketch,-?[0-9]+,200,100,100,100$", stroke.MetaData);
            Assert.Equal("sketcher", stroke.SenderName);

            pen.Send(CommandType.Message, Peer.Meta("DrawingSketch", 100, 150, 200, 150));
            // The peer's stroke arrives asynchronously, so the pixel is polled rather than checked
            // once.
            Assert.True(Wait.Until(() => SketchClient.AllBlue(new Point(150, 150))));
        }
    }

    [Fact]
    public void Job15_A_remote_telepointer_is_drawn_with_its_senders_name()
    {
        using (Peer pen = TestServer.LoggedIn("pen15"))
        {
            pen.Send(CommandType.Message, Peer.Meta("TelepointerAwareness", 300, 400));

            // (304,397) lies just right of and above the pointer's position (300,400).
            Assert.True(Wait.Until(() => SketchClient.AllBlue(new Point(304, 397))));
            using (Bitmap painted = SketchClient.Painted())
            {
                // Scans a 60 by 14 pixel block, x 305 to 364 and y 418 to 431, below and right of
                // the pointer, for the sender's name. Any strongly blue pixel counts, not only
                // exact blue, so that smoothed text edges also match.
                IEnumerable<Color> label = Enumerable.Range(305, 60).SelectMany(x => Enumerable.Range(418, 14).Select(y => painted.GetPixel(x, y)));
                Assert.Contains(label, c => c.B > 150 && c.R < 100);
            }
        }
    }

    [Fact]
    public void Job16_An_AggregateToState_message_shows_its_image_and_saves_it()
    {
        // The file is deleted first so that the later File.Exists proves this message saved it.
        File.Delete("CompressedImage.png");
        string png;
        using (Bitmap red = new Bitmap(16, 16))
        using (MemoryStream stream = new MemoryStream())
        {
            using (Graphics g = Graphics.FromImage(red))
                g.Clear(Color.Red);
            red.Save(stream, ImageFormat.Png);
            // The PNG travels base64-encoded as one data field of the message.
            png = Convert.ToBase64String(stream.ToArray());
        }
        using (Peer pen = TestServer.LoggedIn("pen16"))
        {
            pen.Send(CommandType.Message, Peer.Meta("AggregateToState", png));

            PictureBox picture = SketchClient.Field<PictureBox>("pictureBox1");
            // A width of 16 tells this image apart from any image the box showed before.
            Assert.True(Wait.Until(() => picture.Image != null && picture.Image.Width == 16));
            Assert.True(File.Exists("CompressedImage.png"));
        }
    }

    [Fact]
    public void Job17_Strokes_drawn_while_away_come_back_at_Reconnect_and_after_121_s_as_the_servers_image()
    {
        using (Peer pen = TestServer.LoggedIn("pen17"))
        {
            SketchClient.Click("btnDisconnect");
            Assert.True(Wait.Until(() => TestServer.Queue("sketcher").Disconnected));
            Assert.False(DISCOFramework.Instance.Connected);
            // 35 points at x 650 with y from 420 to 590 in steps of 5 (i = 34 gives 420 + 170).
            // Each is the midpoint of a horizontal stroke from x 600 to x 700 sent while the
            // client is away.
            Point[] missed = Enumerable.Range(0, 35).Select(i => new Point(650, 420 + 5 * i)).ToArray();
            foreach (Point p in missed)
                pen.Send(CommandType.Message, Peer.Meta("DrawingSketch", 600, p.Y, 700, p.Y));
            // The strokes reach the server asynchronously, so the test waits until the absent
            // client's queue holds at least all 35.
            Assert.True(Wait.Until(() => TestServer.Queue("sketcher").EventList.Count >= 35));
            int replayedByPlugin = 0;
            // The first replayer plug-in raises ReplayEvent on the replayer's thread, hence the
            // interlocked count.
            DISCOFramework.Instance.ReplayerObj.ReplayerPlugins[0].ReplayEvent += (s, e) => Interlocked.Increment(ref replayedByPlugin);

            SketchClient.Click("btnReconnect");
            Assert.True(Wait.Until(() => SketchClient.AllBlue(missed), 30));
            Assert.True(replayedByPlugin >= 35);
            // The reconnection message counts as acknowledged once the manager's ReconnectionAck
            // is false again.
            Assert.True(Wait.Until(() => !TestServer.Manager("sketcher").ReconnectionAck));

            SketchClient.Click("btnDisconnect");
            Assert.True(Wait.Until(() => TestServer.Queue("sketcher").Disconnected));
            pen.Send(CommandType.Message, Peer.Meta("DrawingSketch", 10, 300, 300, 300));
            // A count of exactly one shows that the earlier backlog was delivered and cleared,
            // leaving only this stroke.
            Assert.True(Wait.Until(() => TestServer.Queue("sketcher").EventList.Count == 1));
            // Moving the disconnection 130 s back places it past the 121 s in the test's name
            // without a real wait.
            TestServer.Queue("sketcher").DisconnectionTime = DateTime.Now.AddSeconds(-130);
            Assert.True(Wait.Until(() => TestServer.Queue("sketcher").EventList.Any(e => e.Message.StartsWith("AggregateToState")), 25));

            SketchClient.Click("btnReconnect");
            PictureBox picture = SketchClient.Field<PictureBox>("pictureBox1");
            // Width 500 tells the server's state image apart from the 16-pixel image of Job16.
            Assert.True(Wait.Until(() => picture.Image != null && picture.Image.Width == 500));
        }
    }

    [Fact]
    public void Library_SendMessage_carries_one_to_five_data_fields_and_a_received_message_replays_with_its_sender()
    {
        using (Peer pen = TestServer.LoggedIn("pen-send"))
        {
            DISCOFramework.Instance.SendMessage("Shape", "a");
            DISCOFramework.Instance.SendMessage("Shape", "a", "b");
            DISCOFramework.Instance.SendMessage("Shape", "a", "b", "c");
            DISCOFramework.Instance.SendMessage("Shape", "a", "b", "c", "d");
            DISCOFramework.Instance.SendMessage("Shape", "a", "b", "c", "d", "e");
            Assert.True(Wait.Until(() => pen.Received(CommandType.Message).Count == 5));
            // The regular expression strips the tag and the signed time field, leaving the data
            // fields joined by commas in the order given, for example ",a,b" for two fields.
            Assert.Equal(new[] { ",a", ",a,b", ",a,b,c", ",a,b,c,d", ",a,b,c,d,e" },
                pen.Received(CommandType.Message).Select(c => Regex.Replace(c.MetaData, "^Shape,-?[0-9]+", "")));

            ApplicationEvent replayed = null;
            // Only "Shape" events are taken, as other replayed events may pass through the same
            // shared handler.
            ReplayEventHandler onReplay = (s, e) => { if (e.ReceivedEvent.MessageTypeTag == "Shape") replayed = e.ReceivedEvent; };
            DISCOFramework.Instance.ReplayEvents += onReplay;
            pen.Send(CommandType.Message, Peer.Meta("Shape", 1, 2, 3, 4));
            Assert.True(Wait.Until(() => replayed != null));
            DISCOFramework.Instance.ReplayEvents -= onReplay;
            Assert.Equal("pen-send", replayed.SenderName);
            // The four values sent by the peer come back in order as Data1 to Data4.
            Assert.Equal(new[] { "1", "2", "3", "4" }, new[] { replayed.Data1, replayed.Data2, replayed.Data3, replayed.Data4 });
        }
    }

    [Fact]
    public void Library_SendCommand_reaches_the_server_and_its_answer_raises_CommandReceived()
    {
        using (Peer pen = TestServer.LoggedIn("pen-cmd"))
        {
            List<Command> answers = new List<Command>();
            // The handler runs off the test's thread, so the list is locked around each addition.
            CommandReceivedEventHandler onCommand = (s, e) => { if (e.Command.CommandType == CommandType.IsNameExists) lock (answers) answers.Add(e.Command); };
            DISCOFramework.Instance.CommandReceived += onCommand;
            // "pen-cmd" is logged in at this moment, so the server's answer must be "True".
            DISCOFramework.Instance.SendCommand(new Command(CommandType.IsNameExists, IPAddress.Loopback, "pen-cmd"));
            Assert.True(Wait.Until(() => answers.Count == 1));
            DISCOFramework.Instance.CommandReceived -= onCommand;
            Assert.Equal("True", answers[0].MetaData);
        }
    }

    [Fact]
    public void Library_FormingDiscoEventFromMetaData_reads_tag_time_sequence_number_and_data()
    {
        DateTime time = new DateTime(2026, 1, 2, 3, 4, 5);
        // With false the layout is tag, time, then data: "hi" and "there" fill Data1 and Data2,
        // Data3 stays null, and SequenceNumber is -1.
        ApplicationEvent plain = DISCOFramework.Instance.FormingDiscoEventFromMetaData("Chat," + time.ToBinary() + ",hi,there", false);
        Assert.Equal("Chat", plain.MessageTypeTag);
        Assert.Equal(time, plain.Timestamp);
        Assert.Equal(new[] { "hi", "there", null }, new[] { plain.Data1, plain.Data2, plain.Data3 });
        Assert.Equal(-1, plain.SequenceNumber);

        // With true the field after the time is read as the sequence number, here 7, and the data
        // starts one field later.
        ApplicationEvent numbered = DISCOFramework.Instance.FormingDiscoEventFromMetaData("Chat," + time.ToBinary() + ",7,hi", true);
        Assert.Equal(7, numbered.SequenceNumber);
        Assert.Equal(new[] { "hi", null }, new[] { numbered.Data1, numbered.Data2 });
    }

    [Fact]
    public void Library_DefaultReplayer_and_HeatmapDisplay_replay_the_backlog_the_replayer_hands_them()
    {
        List<ApplicationEvent> backlog = Backlog(30);
        // DefaultReplayer must hand on the 30 events unchanged and in order.
        Assert.Equal(backlog, Replay(new DefaultReplayer(), backlog, 30));

        // A plug-in that fails once does not stop the replayer: the next pass hands the backlog on.
        backlog = Backlog(30);
        Assert.Equal(backlog, Replay(new FailingOnce(), backlog, 30));

        backlog = Backlog(30);
        // The first event's message is replaced by one that HeatmapDisplay expands into one
        // pointer event per sender, ann at x 1 and bob at x 3.
        backlog[0].Message = "1^2.5#ann&" + Peer.Meta("TelepointerAwareness", 1, 2) + "|bob&" + Peer.Meta("TelepointerAwareness", 3, 4) + "|";
        List<ApplicationEvent> pointers = Replay(new HeatmapDisplay(), backlog, 31);
        // The two expanded pointers come first, followed by the other 29 events with Data1 "1" to
        // "29": 2 + 29 = 31 events, the count passed to Replay.
        Assert.Equal(new[] { "1", "3" }.Concat(Enumerable.Range(1, 29).Select(i => i.ToString())), pointers.Select(e => e.Data1));
        Assert.Equal(new[] { "ann", "bob" }, pointers.Take(2).Select(e => e.SenderName));

        // An event that arrives while the replayer, or DefaultReplayer, hands others on is
        // replayed in the next pass instead of being dropped with them.
        int late = 0;
        ApplicationEvent arriving = Backlog(1)[0];
        // On seeing the event whose Data1 is "0", the handler enqueues arriving while that pass is
        // still running, and it counts arriving when it is replayed.
        ReplayEventHandler onEvent = (s, e) =>
        {
            if (e.ReceivedEvent == arriving)
                Interlocked.Increment(ref late);
            else if (e.ReceivedEvent.Data1 == "0")
                EventQueue.Instance.AddEvent(arriving);
        };
        DISCOFramework.Instance.ReplayEvents += onEvent;
        try
        {
            // The first pass goes through the framework's ReplayEvents, and arriving must come
            // through once.
            EventQueue.Instance.AddEvent(Backlog(1)[0]);
            Assert.True(Wait.Until(() => late == 1));
            DefaultReplayer replayer = new DefaultReplayer();
            replayer.ReplayEvent += onEvent;
            // The same handler on a DefaultReplayer must see arriving a second time, this time
            // added during a plug-in's pass.
            Replay(replayer, Backlog(30), 30);
            Assert.True(Wait.Until(() => late == 2));
        }
        finally
        {
            DISCOFramework.Instance.ReplayEvents -= onEvent;
        }
    }

    private class FailingOnce : DefaultReplayer
    {
        private bool _failed;

        /// <summary>
        /// Throws on the first call only and replays normally afterwards.
        /// </summary>
        public override void Replay()
        {
            if (!_failed)
            {
                _failed = true;
                throw new InvalidOperationException();
            }
            base.Replay();
        }
    }

    /// <summary>
    /// Each event's Data1 is its index, and its Message is the event's own ToString, so the
    /// replayers can rebuild it.
    /// </summary>
    private static List<ApplicationEvent> Backlog(int count)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            ApplicationEvent e = new ApplicationEvent();
            e.MessageTypeTag = "Shape";
            e.Timestamp = DateTime.Now;
            e.Data1 = i.ToString();
            e.Message = e.ToString();
            return e;
        }).ToList();
    }

    /// <summary>The plug-in, put first, gets the backlog from the replayer's own thread.</summary>
    private static List<ApplicationEvent> Replay(ReplayerPlugin plugin, List<ApplicationEvent> backlog, int expected)
    {
        // Events are added from the replayer's thread, so the list is locked.
        List<ApplicationEvent> replayed = new List<ApplicationEvent>();
        plugin.ReplayEvent += (s, e) => { lock (replayed) replayed.Add(e.ReceivedEvent); };
        // Index 0 makes this plug-in the first, the one the replayer hands the backlog to.
        Replayer.Instance.ReplayerPlugins.Insert(0, plugin);
        try
        {
            EventQueue.Instance.getStoredEvents().AddRange(backlog);
            // Done only once the expected count is replayed and the stored list has been emptied,
            // so no event is left for the next call.
            Assert.True(Wait.Until(() => replayed.Count == expected && EventQueue.Instance.getStoredEvents().Count == 0));
        }
        finally
        {
            // Removed even after a failure so that it does not receive the events of later calls.
            Replayer.Instance.ReplayerPlugins.Remove(plugin);
        }
        return replayed;
    }

    [Fact]
    public void Window_ClearWindow_clears_this_window_only_AutomaticLines_draws_and_sends_and_Exit_closes()
    {
        using (Peer pen = TestServer.LoggedIn("pen18"))
        {
            SketchClient.Click("btnClrWindow");
            // (150,100) was drawn blue in Job14; ClearWindow must empty the stored sketches and
            // paint white there while sending the peer no message.
            Assert.Empty(SketchClient.Field<SketchingData>("_Sketches").Sketches);
            using (Bitmap painted = SketchClient.Painted())
                Assert.Equal(Color.White.ToArgb(), painted.GetPixel(150, 100).ToArgb());
            Assert.Empty(pen.Received(CommandType.Message));

            SketchClient.Click("btnAutoLines");
            Command line = pen.WaitFor(CommandType.Message, c => c.MetaData.StartsWith("DrawingSketch"));
            Assert.NotNull(line);
            Assert.Equal("sketcher", line.SenderName);
            string[] fields = line.MetaData.Split(',');
            // fields[2] and fields[3], the first point after the tag and time, must also be drawn
            // locally.
            Assert.True(SketchClient.AllBlue(new Point(int.Parse(fields[2]), int.Parse(fields[3]))));

            // Exit disposes the window, which is why this test must sort last.
            SketchClient.Click("exitToolStripMenuItem");
            Assert.True(Wait.Until(() => Form.IsDisposed));
        }
    }
}
