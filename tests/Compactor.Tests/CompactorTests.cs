/*
 * Tests each compactor by filling receiver queues in the EventQueue singleton, running Compact one
 * or more times and comparing the lists afterwards. Receiver hands back the live EventList, so
 * every assertion sees the compactor's changes in place. Ev gives every event a fresh sequence
 * number and a received time relative to now, so ages and order in each test are fixed by the
 * order of its calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using CompactorPlugins;
using DiscoFramework;
using Xunit;

/// <summary>
/// Each compactor on the server's event queue, called as the server's timer calls it.
/// </summary>
public class CompactorTests
{
    private int _sequenceNumber;

    public CompactorTests()
    {
        // xUnit builds a new instance for each test, so every test starts with an empty singleton
        // queue and with sequence numbers from 1.
        EventQueue.Instance.GetStoredEvents().Clear();
    }

    /// <summary>
    /// secondsAgo backdates the time passed to Event; for example Ev(m, 90) is ninety seconds old.
    /// </summary>
    private Event Ev(string message, double secondsAgo = 0, string sender = "ann")
    {
        Event e = new Event(message, ++_sequenceNumber, DateTime.Now.AddSeconds(-secondsAgo));
        e.SenderName = sender;
        e.SenderIP = IPAddress.Loopback;
        return e;
    }

    /// <summary>
    /// absent sets Disconnected, which the awareness and heat-map compactors use to tell absent
    /// receivers from connected ones.
    /// </summary>
    private static List<Event> Receiver(string name, bool absent, params Event[] events)
    {
        ReceiverInfo info = new ReceiverInfo();
        info.Disconnected = absent;
        info.EventList.AddRange(events);
        EventQueue.Instance.GetStoredEvents().Add(name, info);
        return info.EventList;
    }

    [Fact]
    public void AgedDataTruncation_drops_the_aged_events_of_its_message_type()
    {
        Event agedPointer = Ev(Peer.Meta("TelepointerAwareness", 1, 1), 90);
        Event agedStroke = Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2), 90);
        Event freshPointer = Ev(Peer.Meta("TelepointerAwareness", 2, 2), 10);
        List<Event> queue = Receiver("bob", true, agedPointer, agedStroke, freshPointer);
        List<Event> allAged = Receiver("cid", true, Ev(Peer.Meta("TelepointerAwareness", 3, 3), 90), Ev(Peer.Meta("TelepointerAwareness", 4, 4), 80), Ev(Peer.Meta("TelepointerAwareness", 5, 5), 70));

        // The pointers aged 70 to 90 s are dropped and the one aged 10 s is kept, matching the 60
        // passed first; the stroke survives despite its age because its type differs.
        new AgedDataTruncation(60, "Telepointer", 0, 120).Compact();

        Assert.Equal(new[] { agedStroke, freshPointer }, queue);
        Assert.Empty(allAged);
    }

    [Fact]
    public void AllButLatestDataTruncation_keeps_the_latest_events_only()
    {
        Event[] events = Enumerable.Range(0, 5).Select(i => Ev("Chat:" + i)).ToArray();
        List<Event> queue = Receiver("bob", true, events);

        new AllButLatestDataTruncation(3, 0, 100).Compact();

        // Five events with three kept leaves the last three, indices 2 to 4.
        Assert.Equal(events.Skip(2), queue);
    }

    [Fact]
    public void RandomDataTruncation_takes_one_event_out_of_each_quarter_past_a_queue_too_short_to_split()
    {
        // The sender's own queue, empty and sorted first, as on the server.
        Receiver("alice", false);
        Event[] events = Enumerable.Range(0, 20).Select(i => Ev("Chat:" + i)).ToArray();
        List<Event> queue = Receiver("bob", true, events);

        // 20 events split into quarters of 5; taking one from each quarter leaves 16.
        new RandomDataTruncation(0, 100).Compact();

        Assert.Equal(16, queue.Count);
        // Survivors must keep their original order.
        Assert.Equal(events.Where(queue.Contains), queue);
    }

    [Fact]
    public void AwarenessDataTruncation_drops_awareness_for_absent_receivers_only()
    {
        Event stroke = Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2));
        List<Event> absent = Receiver("bob", true, Ev(Peer.Meta("TelepointerAwareness", 1, 1)), stroke, Ev("typing awareness"));
        Event present = Ev(Peer.Meta("TelepointerAwareness", 1, 1));
        List<Event> connected = Receiver("cid", false, present);

        new AwarenessDataTruncation(0, 100).Compact();

        // Both the telepointer and the "typing awareness" events go, leaving only the stroke.
        Assert.Equal(new[] { stroke }, absent);
        Assert.Equal(new[] { present }, connected);
    }

    [Fact]
    public void CharsChunkingCompactor_rebuilds_the_typed_text_up_to_the_return_key()
    {
        Event stroke = Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2));
        List<Event> queue = Receiver("bob", true,
            Ev(Peer.Meta("KeyAwareness", "h", 0)), Ev(Peer.Meta("KeyAwareness", "e", 1)), Ev(Peer.Meta("KeyAwareness", "y", 2)),
            Ev(Peer.Meta("backspaceAwareness", "", 2)), stroke, Ev(Peer.Meta("KeyAwareness", "a", 2)), Ev(Peer.Meta("KeyAwareness", "\r", 3)));

        new CharsChunkingCompactor(0, 100).Compact();

        // h, e and y are typed, the backspace removes y, then a and the return key follow:
        // "hea\r". The stroke between them stays first, and the chunk is appended after it.
        Assert.Equal(2, queue.Count);
        Assert.Same(stroke, queue[0]);
        ApplicationEvent chunk = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(queue[1].Message, false);
        Assert.Equal("ChunkedMessage", chunk.MessageTypeTag);
        Assert.Equal("hea\r", chunk.Data1);
    }

    [Fact]
    public void ChatFrequencyCompactor_leaves_one_summary_of_each_senders_chat_activity()
    {
        List<Event> queue = Receiver("bob", true,
            Ev(Peer.Meta("TransactionalMessage", "hi")), Ev(Peer.Meta("TransactionalMessage", "so")), Ev(Peer.Meta("TransactionalMessage", "ok")),
            Ev(Peer.Meta("TransactionalMessage", "yo"), 0, "dan"), Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2), 0, "eve"));

        new ChatFrequencyCompactor().Compact();

        // ann's three chats read Medium and dan's one reads Low, joined by '+'; the expected queue
        // holds this one summary only.
        Assert.Equal(new[] { "ChatFrequency:ann-Medium+dan-Low" }, queue.Select(e => e.Message));
    }

    [Fact]
    public void UseCaseEditorAggregateToStateCompactor_folds_the_editor_changes_into_one_summary_that_the_next_pass_builds_on()
    {
        UseCaseEditorAggregateToStateCompactor compactor = new UseCaseEditorAggregateToStateCompactor();
        List<Event> queue = Receiver("bob", true,
            Ev("remoteTextMessage:hello,10,20"), Ev("Chat:hi"), Ev("SelectMovingSymbols:5,5,box"), Ev("DropMovingSymbols:50,60"), Ev("Highlight:1,2,3,4"));

        compactor.Compact();
        // Chat stays in place; the text gains its position a second time, and the select at 5,5
        // with the drop at 50,60 fold into one moving symbol.
        Assert.Equal(new[] { "Chat:hi", "SummaryState:remoteTextMessage-hello,10,20,10,20+MovingSymbols-5,5,50,60,box+Highlight-1,2,3,4+" },
            queue.Select(e => e.Message));
        // A drop that opens this pass adds a symbol at the drop point.
        queue.AddRange(new[] { Ev("DropMovingSymbols:70,80"), Ev("Highlight:30,40,10,20"), Ev("remoteTextMessage:world,10,20") });
        compactor.Compact();

        // The second pass rebuilds the prior summary: the new text replaces the old one, and the
        // new entries are appended after the existing ones.
        Assert.Equal(new[] { "Chat:hi", "SummaryState:remoteTextMessage-world,10,20,10,20+MovingSymbols-5,5,50,60,box+Highlight-1,2,3,4+MovingSymbols-70,80,70,80+Highlight-30,40,10,20+" },
            queue.Select(e => e.Message));
    }

    [Fact]
    public void AggregateToStateCompactor_puts_back_the_events_of_a_batch_it_cannot_fold()
    {
        UseCaseEditorAggregateToStateCompactor compactor = new UseCaseEditorAggregateToStateCompactor();
        List<Event> queue = Receiver("bob", true, Ev("remoteTextMessage:1+1,10,20"));
        compactor.Compact();
        Event summary = Assert.Single(queue);

        // The '+' in the text breaks the summary's layout, so reading it back throws.
        queue.Add(Ev("Chat:hi"));
        compactor.Compact();

        // The failed batch is put back unchanged: the first summary, then the chat after it.
        Assert.Equal(new[] { summary.Message, "Chat:hi" }, queue.Select(e => e.Message));
    }

    [Fact]
    public void BitMapCompactor_draws_the_strokes_into_one_state_image_that_later_strokes_replace()
    {
        BitMapCompactor compactor = new BitMapCompactor(100, 100, 0, 100);
        List<Event> queue = Receiver("bob", true, Ev(Peer.Meta("DrawingSketch", 10, 50, 90, 50)), Ev("Chat:hi"));

        compactor.Compact();
        queue.Add(Ev(Peer.Meta("DrawingSketch", 50, 10, 50, 40)));
        // Compacting again with only a vertical stroke must reuse the first pass's image rather
        // than start blank.
        compactor.Compact();

        Assert.Equal("Chat:hi", queue[0].Message);
        Assert.Equal(2, queue.Count);
        string[] state = queue[1].Message.Split(',');
        Assert.Equal("AggregateToState", state[0]);
        using (Bitmap image = new Bitmap(new MemoryStream(Convert.FromBase64String(state[2]))))
        {
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(30, 50).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(50, 20).ToArgb());
            // (30,50) lies on the horizontal stroke y 50, x 10 to 90, and (50,20) on the vertical
            // one x 50, y 10 to 40; (20,20) lies on neither.
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(20, 20).ToArgb());
        }
    }

    [Fact]
    public void TelepointerAggregatingCompactor_folds_each_windows_pointers_into_the_last_position()
    {
        Event[] first = { Ev(Peer.Meta("TelepointerAwareness", 1, 1), 60), Ev(Peer.Meta("TelepointerAwareness", 2, 2), 60) };
        Event stroke = Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2), 60);
        Event lastOfFirst = Ev(Peer.Meta("TelepointerAwareness", 3, 3), 60);
        Event[] second = { Ev(Peer.Meta("TelepointerAwareness", 4, 4), 50), Ev(Peer.Meta("TelepointerAwareness", 5, 5), 50), Ev(Peer.Meta("TelepointerAwareness", 6, 6), 50) };
        Event lone = Ev(Peer.Meta("TelepointerAwareness", 7, 7), 30);
        List<Event> queue = Receiver("bob", true, first.Concat(new[] { stroke, lastOfFirst }).Concat(second).Concat(new[] { lone }).ToArray());
        // 5.5 s apart from a whole second: two windows of 5 s, however the times are stored.
        Event early = Ev(Peer.Meta("TelepointerAwareness", 8, 8));
        early.EventReceivedTime = DateTime.Today;
        Event late = Ev(Peer.Meta("TelepointerAwareness", 9, 9));
        late.EventReceivedTime = DateTime.Today.AddSeconds(5.5);
        List<Event> apart = Receiver("cid", true, early, late);

        new TelepointerAggregatingCompactor(5, 121, 600).Compact();

        // The first window's pointers (1,1), (2,2) and (3,3), all 60 s old, fold into one that
        // holds (3,3) and comes before the stroke. The 50 s window folds into (6,6), and the lone
        // 30 s pointer stays.
        Assert.Equal(new[] { lastOfFirst.Message, stroke.Message, second[2].Message, lone.Message }, queue.Select(e => e.Message));
        Assert.Equal(first[0].SequenceNumber, queue[0].SequenceNumber);
        Assert.Equal(second[0].SequenceNumber, queue[2].SequenceNumber);
        // A one-event window is kept as the same object rather than rebuilt.
        Assert.Same(lone, queue[3]);
        Assert.Equal(new[] { early, late }, apart);
    }

    [Fact]
    public void HeatMap_counts_the_pointers_of_absent_receivers_into_one_heat_map_event_over_the_passes()
    {
        // The heat map must hold in each 50-pixel cell the number of pointers counted there over
        // both passes.
        HeatMap compactor = new HeatMap(100, 100, 2, 601, 432000);
        Event stroke = Ev(Peer.Meta("DrawingSketch", 1, 1, 2, 2));
        List<Event> queue = Receiver("bob", true,
            Ev(Peer.Meta("TelepointerAwareness", 10, 10)), stroke, Ev(Peer.Meta("TelepointerAwareness", 20, 20)), Ev(Peer.Meta("TelepointerAwareness", 60, 70, 1)));
        Event present = Ev(Peer.Meta("TelepointerAwareness", 10, 10));
        List<Event> connected = Receiver("cid", false, present);

        compactor.Compact();
        queue.Add(Ev(Peer.Meta("TelepointerAwareness", 30, 40)));
        compactor.Compact();

        // (10,10), (20,20) and (30,40), the last added in the second pass, fall into the cell at
        // 0,0 for a count of 3; (60,70) falls into the cell at 50,50 for 1. The stroke stays
        // first.
        Assert.Equal(new[] { stroke.Message, "HeatMap:0-0-0-50-50-3-Low+1-50-50-50-50-1-Low+" }, queue.Select(e => e.Message));
        // The connected receiver's pointer is left untouched.
        Assert.Equal(new[] { present }, connected);
    }
}
