namespace ActOutlookAddIn
{
    /// <summary>
    /// The add-in as the Office runtime loads it: Initialize takes Outlook's Application from the
    /// host, CreateRibbonObjects gives the ribbon, FinishInitialization raises Startup.
    /// </summary>
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        internal Microsoft.Office.Interop.Outlook.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Outlook.Application>(typeof(Microsoft.Office.Interop.Outlook.Application), "Application");
            Globals.ThisAddIn = this;
        }

        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        protected override Microsoft.Office.Tools.Ribbon.IRibbonExtension[] CreateRibbonObjects()
        {
            Globals.Ribbons.ActRibbon = new ActRibbon();
            return new Microsoft.Office.Tools.Ribbon.IRibbonExtension[] { Globals.Ribbons.ActRibbon };
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        internal static ThisRibbonCollection Ribbons { get; } = new ThisRibbonCollection();
    }

    /// <summary>
    /// The ribbons that the add-in created; ActRibbon is null until the runtime asks for it.
    /// </summary>
    internal sealed partial class ThisRibbonCollection
    {
        internal ActRibbon ActRibbon { get; set; }
    }
}
