/*
 * Calls AnalysisFunctions.ShowWorstInContext on the current connection, passing "MAX" or "MIN" as
 * chosen by ZoomType. When UI is set, both it and NumUIInContext (default "10.0") are parsed as
 * numbers and passed on; otherwise the single-argument overload is used. A TimeoutMs other than -1
 * is applied to the connection, and TestStep.PerformStep puts the original timeout back
 * afterwards. Any exception is logged and makes the step return false.
 */
using System;
using System.Windows.Forms;

using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Summary description for ShowWorstInContextStep.
    /// </summary>
    public class ShowWorstInContextStep : TestStep
    {
        public enum eMeasNum
        {
            MEAS1,
            MEAS2,
            MEAS3,
            MEAS4,
            MEAS5
        }
        public enum eZoomType
        {
            ZOOM_TO_MIN,
            ZOOM_TO_MAX
        }
        /// <summary>
        /// -1 leaves the connection's timeout unchanged.
        /// </summary>
        public long TimeoutMs = -1;
        public eZoomType ZoomType = eZoomType.ZOOM_TO_MAX;
        public string UI = string.Empty;
        public string NumUIInContext = "10.0";

        public ShowWorstInContextStep()
        {
        }

        public override bool ImplementPerformStep()
        {
            bool successful = false;
            Sicl scopeIO = IOManager.I.GetConnection();
            try
            {
                if (TimeoutMs != -1)
                {
                    scopeIO.Timeout = TimeoutMs;
                }
                string zoom = (ZoomType == eZoomType.ZOOM_TO_MAX) ? "MAX" : "MIN";
                AnalysisFunctions.IO = scopeIO;
                bool useUIInContext = false;
                double locUI = 0.0;
                // TranslateParam leaves locUI at 0.0 when UI is empty, and ParameterDefined then
                // picks the overload, so a UI of "0" still takes the in-context path.
                TranslateParam(UI, ref locUI);
                if (ParameterDefined(UI))
                {
                    useUIInContext = true;
                }
                double locAroundUI = 0.0;
                // NumUIInContext must parse as a double in invariant culture, or the
                // FormatException is caught below and the step fails.
                TranslateParam(NumUIInContext, ref locAroundUI);
                if (useUIInContext)
                {
                    AnalysisFunctions.ShowWorstInContext(zoom, locUI, locAroundUI);
                }
                else
                {
                    AnalysisFunctions.ShowWorstInContext(zoom);
                }
                // The error queue is cleared only after a successful call and is skipped when an
                // exception is thrown.
                scopeIO.ClearErrorQueue();
                successful = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Zooming to Min/Max.");
            }

            return successful; 
        }
    }
}
