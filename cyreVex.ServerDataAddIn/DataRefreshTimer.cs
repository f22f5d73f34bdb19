using System;
using System.Windows.Forms;
using cyreVex.ExceptionHandler;
using Vis = Microsoft.Office.Interop.Visio;

namespace cyreVex.ServerDataAddIn
{
    /// <summary>
    /// Auto refresh: on every tick the data pane is refreshed with the loaded filter, as Refresh
    /// Data does. A Windows Forms timer, so ticks run on the UI thread.
    /// </summary>
    public class DataRefreshTimer
    {
        private const string mClassName = "DataRefreshTimer";
        private Vis.Application vsoApplication;
        private Timer refreshTimer;

        /// <summary>
        /// When set, ticks refresh through the ribbon's ConnectToServerData; EventSink sets none.
        /// </summary>
        public Ribbon ribbonInstance;
        /// <summary>
        /// True while a refresh runs; a tick that finds it set does nothing.
        /// </summary>
        public bool isRefreshInProgress;

        public DataRefreshTimer(Vis.Application vApp)
        {
            vsoApplication = vApp;
            refreshTimer = new Timer();
            refreshTimer.Interval = 3000;
            refreshTimer.Tick += new EventHandler(refreshTimer_Tick);
        }

        /// <summary>
        /// The interval in seconds (the TimerIntervalInSeconds setting); the timer counts in ms.
        /// </summary>
        public int SetInterval
        {
            set { refreshTimer.Interval = value * 1000; }
        }

        public void StartTimer()
        {
            refreshTimer.Start();
        }

        public void StopTimer()
        {
            refreshTimer.Stop();
        }

        /// <summary>
        /// Skipped while a refresh runs or no filter is loaded. An error stops the timer and is
        /// logged, not shown, so no message box comes up every interval.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            if (isRefreshInProgress || cyreVexHelper.FilterXML == null)
            {
                return;
            }
            try
            {
                if (ribbonInstance != null)
                {
                    ribbonInstance.ConnectToServerData(true);
                }
                else
                {
                    RefreshData();
                }
            }
            catch (vaCustomException vEx)
            {
                StopTimer();
                vEx.AddTrace(mClassName, "refreshTimer_Tick");
                ErrorLog.AddLogEntry(vEx, vaLogLocationEnum.File, true);
            }
            catch (Exception ex)
            {
                StopTimer();
                ErrorLog.AddLogEntry(ex, vaLogLocationEnum.File, true);
            }
        }

        private void RefreshData()
        {
            try
            {
                isRefreshInProgress = true;
                cyreVexHelper helper = new cyreVexHelper(vsoApplication);
                helper.displayLoadScreen(cyreVexHelper.FilterXML);
                helper.CallingExternalDataWindow();
                helper.RefreshDataPane();
            }
            catch (vaCustomException vEx)
            {
                vEx.AddTrace(mClassName, "RefreshData");
                throw vEx;
            }
            catch (Exception ex)
            {
                throw new vaCustomException(ex, mClassName, "RefreshData");
            }
            finally
            {
                isRefreshInProgress = false;
            }
        }
    }
}
