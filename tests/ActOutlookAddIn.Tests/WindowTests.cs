/*
 * Checks that the add-in keeps one wrapper per Outlook explorer or inspector even when the
 * new-window event fires twice, that each firing invalidates the ribbon, and that closing the
 * window drops its wrapper. RaiseAgain reads the event's private backing field by reflection and
 * invokes its delegate with the same window. Each test counts windows and invalidations first,
 * compares them afterwards, and closes the window in finally so the shared lists return to their
 * earlier size.
 */
using System;
using System.Reflection;
using Microsoft.Office.Core.StandIn;
using Microsoft.Office.Interop.Outlook.StandIn;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>
    /// Window tracking. Quit is not raised: it would empty the lists the other tests share.
    /// </summary>
    [Collection("AddIn")]
    public class WindowTests
    {
        private readonly AddInFixture _addIn;

        public WindowTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>
        /// InvalidateCount lives on the concrete ribbon type, hence the cast.
        /// </summary>
        private StandInRibbonUI RibbonUI => (StandInRibbonUI)_addIn.Ribbon.RibbonUI;

        /// <summary>Raises a stand-in's event again, as Outlook would for a window it reports twice.</summary>
        private static void RaiseAgain(object source, string eventName, object window) =>
            ((Delegate)source.GetType().GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source)).DynamicInvoke(window);

        [Fact]
        public void AnExplorerIsWrappedOnceAndDroppedWhenItCloses()
        {
            int invalidations = RibbonUI.InvalidateCount;
            int open = OutlookApplication.ExplorerWindows.Count;
            var explorer = _addIn.Outlook.Explorers.Open(_addIn.Outlook.Session.SentItems);
            try
            {
                RaiseAgain(_addIn.Outlook.Explorers, "NewExplorer", explorer);

                Assert.Single(OutlookApplication.ExplorerWindows, w => w.Explorer == explorer);
                Assert.Equal(open + 1, OutlookApplication.ExplorerWindows.Count);
                // Two invalidations, one for opening and one for the repeated event, although the
                // repeat adds no second wrapper.
                Assert.Equal(invalidations + 2, RibbonUI.InvalidateCount);
            }
            finally
            {
                explorer.RaiseClose();
            }
            // After closing, the count is back to where it started.
            Assert.Equal(open, OutlookApplication.ExplorerWindows.Count);
            Assert.DoesNotContain(OutlookApplication.ExplorerWindows, w => w.Explorer == explorer);
        }

        [Fact]
        public void AnInspectorIsWrappedOnceAndDroppedWhenItCloses()
        {
            int invalidations = RibbonUI.InvalidateCount;
            int open = OutlookApplication.InspectorWindows.Count;
            var inspector = _addIn.Outlook.Inspectors.Open(AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", "Inspected", AddInFixture.UserEmail));
            try
            {
                RaiseAgain(_addIn.Outlook.Inspectors, "NewInspector", inspector);

                Assert.Equal(open + 1, OutlookApplication.InspectorWindows.Count);
                Assert.Equal(invalidations + 2, RibbonUI.InvalidateCount);
            }
            finally
            {
                inspector.RaiseClose();
            }
            Assert.Equal(open, OutlookApplication.InspectorWindows.Count);
        }
    }
}
