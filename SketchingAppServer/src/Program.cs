using System;
using System.Net;
using DiscoFramework;
using CompactorPlugins;

namespace SketchingAppServer
{
    class Program
    {
        /// <summary>
        /// The IP address for the server
        /// </summary>
        private IPAddress serverIP;

        /// <summary>
        /// the port for the server
        /// </summary>
        private int serverPort;

        /// <summary>
        /// Main function for the server, where it is being initialized (subscribe event...).
        /// </summary>
        /// <param name="args">command line argument, where we have ip address</param>
        [STAThread]
        static void Main(string[] args)
        {
            Program thisProgram = new Program();
            if (args.Length == 0)
            {
                thisProgram.serverPort = 8010;
                thisProgram.serverIP = System.Net.IPAddress.Parse("203.0.113.10");
            }
            if (args.Length == 1)
            {
                // IPAddress.Parse throws FormatException on a malformed address, ending startup
                // before the middleware is touched.
                thisProgram.serverIP = System.Net.IPAddress.Parse(args[0]);
                thisProgram.serverPort = 8010;
            }
            if (args.Length >= 2)
            {
                thisProgram.serverIP = System.Net.IPAddress.Parse(args[0]);
                // Int32.Parse throws on non-numeric text, and a value outside the port range is
                // passed on unchecked.
                thisProgram.serverPort = Int32.Parse(args[1]);
            }

            // Arguments after the first two are not read.
            thisProgram.StartDiscoFramework();

            System.Console.WriteLine("*** Listening on port {0}{1}{2} started.Press ENTER to shutdown server. ***\n", thisProgram.serverIP.ToString(), ":", thisProgram.serverPort.ToString());
            // Blocks the main thread, so the server runs until Enter is read, then disconnects.
            System.Console.ReadLine();

            DISCOFramework.Instance.DisconnectServer();
        }

        /// <summary>
        /// Initialize and also kick start the DISCO middleware and attach compactors and event subscription
        /// </summary>
        public void StartDiscoFramework()
        {
            //first we need to decide whether the middleware is storing logs
            DISCOFramework.Instance.WithMessageStoring = true;

            DISCOFramework.Instance.InitializeDISCO(serverIP, serverPort);

            // The last two arguments of this telepointer chain adjoin: 0–120, then 121–600, then
            // 601–432000. Moving one bound without its neighbour opens a gap or an overlap.
            Compactor ctrucn = new AgedDataTruncation(60, "Telepointer", 0, 120);
            DISCOFramework.Instance.AddCompactor(ctrucn);
            Compactor aggrn = new TelepointerAggregatingCompactor(5, 121, 600);
            DISCOFramework.Instance.AddCompactor(aggrn);

            Compactor hm = new HeatMap(500, 500, 8, 601, 432000);
            DISCOFramework.Instance.AddCompactor(hm);


            // Shares the 0–120 pair with the telepointer truncation, and the bitmap compactor
            // below starts at 121.
            Compactor ctrucn2 = new AgedDataTruncation(300, "DrawingSketch", 0, 120);
            DISCOFramework.Instance.AddCompactor(ctrucn2);
            Compactor bmcompactor = new BitMapCompactor(500, 500, 121, 43200);
            DISCOFramework.Instance.AddCompactor(bmcompactor);


            DISCOFramework.Instance.LateComerAccomodated = false;

            // The handler is attached only after initialization and all compactors are added.
            DISCOFramework.Instance.CommandReceived += new CommandReceivedEventHandler(OnCommandReceived);
        }

        /// <summary>
        /// The event handler for the CommandReceived; it is not used at this stage
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event argument</param>
        public void OnCommandReceived(object sender, CommandEventArgs e)
        { 
        }
    }
}
