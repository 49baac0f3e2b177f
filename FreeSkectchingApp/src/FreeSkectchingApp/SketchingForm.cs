/*
 * Runs a shared sketching canvas. Left-button drags become line segments that are stored per
 * client and sent through DISCOFramework as "DrawingSketch" messages. Remote events arrive through
 * OnReplayEvents, which adds remote lines, moves the remote telepointer, or loads an aggregated
 * image. A 30 ms timer calls Refresh, so Paint redraws everything from the shared state each tick.
 * The framework is configured in the constructor, the connection starts at Signin, and closing the
 * form shuts the framework down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DiscoFramework;
using System.Net;
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.IO;

namespace FreeSkectchingApp
{
    /// <summary>
    /// In this form only None and TelepointerMoveAwareness are ever assigned, as the value of
    /// _remotemsgType that decides whether Paint draws the remote pointer.
    /// </summary>
    public enum MessageType { TelepointerMoveAwareness, DrawSketch, None }

    /// <summary>
    /// A typed point with an optional sender name; both constructors leave alreadyDrawn false and
    /// the remaining fields at their defaults.
    /// </summary>
    public class DrawingObject
    {
        public int X;
        public int Y;
        public bool alreadyDrawn;
        public MessageType DrawingObjectType;
        public int ID;
        public String ClientName;
        public int pageNumber;
        public string ObjectName;

        public string drawingString;
        public DrawingObject(int x, int y, MessageType objType)
        {
            X = x;
            Y = y;
            DrawingObjectType = objType;
            alreadyDrawn = false;
        }

        public DrawingObject(int x, int y, MessageType objType, string clientname)
        {
            X = x;
            Y = y;
            DrawingObjectType = objType;
            alreadyDrawn = false;
            ClientName = clientname;
        }

    }

    /// <summary>
    /// One straight segment in form client coordinates; the constructor takes its arguments in x1,
    /// y1, x2, y2 order.
    /// </summary>
    public class Line
    {
        public int x1;

        public int y1;

        public int x2;

        public int y2;

        public Line(int inX1, int inY1, int inX2, int inY2)
        {
            x1 = inX1;

            x2 = inX2;

            y1 = inY1;

            y2 = inY2;
        }

    }

    public class SketchingData
    {
        /// <summary>
        /// Keyed by client name, with each client's segments kept in arrival order; Paint walks the
        /// keys in sorted order.
        /// </summary>
        public SortedList<string, List<Line>> Sketches;

        public SketchingData()
        {
            Sketches = new SortedList<string, List<Line>>();
        }

        /// <summary>
        /// Appends to the client's existing list, or creates that list on the client's first
        /// segment, so a list that is present always holds at least one line.
        /// </summary>
        public void AddToSketch(int x1, int y1, int x2, int y2, string clientname)
        {
            if (Sketches.ContainsKey(clientname))
            {
                Sketches[clientname].Add(new Line(x1, y1, x2, y2));
            }
            else
            {
                List<Line> points = new List<Line>();
                points.Add(new Line(x1, y1, x2, y2));

                Sketches.Add(clientname, points);
            }

        }
    }

    public partial class SketchingForm : Form
    {
        /// <summary>
        /// Used as the sender name for local strokes until Signin replaces it; Signin overwrites it
        /// even with empty text, but only a non-empty name is passed to the framework.
        /// </summary>
        private string _localClientName = "Jordan";

        private bool _SketchFlag = false;
        /// <summary>
        /// Stays None until the first telepointer event and is never reset, so the last remote
        /// pointer position keeps being drawn.
        /// </summary>
        private MessageType _remotemsgType = MessageType.None;
        /// <summary>
        /// Written by the replay handler and read by Paint; a DrawingSketch event also overwrites
        /// _remoteX1/_remoteY1 with the line's first point, which moves the drawn pointer there
        /// once telepointer mode is on.
        /// </summary>
        int _remoteX1 = 0, _remoteY1 = 0;
        int _remoteX2 = 0, _remoteY2 = 0;

        /// <summary>
        /// End point of the previous local segment: set on MouseDown, then advanced after each
        /// dragged MouseMove.
        /// </summary>
        int _lastX;
        int _lastY;
        /// <summary>
        /// Set once an aggregated image decodes; Paint clears it after handing the image to
        /// pictureBox1, so the assignment happens once per received image.
        /// </summary>
        private bool _showAggregatedImage = false;

        bool _mouseDown = false;

        List<double> _feedthroughTimes;
        private string _remoteUserName;
        private Image _AggregatedImage;

        /// <summary>
        /// Holds every local and remote stroke; ClearWindow empties it.
        /// </summary>
        private SketchingData _Sketches = new SketchingData();



        /// <summary>
        /// IPAddress.Parse throws FormatException on a malformed ServerIP setting, so the form
        /// cannot be built then; the framework is configured before the controls exist.
        /// </summary>
        public SketchingForm()
        {
            IPAddress ServerIP = IPAddress.Parse(Properties.Settings.Default.ServerIP);

            // Sets the framework up without connecting; the connection starts at Login > Signin.
            StartDiscoTech(ServerIP);

            InitializeComponent();

            // Double buffering keeps the 30 ms full repaint from flickering.
            DoubleBuffered = true;
        }

        #region Initialization    

        /// <summary>
        /// Configures the framework singleton for port 8010 and wires the connection and replay
        /// handlers. OnReplayEvents is subscribed both to the framework's ReplayEvents and to a
        /// DoubleSpeedReplayer built with 2, so events from either path reach the same handler.
        /// </summary>
        private void StartDiscoTech(IPAddress serverIP)
        {
            DISCOFramework.Instance.WithMessageStoring = true; //for Telepointer Memory tracing ----Telepointer Memory

            //Initialize DiscoTech
            DISCOFramework.Instance.Initialization(serverIP, 8010);

            DISCOFramework.Instance.CommandReceived += new CommandReceivedEventHandler(Instance_CommandReceived);

            DISCOFramework.Instance.ConnectingSuccessed += new ConnectingSuccessedEventHandler(Instance_ConnectingSuccessed);
            DISCOFramework.Instance.ConnectingFailed += new ConnectingFailedEventHandler(Instance_ConnectingFailed);

            //Register ReplayEvents Event Handler
            DISCOFramework.Instance.ReplayEvents += new ReplayEventHandler(OnReplayEvents);


            ReplayerPlugin speedUpReplayer = new DoubleSpeedReplayer(2);
            speedUpReplayer.ReplayEvent += new ReplayEventHandler(OnReplayEvents);
            DISCOFramework.Instance.AddReplayerPlugin(speedUpReplayer);
        }

        /// <summary>
        /// The user can retry through Signin or Reconnect.
        /// </summary>
        private void Instance_ConnectingFailed(object sender, EventArgs e)
        {
            MessageBox.Show("Connection is failed: pls try again. Srever might not available");
        }

        //Join global telepointer session
        private void Instance_ConnectingSuccessed(object sender, EventArgs e)
        {
            // Runs as soon as the connection succeeds. It joins the global telepointer session
            // with the local IP and the name that Signin set before connecting.
            DISCOFramework.Instance.SendCommand(new Command(CommandType.JoinGlobalTelepointerSession, DISCOFramework.Instance.LocalClientIP, DISCOFramework.Instance.LocalClientName));
        }

        #endregion

        #region Automatic Replay and History Tracing

        /// <summary>
        /// Runs on a BackgroundWorker and does nothing unless connected. It sends 100 random
        /// segments, one every 2 seconds (about 200 s in all). Random.Next excludes its upper
        /// bound, so a form 923 px wide yields x from 1 to 922.
        /// </summary>
        public void GenerateAutomaticLines(object sender, DoWorkEventArgs e)
        {
            if (DISCOFramework.Instance.Connected)
            {
                double count = 0;

                while (count < 100)
                {
                    System.Random RandomRnd = new System.Random();

                    int x1 = RandomRnd.Next(1, this.Size.Width);
                    int y1 = RandomRnd.Next(1, this.Size.Height);

                    int x2 = RandomRnd.Next(1, this.Size.Width);
                    int y2 = RandomRnd.Next(1, this.Size.Height);

                    // The server relays the line to the other clients only, so it is drawn here too.
                    AddSketchData(x1, y1, x2, y2, _localClientName);
                    DISCOFramework.Instance.SendMessage("DrawingSketch", x1.ToString(), y1.ToString(), x2.ToString(), y2.ToString());

                    count++;

                    // count reaches 100 after the last send, so "done" appears and the loop then
                    // sleeps once more before exiting.
                    if (count == 100)
                        MessageBox.Show("done");

                    System.Threading.Thread.Sleep(2000);
                }
            }

        }

        private void Instance_CommandReceived(object sender, CommandEventArgs e)
        {
        }

        /// <summary>
        /// The tag is tested by substring, in this order: DrawingSketch, TelepointerAwareness,
        /// AggregateToState, so a tag containing several of these takes the first branch. Data1 to
        /// Data4 carry x1, y1, x2, y2 as sent by MouseMove. The outer catch drops any event whose
        /// fields fail to parse.
        /// </summary>
        public void OnReplayEvents(object sender, ReplayEventArgs re)
        {
            try
            {
                //Remote User Sketching point
                if (re.ReceivedEvent.MessageTypeTag.Contains("DrawingSketch"))
                {
                    _remoteX1 = int.Parse(re.ReceivedEvent.Data1);
                    _remoteY1 = int.Parse(re.ReceivedEvent.Data2);

                    AddSketchData(int.Parse(re.ReceivedEvent.Data1), int.Parse(re.ReceivedEvent.Data2), int.Parse(re.ReceivedEvent.Data3), int.Parse(re.ReceivedEvent.Data4), re.ReceivedEvent.SenderName);

                }
                //telepointer awareness
                else if (re.ReceivedEvent.MessageTypeTag.Contains("TelepointerAwareness"))
                {
                    _remoteX1 = int.Parse(re.ReceivedEvent.Data1);
                    _remoteY1 = int.Parse(re.ReceivedEvent.Data2);
                    _remotemsgType = MessageType.TelepointerMoveAwareness;
                    _remoteUserName = re.ReceivedEvent.SenderName;
                }

                //for validation + replay 
                else if (re.ReceivedEvent.MessageTypeTag.Contains("AggregateToState"))
                {
                    // Data1 is base64 image bytes. A FormatException here is swallowed by the
                    // outer catch. The stream is left open because GDI+ needs it for the life of
                    // the Image.
                    byte[] byteBuffer = Convert.FromBase64String(re.ReceivedEvent.Data1);
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(byteBuffer, true);

                    try
                    {
                        _AggregatedImage = Image.FromStream(memoryStream);
                        // Writes CompressedImage.png to the current working directory, replacing
                        // any earlier copy.
                        _AggregatedImage.Save("CompressedImage.png", ImageFormat.Png);
                        _showAggregatedImage = true;
                       
                    }
                    catch (ArgumentException)
                    {

                        Console.WriteLine("Something broke");

                    }
                }


            }
            catch (Exception)
            {

            }



        }


        #endregion


        private void btnSketch_Click(object sender, EventArgs e)
        {
            _SketchFlag = true;
        }

        private void SketchingForm_MouseDown(object sender, MouseEventArgs e)
        {

            _lastX = e.X;
            _lastY = e.Y;
        }


        #region Thread - Write additional information in file
        /// <summary>
        /// Every second, writes each collected time to the framework's FeedThrougWriter and empties
        /// the list; the loop never ends.
        /// </summary>
        public void WriteFeedThroughinFile(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                foreach (double feedtime in _feedthroughTimes)
                {
                    DISCOFramework.Instance.FeedThrougWriter.WriteLine(feedtime);
                }
                _feedthroughTimes.Clear();
            }
        }
        #endregion

        private void SketchingForm_MouseUp(object sender, MouseEventArgs e)
        {
        }



        /// <summary>
        /// Only left-button drags draw. Example: down at (10,10), move to (14,12) stores
        /// Line(14,12,10,10), sends "14","12","10","10", then sets the last point to (14,12).
        /// </summary>
        private void SketchingForm_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                AddSketchData(e.X, e.Y, _lastX, _lastY, _localClientName);
                DISCOFramework.Instance.SendMessage("DrawingSketch", e.X.ToString(), e.Y.ToString(), _lastX.ToString(), _lastY.ToString());
                _lastX = e.X;
                _lastY = e.Y;
            }





        }


        /// <summary>
        /// Draws the lines first, then the remote pointer on top of them, then hands over any
        /// pending image.
        /// </summary>
        private void SketchingForm_Paint(object sender, PaintEventArgs e)
        {
            drawGSkectches(e);

            if (_remotemsgType == MessageType.TelepointerMoveAwareness)//remote user telepointer
                drawMousePointer(_remoteX1, _remoteY1, Color.Blue, _remoteUserName, e);


            if (_showAggregatedImage)
            {
                pictureBox1.Image = _AggregatedImage;
                _showAggregatedImage = false;
            }



        }

        public void AddSketchData(int x1, int y1, int x2, int y2, string cname)
        {
            _Sketches.AddToSketch(x1, y1, x2, y2, cname);
        }

        /// <summary>
        /// All clients share one 1 px blue pen; any exception while drawing ends this frame's line
        /// drawing without being shown.
        /// </summary>
        public void drawGSkectches(PaintEventArgs e)
        {
            try
            {
                using (Pen bluePen = new Pen(Color.Blue))
                {
                    foreach (var o in _Sketches.Sketches)
                    {
                        for (int i = 0; i < o.Value.Count; i++)
                        {
                            e.Graphics.DrawLine(bluePen, o.Value[i].x1, o.Value[i].y1, o.Value[i].x2, o.Value[i].y2);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Draws an arrow with a 5 px pen and writes the name below its tail. For x=100, y=50 the
        /// head runs (100,58) (104,44) (108,50) (104,47) back to (100,58), the tail goes to
        /// (110,65), and the label starts at (105,68).
        /// </summary>
        private void drawMousePointer(int x, int y, Color col, String name, PaintEventArgs e)
        {
            using (Pen TelePoint = new Pen(col, 5))
            using (Font nameFont = new Font("Arial", 8))
            using (SolidBrush nameBrush = new SolidBrush(col))
            using (StringFormat nameFormat = new StringFormat())
            {
                Point[] MyPoints =
                    {
                        new Point(x , y +8),
                        new Point(x +4, y -6),
                        new Point(x +8, y ),
                        new Point(x+4, y -3),
                        new Point(x , y +8),
                    };


                e.Graphics.DrawLines(TelePoint, MyPoints);

                e.Graphics.DrawLine(TelePoint, new Point(x + 4, y - 3), new Point(x + 10, y + 15));
                e.Graphics.DrawString(name, nameFont, nameBrush, x + 5, y + 18, nameFormat);
            }

        }




        /// <summary>
        /// Remote lines and the pointer show up only through this repaint, because the replay
        /// handler never invalidates the form.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Refresh();
        }

        private void signupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string on Cancel, and the literal text "null" is rejected
            // too. The outcome of the connect arrives later via ConnectingSuccessed or
            // ConnectingFailed, and if ConnectToServer throws, the title stays unchanged.
            _localClientName = Interaction.InputBox("Enter username", "", "", -1, -1);
            try
            {
                if (!string.IsNullOrEmpty(_localClientName) && _localClientName != "null")
                {
                    DISCOFramework.Instance.LocalClientName = _localClientName;
                    DISCOFramework.Instance.ConnectToServer();

                    this.Text = "Sketching Application-" + _localClientName;

                }
            }
            catch (Exception)
            {

            }
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            DISCOFramework.Instance.Disconnect();
        }

        private void btnReconnect_Click(object sender, EventArgs e)
        {
            // Reuses the LocalClientName set at Signin.
            DISCOFramework.Instance.ConnectToServer();
        }

        private void btnClrWindow_Click(object sender, EventArgs e)
        {
            // Clears only this window; nothing is sent, so other clients keep their lines.
            _Sketches.Sketches.Clear();
        }

        private void SketchingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs for both Exit and the window's close box.
            DISCOFramework.Instance.CloseDiscoTech();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each click starts another worker, so repeated clicks run several generators at once.
        /// </summary>
        private void btnAutoLines_Click(object sender, EventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();

            bw.WorkerSupportsCancellation = true;
            bw.DoWork += new DoWorkEventHandler(GenerateAutomaticLines);
            bw.RunWorkerAsync();
        }
    }
}
