using System;
using Microsoft.Office.Interop.Visio;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// The start Visio calls: creates the ribbon and the event sink for the application and sets them
    /// going. The "Addin Start" marker event makes EventSink advise the document events and handle the
    /// drawing already open.
    /// </summary>
    public partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        private Ribbon ribbon;
        private EventSink eventSink;

        internal Microsoft.Office.Interop.Visio.Application Application
        {
            get { return (Microsoft.Office.Interop.Visio.Application)HostApplication; }
        }

        protected override void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            ribbon = new Ribbon(Application);
            eventSink = new EventSink(ribbon);
            Application.EventList.AddAdvise((short)VisEventCodes.visEvtApp + (short)VisEventCodes.visEvtMarker, eventSink, "", "");
            Application.QueueMarkerEvent("/cmd=Addin Start");
        }
    }
}
