using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DiscoFramework;
using Xunit;

/// <summary>
/// The library option LateComerAccomodated, set before InitializeDISCO: this test process runs a
/// server of its own, since the option must be set before the event queue is first made.
/// </summary>
public class LateComerTests
{
    [Fact]
    public void A_newly_joining_client_gets_the_shared_backlog()
    {
        int port = Wait.FreePort();
        DISCOFramework.Instance.WithMessageStoring = true;
        DISCOFramework.Instance.LateComerAccomodated = true;
        // Started away from the test's synchronization context, which would wait for the
        // listening worker to end.
        Thread start = new Thread(() => DISCOFramework.Instance.InitializeDISCO(IPAddress.Parse("127.0.0.1"), port));
        start.Start();
        start.Join();

        using (Peer ann = new Peer("ann", port))
        {
            ann.Login();
            Assert.True(Wait.Until(() => ClientManagerList.Instance.getClientManagerList().ToArray().Any(c => c.ClientName == "ann")));
            string first = Peer.Meta("DrawingSketch", 1, 1, 5, 5);
            string second = Peer.Meta("DrawingSketch", 5, 5, 9, 9);
            ann.Send(CommandType.Message, first);
            ann.Send(CommandType.Message, second);
            ReceiverInfo backlog = EventQueue.Instance.GetStoredEvents()["latecomer"];
            Assert.True(Wait.Until(() => backlog.EventList.Count == 2));

            using (Peer bob = new Peer("bob", port))
            {
                bob.Login();
                Command missed = bob.WaitFor(CommandType.Message);
                Assert.NotNull(missed);
                Assert.Matches("^2\\^[0-9.,]+#" + Regex.Escape("ann&" + first + "|ann&" + second + "|") + "$", missed.MetaData);
                Assert.Equal(2, backlog.EventList.Count);
                Assert.Empty(ann.Received(CommandType.Message));
            }
        }
    }
}
