/*
 * Builds per-page grids of hit counts from telepointer positions and folds them into summary
 * events. HeatMap.Compact keeps one HeatMapData per receiver key. For each disconnected receiver
 * it parses x, y and an optional page from each telepointer event, passes them to AddToHeatMap and
 * removes the event. HeatMapData lays out a page's cells through CreateHeatMap on first use and
 * increments the cell that contains the point. The receiver's earlier "HeatMap:" event is replaced
 * by one built from all non-empty cells.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DiscoFramework;
using TelepointerApplication;

namespace CompactorPlugins
{
    /// <summary>
    /// One cell of the heat-map grid with its bounds and a running hit count.
    /// </summary>
    public class HeatMapDataUnit
    {

        /// <summary>
        /// Top-left corner of the cell; the cell covers X up to but not including X+Width, and Y up
        /// to but not including Y+Height.
        /// </summary>
        public int X;
        public int Y;
        public int Height; 
        public int Width;
        public int Count;

        public ActivityLevelEnum ActivityLevel;

        public HeatMapDataUnit()
        {
            Count = 0;
            X = 0;
            Y = 0;
            ActivityLevel = ActivityLevelEnum.Zero;
        }
    }

    /// <summary>
    /// Heat-map grids keyed by page number; each page holds HeatMapDivision x HeatMapDivision
    /// cells.
    /// </summary>
    public class HeatMapData
    {
        /// <summary>
        /// Maps a page number to that page's cells, stored row by row from the top left; the
        /// SortedList makes the summary list pages in ascending order.
        /// </summary>
        public SortedList<int, List<HeatMapDataUnit>> HeatMapRegions;

        private int _regionWidth;
        public int RegionWidth
        {
            get { return _regionWidth; }
            set { _regionWidth = value; }
        }

        private int _regionHeight;
        public int RegionHeight
        {
            get { return _regionHeight; }
            set { _regionHeight = value; }
        }


        private int _heatMapDivision;
        public int HeatMapDivision
        {
            get { return _heatMapDivision; }
            set { _heatMapDivision = value; }
        }

        public HeatMapData()
        {
            HeatMapRegions = new SortedList<int, List<HeatMapDataUnit>>();
        }

        /// <summary>
        /// Appends to the page's cell list, creating the list for a new page; cells stay in the
        /// order of the Add calls.
        /// </summary>
        public void Add(int key, HeatMapDataUnit unit)
        {
            if (HeatMapRegions.ContainsKey(key))
                HeatMapRegions[key].Add(unit);
            else
            {
                List<HeatMapDataUnit> list = new List<HeatMapDataUnit>();
                list.Add(unit);
                HeatMapRegions.Add(key, list);
            }
        }

        /// <summary>
        /// Builds the grid row by row; with RegionWidth 1000 and HeatMapDivision 4 each cell is 250
        /// wide. HeatMapDivision must be non-zero, and integer division drops leftover pixels at
        /// the right and bottom.
        /// </summary>
        public void CreateHeatMap(int pNumber)
        {
            int tempX = 0;
            int tempY = 0;
            // Example: RegionHeight 800, RegionWidth 1000 and HeatMapDivision 4 give cells 200
            // high and 250 wide, so the last row starts at Y 600 and the last column at X 750.
            int heatUnitHeight = RegionHeight / HeatMapDivision;
            int heatUnitWidth = RegionWidth / HeatMapDivision;
            int matrixHeight = 1;
            int matrixWidth;
           
            while (matrixHeight <= HeatMapDivision)
            {
                matrixWidth = 1;
                while (matrixWidth <= HeatMapDivision)
                {
                    HeatMapDataUnit newUnit = new HeatMapDataUnit();
                        
                    newUnit.X = tempX;
                    newUnit.Y = tempY;
                    newUnit.Height = heatUnitHeight;
                    newUnit.Width = heatUnitWidth;
                    this.Add(pNumber, newUnit);         
                        
                    // Cells in a row step right by one width; after each row X returns to 0 and Y
                    // moves down one height, so a positive division gives division squared cells.
                    tempX = tempX + heatUnitWidth;
                    matrixWidth++;
                }
                tempX = 0;
                tempY = tempY + heatUnitHeight;
                matrixHeight++;    
            }
        }

        public void AddToHeatMap(int x, int y, int pn)
        {
            int upperLimitLevel = 30;
            int mediumLimitLevel = 20;
            int lowLimitLevel = 5;
            int zeroLimitLevel = 1;

            // A page's grid is created on first use, so RegionWidth, RegionHeight and
            // HeatMapDivision must be set before any point is added.
            if (!HeatMapRegions.ContainsKey(pn))
                CreateHeatMap(pn);
            // Cells are checked in row order; in the 250 by 200 grid above, point (260, 410) falls
            // in the cell at X 250, Y 400, the tenth in the list. A point outside every cell, such
            // as a negative one or one in the leftover pixels, is not counted.
            foreach (HeatMapDataUnit unit in HeatMapRegions[pn])
            {
                int xMin = unit.X;
                int xMax = unit.X + unit.Width;
                int yMin = unit.Y;
                int yMax = unit.Y + unit.Height;

                // A cell holds its left and top edges, so a point on an edge or at 0 is counted in
                // exactly one cell.
                if (x >= xMin && x < xMax && y >= yMin && y < yMax)
                {
                    unit.Count += 1;
                    // Levels by count: 1-5 Low, 6-20 Medium, 21-30 High, above 30 Extreme.
                    if (unit.Count > upperLimitLevel)
                        unit.ActivityLevel = ActivityLevelEnum.Extreme;
                    else if (unit.Count <= upperLimitLevel && unit.Count > mediumLimitLevel)
                        unit.ActivityLevel = ActivityLevelEnum.High;
                    else if (unit.Count <= mediumLimitLevel && unit.Count > lowLimitLevel)
                        unit.ActivityLevel = ActivityLevelEnum.Medium;
                    else if (unit.Count <= lowLimitLevel && unit.Count >= zeroLimitLevel)
                        unit.ActivityLevel = ActivityLevelEnum.Low;
                    else
                        unit.ActivityLevel = ActivityLevelEnum.Zero;

                    // Only the first matching cell is counted.
                    break;
                }
            }
        }
    }
    /// <summary>
    /// For each absent receiver, counts the telepointer positions queued for it into a heat map
    /// of its own and leaves one "HeatMap:" event in their place, listing every cell hit so far as
    /// "page-x-y-width-height-count-level", joined by '+'. Counts build up over the passes.
    /// </summary>
    public class HeatMap : Compactor
    {
        /// <summary>
        /// Allows one Compact pass at a time; WaitOne is outside the try and Release comes after
        /// the empty catch, so an exception inside the pass still frees it.
        /// </summary>
        private Semaphore semaphor = new Semaphore(1, 1);
        private int _width;
        private int _height;
        private int _division;
        /// <summary>
        /// One heat map per receiver key, created on that key's first disconnected pass and kept
        /// afterwards so its counts accumulate.
        /// </summary>
        private SortedList<string, HeatMapData> _heatMaps = new SortedList<string, HeatMapData>();

        public HeatMap(int width, int height, int division, int startTime, int endTime)
        {
            this.Events = EventQueue.Instance;
            this.Timeline = new TimeLine(startTime, endTime);
            _width = width;
            _height = height;
            _division = division;
        }

        public override void Compact()
        {
            semaphor.WaitOne();
            try
            {
                foreach (KeyValuePair<string, ReceiverInfo> q in Events.GetStoredEvents())
                {
                    // Only receivers flagged Disconnected are compacted; queues of connected
                    // receivers are left as they are.
                    if (!q.Value.Disconnected)
                        continue;
                    if (!_heatMaps.ContainsKey(q.Key))
                    {
                        HeatMapData newHeatMap = new HeatMapData();
                        newHeatMap.RegionWidth = _width;
                        newHeatMap.RegionHeight = _height;
                        newHeatMap.HeatMapDivision = _division;
                        _heatMaps.Add(q.Key, newHeatMap);
                    }
                    HeatMapData heatMap = _heatMaps[q.Key];
                    List<Event> elists = q.Value.EventList;
                    Event previousHeatMapEvent = null;
                    Event lastPointer = null;
                    for (int i = 0; i < elists.Count; ++i)
                    {
                        Event element = elists[i];
                        // An earlier summary is remembered rather than parsed, so it can be
                        // swapped for the new one at the end.
                        if (element.Message.StartsWith("HeatMap:"))
                        {
                            previousHeatMapEvent = element;
                            continue;
                        }
                        // Events that are not pointer events stay in the queue untouched; the test
                        // accepts both capitalisations of the tag.
                        if (!element.Message.Contains("Telepointer") && !element.Message.Contains("telepointer"))
                            continue;
                        ApplicationEvent pointer = DISCOFramework.Instance.FromingApplicationEventDiscoEvent(element.Message, false);
                        int x, y, pageNumber = 0;
                        // Data1 and Data2 must parse as x and y; a null Data3 leaves the page at
                        // 0, while a Data3 that does not parse skips the event, which then stays
                        // in the queue.
                        if (!int.TryParse(pointer.Data1, out x) || !int.TryParse(pointer.Data2, out y)
                            || (pointer.Data3 != null && !int.TryParse(pointer.Data3, out pageNumber)))
                            continue;
                        heatMap.AddToHeatMap(x, y, pageNumber);
                        lastPointer = element;
                        // Each counted pointer is removed, and i steps back so the next element,
                        // which has shifted into this slot, is not skipped.
                        elists.RemoveAt(i);
                        --i;
                    }
                    // If no new pointer was counted, the queue and any earlier summary stay as
                    // they are.
                    if (lastPointer == null)
                        continue;

                    Event heatMapEvent = new Event();
                    heatMapEvent.Message = "HeatMap:";
                    foreach (KeyValuePair<int, List<HeatMapDataUnit>> page in heatMap.HeatMapRegions)
                    {
                        foreach (HeatMapDataUnit unit in page.Value)
                        {
                            // Only cells with hits are listed, each followed by '+', so the
                            // message ends with '+'; the example point above would add
                            // "0-250-400-250-200-1-Low+".
                            if (unit.Count > 0)
                                heatMapEvent.Message += page.Key + "-" + unit.X + "-" + unit.Y + "-" + unit.Width + "-" + unit.Height + "-" + unit.Count + "-" + unit.ActivityLevel + "+";
                        }
                    }
                    // The summary takes its sender and sequence details from the last pointer
                    // counted in this pass.
                    heatMapEvent.SenderName = lastPointer.SenderName;
                    heatMapEvent.SenderIP = lastPointer.SenderIP;
                    heatMapEvent.SequenceNumber = lastPointer.SequenceNumber;
                    heatMapEvent.EventReceivedTime = lastPointer.EventReceivedTime;
                    // Removes the last earlier summary found in the queue; the new summary then
                    // goes at the end.
                    if (previousHeatMapEvent != null)
                        elists.Remove(previousHeatMapEvent);
                    elists.Add(heatMapEvent);
                }
            }
            catch (Exception) { }

            semaphor.Release();
        }
    }
}
