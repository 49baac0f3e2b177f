using System;
using System.Collections.Generic;
using DiscoFramework;

namespace CompactorPlugins
{
    /// <summary>
    /// One cell of the heat-map grid with its bounds and a running hit count.
    /// </summary>
    public class HeatMapDataUnit
    {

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
            foreach (HeatMapDataUnit unit in HeatMapRegions[pn])
            {
                int xMin = unit.X;
                int xMax = unit.X + unit.Width;
                int yMin = unit.Y;
                int yMax = unit.Y + unit.Height;

                // Bounds are exclusive, so a point exactly on a cell edge or at 0 is not counted
                // in any cell.
                if (x > xMin && x < xMax && y > yMin && y < yMax)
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
}
