// Stand-in for Office core (Microsoft.Office.Core): the ribbon's UI handle, which here records what the add-in invalidates.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
	public interface IRibbonUI
	{
		void Invalidate();
		void InvalidateControl(string ControlID);
	}

	public enum RibbonControlSize
	{
		RibbonControlSizeRegular = 0,
		RibbonControlSizeLarge = 1
	}
}

namespace Microsoft.Office.Core.StandIn
{
	/// <summary>
	/// There is no ribbon to redraw: each request is counted and, for a control, its id kept in order.
	/// </summary>
	public class StandInRibbonUI : IRibbonUI
	{
		public int InvalidateCount { get; private set; }
		public List<string> InvalidatedControls { get; } = new List<string>();

		public void Invalidate() => InvalidateCount++;
		public void InvalidateControl(string ControlID) => InvalidatedControls.Add(ControlID);
	}
}
