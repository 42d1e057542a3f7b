// Stand-in for the VSTO Outlook add-in runtime (Microsoft.Office.Tools.Outlook): the add-in base class, and a runtime that loads, starts and shuts down an add-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Ribbon.StandIn;
using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;

namespace Microsoft.Office.Tools.Outlook
{
	public interface Factory
	{
		RibbonFactory GetRibbonFactory();
	}

	/// <summary>
	/// Base of ThisAddIn. The runtime calls Initialize, CreateRibbonObjects, FinishInitialization
	/// (whose generated override calls OnStartup) and, at the end, OnShutdown.
	/// </summary>
	public abstract class OutlookAddInBase
	{
		private readonly IServiceProvider m_ServiceProvider;

		protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
		{
			m_ServiceProvider = serviceProvider;
		}

		public event EventHandler Startup;
		public event EventHandler Shutdown;

		// The base has no host of its own to connect to: the generated overrides do the work.
		protected internal virtual void Initialize() { }
		protected internal virtual void FinishInitialization() { }

		protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
		protected internal virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

		protected internal virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];

		/// <summary>
		/// The host's object of that type (the Outlook Application), from the runtime's service provider.
		/// </summary>
		protected T GetHostItem<T>(Type type, string primaryCookie) => (T)m_ServiceProvider.GetService(type);
	}
}

namespace Microsoft.Office.Tools.Outlook.StandIn
{
	/// <summary>
	/// Loads one add-in into an Outlook Application as the VSTO runtime does. It is also the
	/// add-in's Factory (its ribbon factory makes the stand-in controls) and its service provider
	/// (which serves the Application).
	/// </summary>
	public sealed class VstoRuntime : Factory, IServiceProvider
	{
		private readonly OutlookApplication m_Application;
		private readonly StandInRibbonFactory m_RibbonFactory = new StandInRibbonFactory();

		public VstoRuntime(OutlookApplication application)
		{
			m_Application = application;
		}

		public OutlookAddInBase AddIn { get; private set; }
		public IReadOnlyList<RibbonBase> Ribbons { get; private set; } = new RibbonBase[0];

		/// <summary>
		/// Creates the add-in, initialises it, creates its ribbons, starts it (Startup), then loads
		/// the ribbons: Outlook shows its explorer ribbon once the add-ins have started.
		/// </summary>
		public T Start<T>(Func<Factory, IServiceProvider, T> createAddIn) where T : OutlookAddInBase
		{
			T addIn = createAddIn(this, this);
			AddIn = addIn;
			addIn.Initialize();
			Ribbons = addIn.CreateRibbonObjects().OfType<RibbonBase>().ToList();
			addIn.FinishInitialization();
			foreach (RibbonBase ribbon in Ribbons)
				ribbon.RaiseLoad();
			return addIn;
		}

		/// <summary>
		/// Shuts the add-in down (Shutdown), then disposes its ribbons.
		/// </summary>
		public void Shutdown()
		{
			AddIn.OnShutdown();
			foreach (RibbonBase ribbon in Ribbons)
				ribbon.Dispose();
		}

		RibbonFactory Factory.GetRibbonFactory() => m_RibbonFactory;

		object IServiceProvider.GetService(Type serviceType) => serviceType.IsInstanceOfType(m_Application) ? m_Application : null;
	}
}
