/*
 * Holds one object of the use-case editor summary: its current position in X and Y, an earlier
 * position in oldX and oldY, its kind and an optional string.
 */
namespace CompactorPlugins
{
    /// <summary>
    /// The kinds of object the use-case editor summary tells apart.
    /// </summary>
    public enum MessageType { None, WriteText, Highlight }

    public class DrawingObject
    {
        public int X; 
        public int Y;
        public bool alreadyDrawn; 
        public MessageType DrawingObjectType; 
        public int ID;
        public string ClientName;
        public int pageNumber;
        public string ObjectName;
        public string drawingString;
        public int oldX; 
        public int oldY;

        public DrawingObject(int x, int y, MessageType objType)
        {
            X = x;
            Y = y;
            DrawingObjectType = objType;
            alreadyDrawn = false;
            // The text "null" marks "no string"; the summary writer leaves out the string of a
            // moving symbol only when it equals this text.
            drawingString = "null"; 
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
}
