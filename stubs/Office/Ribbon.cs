// Stand-in for the VSTO ribbon API (Microsoft.Office.Tools.Ribbon): controls made through a factory; Load and Click are raised by the stand-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Core.StandIn;
using Microsoft.Office.Tools.Ribbon.StandIn;

namespace Microsoft.Office.Tools.Ribbon
{
	public interface IRibbonExtension
	{
	}

	public class RibbonBase : Component, IRibbonExtension
	{
		protected RibbonBase(RibbonFactory factory)
		{
			Factory = factory;
		}

		public RibbonFactory Factory { get; }
		public string Name { get; set; }
		public string RibbonType { get; set; }
		public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

		/// <summary>
		/// Null until the ribbon has loaded.
		/// </summary>
		public IRibbonUI RibbonUI { get; private set; }

		public event RibbonUIEventHandler Load;

		// Nothing is drawn, so there is no layout to hold back or redo.
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }

		/// <summary>
		/// What Office does when it shows the ribbon: hands it its UI, then raises Load.
		/// </summary>
		internal void RaiseLoad()
		{
			RibbonUI = new StandInRibbonUI();
			Load?.Invoke(this, new StandInRibbonUIEventArgs());
		}
	}

	public interface RibbonFactory
	{
		RibbonTab CreateRibbonTab();
		RibbonGroup CreateRibbonGroup();
		RibbonButton CreateRibbonButton();
		RibbonDropDownItem CreateRibbonDropDownItem();
	}

	public interface RibbonTab
	{
		RibbonControlId ControlId { get; }
		IList<RibbonGroup> Groups { get; }
		string Label { get; set; }
		string Name { get; set; }
		void SuspendLayout();
		void ResumeLayout(bool performLayout);
		void PerformLayout();
	}

	public interface RibbonGroup
	{
		IList<RibbonControl> Items { get; }
		string Label { get; set; }
		string Name { get; set; }
		void SuspendLayout();
		void ResumeLayout(bool performLayout);
		void PerformLayout();
	}

	public interface RibbonControl
	{
		string Id { get; }
		object Tag { get; }
		string Name { get; set; }
	}

	public interface RibbonButton : RibbonControl
	{
		RibbonControlSize ControlSize { get; set; }
		bool Enabled { get; set; }
		Image Image { get; set; }
		string Label { get; set; }
		string ScreenTip { get; set; }
		bool ShowImage { get; set; }
		bool Visible { get; set; }
		event RibbonControlEventHandler Click;
	}

	public interface RibbonControlId
	{
		RibbonControlIdType ControlIdType { get; set; }
	}

	public enum RibbonControlIdType
	{
		Custom = 0,
		Office = 1
	}

	public interface RibbonDropDownItem
	{
		string Label { get; set; }
	}

	public interface RibbonControlEventArgs
	{
		RibbonControl Control { get; }
	}

	public interface RibbonUIEventArgs
	{
	}

	public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
	public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
}

namespace Microsoft.Office.Tools.Ribbon.StandIn
{
	public static class RibbonStandIn
	{
		/// <summary>
		/// The button of this name in any group of any tab of the ribbon, or null.
		/// </summary>
		public static StandInRibbonButton FindButton(RibbonBase ribbon, string name) =>
			ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<StandInRibbonButton>().FirstOrDefault(b => b.Name == name);
	}

	public class StandInRibbonFactory : RibbonFactory
	{
		public RibbonTab CreateRibbonTab() => new StandInRibbonTab();
		public RibbonGroup CreateRibbonGroup() => new StandInRibbonGroup();
		public RibbonButton CreateRibbonButton() => new StandInRibbonButton();
		public RibbonDropDownItem CreateRibbonDropDownItem() => new StandInRibbonDropDownItem();
	}

	public class StandInRibbonTab : RibbonTab
	{
		public RibbonControlId ControlId { get; } = new StandInRibbonControlId();
		public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
		public string Label { get; set; }
		public string Name { get; set; }

		// Nothing is drawn, so there is no layout to hold back or redo.
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }
		public void PerformLayout() { }
	}

	public class StandInRibbonGroup : RibbonGroup
	{
		public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
		public string Label { get; set; }
		public string Name { get; set; }

		// Nothing is drawn, so there is no layout to hold back or redo.
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }
		public void PerformLayout() { }
	}

	public class StandInRibbonButton : RibbonButton
	{
		private static int s_LastId;

		public string Id { get; } = "__id" + System.Threading.Interlocked.Increment(ref s_LastId);
		public object Tag { get; set; }
		public string Name { get; set; }
		public RibbonControlSize ControlSize { get; set; }
		public bool Enabled { get; set; } = true;
		public Image Image { get; set; }
		public string Label { get; set; }
		public string ScreenTip { get; set; }
		public bool ShowImage { get; set; }
		public bool Visible { get; set; } = true;

		public event RibbonControlEventHandler Click;

		/// <summary>
		/// The user's click: raises Click with this button as the control. A disabled or hidden
		/// button cannot be clicked, and saying so beats doing nothing.
		/// </summary>
		public void PerformClick()
		{
			if (!Enabled || !Visible)
				throw new InvalidOperationException($"The ribbon button {Name} is {(Enabled ? "hidden" : "disabled")}.");
			Click?.Invoke(this, new StandInRibbonControlEventArgs(this));
		}
	}

	public class StandInRibbonControlId : RibbonControlId
	{
		public RibbonControlIdType ControlIdType { get; set; }
	}

	public class StandInRibbonDropDownItem : RibbonDropDownItem
	{
		public string Label { get; set; }
	}

	internal sealed class StandInRibbonControlEventArgs : RibbonControlEventArgs
	{
		internal StandInRibbonControlEventArgs(RibbonControl control)
		{
			Control = control;
		}

		public RibbonControl Control { get; }
	}

	internal sealed class StandInRibbonUIEventArgs : RibbonUIEventArgs
	{
	}
}
