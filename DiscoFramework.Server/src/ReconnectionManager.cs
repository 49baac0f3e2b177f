/*
 * Resends to a reconnecting client the events stored for it while it was away, triggered by the
 * event queue's reconnection notice. Subscribe must be called on the shared Instance to link the
 * handler. The handler packs the stored events into one Message command, flags the client as
 * awaiting an acknowledgement and starts a background thread that repeats the same text. The flag
 * lives on the ClientManager and is cleared by the endpoint when a ReconnectionMessageAck arrives.
 */
using System;
using System.Threading;

namespace DiscoFramework
{
    public class ReconnectionManager
    {
        private static ReconnectionManager instance;
        public Thread CheckingForAck;
        public ReconnectionManager(){}
        public void Subscribe()
        {
            EventQueue.Instance.KnockReconnectionManager += new ReconnectionManagerKnockingEventHandler(On_ReconnectedClient);
        }
        /// <summary>
        /// Created lazily on the first read of Instance.
        /// </summary>
        public static ReconnectionManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new ReconnectionManager();
                return instance;
            }
        }

        public void On_ReconnectedClient(object sender, ReconnectionEventArgs cm)
        {
            ClientManager reConnectedClient = null;
            string toSendMessage = "";
            foreach (ClientManager c in ClientManagerList.Instance.getClientManagerList().ToArray())
            {
                // Matches on IP and also on name, unless the notice carries "latecomer", in which
                // case any manager at that IP matches.
                if ((c.IP.Equals(cm.SenderIP)) && (cm.SenderName == c.ClientName || cm.SenderName == "latecomer"))
                {
                    reConnectedClient = c;
                    break;
                }
            }
            int initialSQ = 0;
            
            // Stored events are keyed by the notice's sender name, so a latecomer reads the
            // "latecomer" entry.
            ReceiverInfo info = EventQueue.Instance.GetStoredEvents()[cm.SenderName];
            
            try
            {
                // Each event adds "sender&message|"; initialSQ ends as the last event's sequence
                // number.
                for (int i = 0; i < info.EventList.Count; i++)
                {
                    toSendMessage = toSendMessage + info.EventList[i].SenderName + "&" + info.EventList[i].Message + "|";
                    initialSQ = info.EventList[i].SequenceNumber;
                }

                if (toSendMessage == "")
                {
                    Console.WriteLine("Empty Message");
                    
                }
                else
                {
                    TimeSpan timeDiff = DateTime.Now.Subtract(info.DisconnectionTime);
                    toSendMessage = timeDiff.TotalSeconds.ToString() + "#" + toSendMessage;
                    // Gives "SQ^seconds#list". For example, last SN 7, 12.5 seconds since
                    // disconnection and events a:hi, b:yo yield "7^12.5#a&hi|b&yo|".
                    toSendMessage = initialSQ + "^" + toSendMessage;

                    Command cmdToServer = new Command(CommandType.Message, DISCOFramework.Instance.ServerIP, toSendMessage);
                    cmdToServer.SenderName = reConnectedClient.ClientName;
                    cmdToServer.SenderIP = reConnectedClient.IP;
                    cmdToServer.CommandType = CommandType.Message;

                    reConnectedClient.SendCommand(cmdToServer);
                    // Kept so the resend thread repeats the identical text.
                    reConnectedClient.ReconnectionMessage = cmdToServer.MetaData;
                    reConnectedClient.ReconnectionAck = true;

                    CheckingForAck = new Thread(new ParameterizedThreadStart(SendMessageAgain));
                    CheckingForAck.IsBackground = true;
                    CheckingForAck.Start(reConnectedClient);

                    //Clearing event queue except in case of latecomer
                    if (cm.SenderName != "latecomer")
                    {
                        // For a latecomer the stored events remain in place.
                        info.EventList.Clear();
                        info.Disconnected = false;
                    }

                }
            }
            catch (Exception e)
            {
                // Exceptions inside the try, such as no manager found for the sender, are only
                // logged.
                Console.WriteLine("Exception in Reconnection Manager: "+e.Message);
            }
        }

        private void SendMessageAgain(Object obj)
        {
            ClientManager cm = (ClientManager)obj;
            int ReconnectedMessageSentCount = 0;
            while(true)
            {
                // Sleeps before checking, so with no ack the resends go out at about 30, 60 and 90
                // seconds, and the 120-second check exits once the count reaches 3.
                Thread.Sleep(30000);
                if (cm.ReconnectionAck == false||ReconnectedMessageSentCount >= 3)
                    break;
                Command cmdToServer = new Command(CommandType.Message, DISCOFramework.Instance.ServerIP, cm.ReconnectionMessage);
                cmdToServer.SenderName = cm.ClientName;
                cmdToServer.SenderIP = cm.IP;
                cmdToServer.CommandType = CommandType.Message;
                cm.SendCommand(cmdToServer);
                ReconnectedMessageSentCount++;
            }
        }
    }
}
