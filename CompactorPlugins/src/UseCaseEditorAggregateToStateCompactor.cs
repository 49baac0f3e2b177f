/*
 * Folds a batch of use-case editor messages, each of the form "tag:fields", into one SummaryState
 * event that lists every text, highlight and moved symbol. Each call clears the object list and
 * replays the batch in order, so a SummaryState from an earlier pass seeds the list and newer
 * messages apply on top of it. Objects are found by their current X and Y through IsIntheList,
 * which sets the shared index field that the select, drop and highlight branches then write
 * through. The output uses the same "+"-terminated "kind-fields" pieces that the SummaryState
 * branch parses, so a summary can be fed back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoFramework;

namespace CompactorPlugins
{
    public class UseCaseEditorAggregateToStateCompactor : AggregateToStateCompactor
    {
        /// <summary>
        /// Holds only the objects of the current call, and their insertion order is the order in
        /// which the pieces are written out.
        /// </summary>
        private List<DrawingObject> DrawingObjectList;
        /// <summary>
        /// Set by IsIntheList and by each add, and reset with the list on each call, so a drop
        /// that comes before anything of its call is indexed adds a symbol.
        /// </summary>
        private int index = -1;

        public UseCaseEditorAggregateToStateCompactor()
        {
            this.Events = EventQueue.Instance;
            DrawingObjectList = new List<DrawingObject>();
        }

        public override Event AggregateToState(List<Event> events)
        {
            bool isInList = false; 
            // The list is rebuilt on each call from the events passed in, among them the
            // SummaryState of an earlier pass.
            DrawingObjectList.Clear();
            index = -1;
            
            // Only the first SelectMovingSymbols after the start or after a drop is read. Later
            // selects fall through every branch and are ignored until the next DropMovingSymbols.
            bool isFirstMovingMessage = true;

            foreach (Event ev in events)
            {
                // Only the first two colon parts are read, so a colon inside a text cuts the text
                // there.
                string[] mesageSplitArray = ev.Message.Split(new char[]{':'});
                if (mesageSplitArray.Length < 2)
                    continue;
                int X;
                int Y;
                DrawingObject newDrawingObject;
                string[] movingSymbolStringArray; 
                

                // Tags are matched with Contains and the first matching branch wins, so the order
                // of these branches decides which handler a tag gets.
                if (mesageSplitArray[0].Contains("remoteTextMessage"))
                {
                    // 0: remoteTextMessage:
                    // 1: String
                    string[] textFields = mesageSplitArray[1].Split(new char[] { ',' });
                    // Example: "remoteTextMessage:Hello,10,20" gives the text "Hello" at X=10,
                    // Y=20. A comma inside the text shifts the coordinate fields, and a message
                    // that fails to parse is skipped whole.
                    if (!TryGetInt(textFields, 1, out X) || !TryGetInt(textFields, 2, out Y))
                        continue;

                    // The match uses the new position, so a text sent to a point that already
                    // holds an object replaces that object's string.
                    isInList = IsIntheList(X,Y);
                    if (isInList == true) // Wenn es die Position in der Liste gibt
                    {
                        // 0: remoteTextMessage:
                        // 1: String
                        DrawingObjectList[index].drawingString = mesageSplitArray[1].Split(new char[] { ',' })[0];
                        DrawingObjectList[index].X = X;
                        DrawingObjectList[index].Y = Y;
                           
                    }
                    else if(isInList == false) // Wenn es die Position nicht in der Liste gibt
                    {
                        // 0: remoteTextMessage:
                        // 1: String,x,y
                        DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[1]), int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[2]), MessageType.WriteText));
                        // A new text starts with its old position equal to its current one, and
                        // this add leaves index as it was.
                        newDrawingObject.oldX = X;
                        newDrawingObject.oldY = Y;
                        // 0: remoteTextMessage:
                        // 1: String
                        newDrawingObject.drawingString = mesageSplitArray[1].Split(new char[] { ',' })[0]; 
                    }

                }

                // Move Section
                else if (mesageSplitArray[0].Contains("SelectMovingSymbols") && isFirstMovingMessage)
                {
                    // mesageSplitArray:
                    // 0: SelectMovingSymbols:
                    // 1: x, y 
                    // 2: already Drawn string
                    movingSymbolStringArray= mesageSplitArray[1].Split(new char[] { ',' });
                    // The fields are "x,y", with an optional already drawn string as a third
                    // field.
                    if (!TryGetInt(movingSymbolStringArray, 0, out X) || !TryGetInt(movingSymbolStringArray, 1, out Y))
                        continue;
                    isInList = IsIntheList(X,Y);
                    isFirstMovingMessage = false;
                    if(isInList == false)
                    {
                        // mesageSplitArray:
                        // 0: SelectMovingSymbols:
                        // 1: x, y 
                        // 2: already Drawn string
                        DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[0]), int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[1]), MessageType.None));
                        newDrawingObject.oldX = X;
                        newDrawingObject.oldY = Y;
                        newDrawingObject.X = X;
                        newDrawingObject.Y = Y;
                        // The string is kept only when exactly three fields arrive, so a string
                        // containing a comma is dropped and drawingString stays "null".
                        if(movingSymbolStringArray.Length == 3)
                        {
                            newDrawingObject.drawingString = movingSymbolStringArray[2];
                        }
                        
                        index = DrawingObjectList.Count - 1;

                    }
                    else if (isInList == true && DrawingObjectList[index].DrawingObjectType == MessageType.WriteText)
                    {
                        // mesageSplitArray:
                        // 0: SelectMovingSymbols:
                        // 1: x, y 
                        // 2: already Drawn string
                        DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[0]), int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[1]), MessageType.None));
                        // When the point holds a text, a separate moving object is added there, so
                        // the text keeps its own entry and position while the new object is moved.
                        newDrawingObject.oldX = X; // x und y sind die Werte von der kommenden Nachricht, wenn es aber nicht in der Liste ist hat es diese Werte noch nicht
                        newDrawingObject.oldY = Y;
                        newDrawingObject.X = X;
                        newDrawingObject.Y = Y;
                        if (movingSymbolStringArray.Length == 3)
                        {
                            newDrawingObject.drawingString = movingSymbolStringArray[2];
                        }
                        index = DrawingObjectList.Count - 1;
                    }
                    else
                    {
                        // A moving symbol or highlight at the point is only indexed here; X and Y
                        // get the same values again, and the following drop does the move.
                        DrawingObjectList[index].X = X;
                        DrawingObjectList[index].Y = Y;
                    }
                     
                }
                else if (mesageSplitArray[0].Contains("DropMovingSymbols"))
                {
                    // This is reset before parsing, so even a malformed drop ends the current move
                    // and lets the next select be read.
                    isFirstMovingMessage = true;
                    string[] dropFields = mesageSplitArray[1].Split(new char[] { ',' });
                    if (!TryGetInt(dropFields, 0, out X) || !TryGetInt(dropFields, 1, out Y))
                        continue;
                    // Example: select "5,5" adds an object at (5,5) with old position (5,5); drop
                    // "30,40" then sets X=30, Y=40, and the summary writes
                    // "MovingSymbols-5,5,30,40+".
                    if (index >= 0 && index < DrawingObjectList.Count)
                    {
                        DrawingObjectList[index].X = X;
                        DrawingObjectList[index].Y = Y;
                    }
                    else
                    {
                              // With nothing indexed yet in this call (SummaryState pieces and
                              // text adds do not set index), a new object is placed at the drop
                              // point with equal old and current positions.
                              DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[0]), int.Parse(mesageSplitArray[1].Split(new char[] { ',' })[1]), MessageType.None));
                              newDrawingObject.oldX = X; // x und y sind die Werte von der kommenden Nachricht, wenn es aber nicht in der Liste ist hat es diese Werte noch nicht
                              newDrawingObject.oldY = Y;
                              newDrawingObject.X = X;
                              newDrawingObject.Y = Y;
                              index = DrawingObjectList.Count - 1;

                    }
                    
                }

                else if (mesageSplitArray[0].Contains("Highlight"))
                {
                    //0: Hightlight:
                    //1: x ,y, oldX, oldY
                    string[] highlightFields = mesageSplitArray[1].Split(new char[] { ',' });
                    int oldX;
                    int oldY;
                    // Example: "Highlight:1,2,3,4" gives X=1, Y=2, oldX=3, oldY=4. All four fields
                    // must parse, or the message is skipped.
                    if (!TryGetInt(highlightFields, 0, out X) || !TryGetInt(highlightFields, 1, out Y)
                        || !TryGetInt(highlightFields, 2, out oldX) || !TryGetInt(highlightFields, 3, out oldY))
                        continue;
                    isInList = IsIntheList(X,Y);

                    // A highlight is matched by its new point. A match of any kind, a text
                    // included, gets its positions overwritten instead of a new highlight being
                    // added.
                    if (isInList == false)
                    {
                        // 0: Hightlight:
                        // 1: x ,y, oldX, oldY 
                        DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(mesageSplitArray[1].Split(new char[] {',' })[0]), int.Parse(mesageSplitArray[1].Split(new char[] {',' })[1]), MessageType.Highlight));
                        newDrawingObject.X = X;
                        newDrawingObject.Y = Y;
                        newDrawingObject.oldX = oldX;
                        newDrawingObject.oldY = oldY;
                        index = DrawingObjectList.Count - 1;
                    }
                    else
                    {
                        // 0: Hightlight:
                        // 1: x ,y, oldX, oldY
                        DrawingObjectList[index].X = X;
                        DrawingObjectList[index].Y = Y;
                        DrawingObjectList[index].oldX = oldX;
                        DrawingObjectList[index].oldY = oldY;
                        
                    }
                }
                // The summary of an earlier pass is read back in the layout written below, so the
                // newer events of this batch apply on top of it.
                else if (mesageSplitArray[0].Contains("SummaryState"))
                {
                    // RemoveEmptyEntries drops the empty piece after the trailing "+".
                    foreach (string piece in mesageSplitArray[1].Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // 0: remoteTextMessage, Highlight or MovingSymbols
                        // 1: its fields
                        string[] pieceSplitArray = piece.Split(new char[] { '-' }, 2);
                        // Splitting at the first "-" only keeps any later "-", such as a minus
                        // sign, in the fields. Nothing guards this parsing, so a piece without "-"
                        // or with a bad number throws out of AggregateToState.
                        string[] fields = pieceSplitArray[1].Split(new char[] { ',' });
                        // Example: "remoteTextMessage-Hi,1,2,3,4" restores the text "Hi" at (3,4)
                        // with old position (1,2).
                        if (pieceSplitArray[0] == "remoteTextMessage")
                        {
                            // String, oldX, oldY, x, y
                            DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(fields[3]), int.Parse(fields[4]), MessageType.WriteText));
                            newDrawingObject.drawingString = fields[0];
                            newDrawingObject.oldX = int.Parse(fields[1]);
                            newDrawingObject.oldY = int.Parse(fields[2]);
                        }
                        else if (pieceSplitArray[0] == "Highlight")
                        {
                            // x, y, oldX, oldY
                            DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(fields[0]), int.Parse(fields[1]), MessageType.Highlight));
                            newDrawingObject.oldX = int.Parse(fields[2]);
                            newDrawingObject.oldY = int.Parse(fields[3]);
                        }
                        else
                        {
                            // oldX, oldY, x, y and the already drawn string, if any
                            DrawingObjectList.Add(newDrawingObject = new DrawingObject(int.Parse(fields[2]), int.Parse(fields[3]), MessageType.None));
                            newDrawingObject.oldX = int.Parse(fields[0]);
                            newDrawingObject.oldY = int.Parse(fields[1]);
                            // With four fields the string stays "null", so writing the object back
                            // gives the four-field piece again.
                            if (fields.Length == 5)
                                newDrawingObject.drawingString = fields[4];
                        }
                    }
                }
            }

            Event summaryEvent = new Event(); 
            string discoEventCode = "SummaryState:";

            // Schaffe den langen String
            foreach(DrawingObject DO in DrawingObjectList)
            {
                // The text layout is text, oldX, oldY, X, Y, and it reads back whole only when the
                // text holds no comma, plus sign or colon.
                if(DO.DrawingObjectType == MessageType.WriteText) // remoteTextMessage,string,oldX,oldY,x,y + ist am ende von jedem organisator
                {
                    discoEventCode += "remoteTextMessage-" + DO.drawingString + ","+ DO.oldX + "," + DO.oldY + "," +DO.X + "," + DO.Y + "+";
                }
                else if(DO.DrawingObjectType == MessageType.Highlight) // Hightlight X,Y,oldX,oldY
                {
                    // Highlights write the current point first, the reverse of the text and moving
                    // layouts.
                    discoEventCode += "Highlight-" + DO.X + "," + DO.Y + "," + DO.oldX + "," + DO.oldY + "+"; 
                }
                else if (DO.drawingString == "null")
                {
                    // A moving symbol whose string is "null" is written with four fields, which
                    // the reader tells apart from the five-field form.
                    discoEventCode += "MovingSymbols-" + DO.oldX + "," + DO.oldY + "," + DO.X + "," + DO.Y + "+";
                }
                else
                {
                    discoEventCode += "MovingSymbols-" + DO.oldX + "," + DO.oldY + "," + DO.X + "," + DO.Y + "," + DO.drawingString + "+";
                }
            }
            // create discoEvent
            summaryEvent.Message = discoEventCode;
            // Sender and sequence data come from the last event; an empty list throws here,
            // because nothing in this method catches.
            summaryEvent.SenderIP = events[events.Count - 1].SenderIP;
            summaryEvent.SenderName = events[events.Count - 1].SenderName;
            summaryEvent.EventReceivedTime = events[events.Count - 1].EventReceivedTime;
            summaryEvent.SequenceNumber = events[events.Count - 1].SequenceNumber;

            return summaryEvent;    
        }

        // isInList ?, wenn es in der Lsite vorkommt wir der index gesetzt, sonst nicht
        private bool IsIntheList(int x, int y)
        {
            // Objects are compared by their current X and Y only, whatever their kind, and the
            // first one in list order wins.
            foreach(DrawingObject DO in DrawingObjectList)
            {
                if(DO.X == x && DO.Y == y)
                {
                    // IndexOf finds this same object again because DrawingObject does not override
                    // Equals, so reference equality applies.
                    index = DrawingObjectList.IndexOf(DO);
                    return true; 
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false, with value 0, when the position is past the end or the field is not an
        /// integer. The branches use it to skip a whole message before changing anything, which
        /// also means the int.Parse calls on the same fields further down cannot fail.
        /// </summary>
        private static bool TryGetInt(string[] fields, int position, out int value)
        {
            value = 0;
            return position < fields.Length && int.TryParse(fields[position], out value);
        }
    }
}
