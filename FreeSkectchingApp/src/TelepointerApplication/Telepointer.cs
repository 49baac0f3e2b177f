/*
 * Holds heat-map and telepointer-trace data. HeatMapData groups HeatMapDataUnit regions under
 * integer keys, and TelpointerTraceData groups TelepointerPos points by client name. Both append
 * methods add to the key's existing list or create it on first use, so a list that is present is
 * never empty.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using DiscoFramework;
using Microsoft.VisualBasic;


namespace TelepointerApplication
{
	public class HeatMapDataUnit
	{
		public int X;
		public int Y;
		public int Height;
		public int Width;
		public int Count;
		public ActivityLevelEnum ActivityLevel;

		/// <summary>
		/// Height and Width stay at zero; a new unit starts with no count and activity level Zero.
		/// </summary>
		public HeatMapDataUnit()
		{
			Count = 0;
			X = 0;
			Y = 0;
			ActivityLevel = ActivityLevelEnum.Zero;
		}
	}

	public class HeatMapData
	{
		/// <summary>
		/// Keys are kept in ascending order; several units may share one key.
		/// </summary>
		public SortedList<int, List<HeatMapDataUnit>> HeatMapRegions;

		public HeatMapData()
		{
			this.HeatMapRegions = new SortedList<int, List<HeatMapDataUnit>>();
		}

		public void Add(int key, HeatMapDataUnit unit)
		{
			if (this.HeatMapRegions.ContainsKey(key))
				this.HeatMapRegions[key].Add(unit);
			else
			{
				List<HeatMapDataUnit> list = new List<HeatMapDataUnit>();
				list.Add(unit);
				this.HeatMapRegions.Add(key, list);
			}
		}
	}

	public class TelepointerPos
	{
		public int X;

		public int Y;

		public int PageNumber;

		/// <summary>
		/// Stays false unless the four-argument constructor is used.
		/// </summary>
		public bool Gesture;

		// constructor
		public TelepointerPos(int x, int y, int pn)
		{
			this.X = x;

			this.Y = y;

			this.PageNumber = pn;
		}

		public TelepointerPos(int x, int y, int pn, bool gesture)
		{
			this.X = x;

			this.Y = y;

			this.PageNumber = pn;

			this.Gesture = gesture;
		}

	}

	public class TelpointerTraceData
	{
		/// <summary>
		/// Each client's points are kept in the order they were added.
		/// </summary>
		public SortedList<string, List<TelepointerPos>> TelepointerTraces;

		// constructor
		public TelpointerTraceData()
		{
			this.TelepointerTraces = new SortedList<string, List<TelepointerPos>>();
		}

		// add telepointer points
		public void AddToTrace(int x, int y, int pn, string clientname)
		{
			if (this.TelepointerTraces.ContainsKey(clientname))
			{
				this.TelepointerTraces[clientname].Add(new TelepointerPos(x, y, pn));
			}
			else
			{
				List<TelepointerPos> points = new List<TelepointerPos>();
				points.Add(new TelepointerPos(x, y, pn));

				this.TelepointerTraces.Add(clientname, points);
			}
		}

		/// <summary>
		/// Same as the overload above but records the gesture flag, so one client's trace may mix
		/// both kinds of points.
		/// </summary>
		public void AddToTrace(int x, int y, int pn, string clientname, bool gesture)
		{
			if (this.TelepointerTraces.ContainsKey(clientname))
			{
				this.TelepointerTraces[clientname].Add(new TelepointerPos(x, y, pn, gesture));
			}
			else
			{
				List<TelepointerPos> points = new List<TelepointerPos>();
				points.Add(new TelepointerPos(x, y, pn, gesture));

				this.TelepointerTraces.Add(clientname, points);
			}
		}
	}
}
