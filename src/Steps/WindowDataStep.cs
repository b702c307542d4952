/*
 * Rescales an instrument display so the captured data fills a chosen fraction of the screen:
 * horizontally, vertically or both, depending on Axis. ImplementPerformStep resolves its string
 * settings through Evaluator.SubstituteVars, takes a connection from IOManager, and sends queries
 * and commands over it. Any failure, including a parse error or an unsupported signal, is reported
 * through AppDebug.DoException and makes the step return false.
 */
using System;
using AgtAppUtilClass;


namespace TestStepLib.Steps
{
    public class WindowDataStep : TestStep
    {
        private const int NUM_WAVEFORM_MEMORIES = 4;

        public enum WindowOperation
        {
            VERTICAL,
            HORIZONTAL,
            VERTICAL_AND_HORIZONTAL
        }

        public WindowOperation Axis = WindowOperation.HORIZONTAL;
        /// <summary>
        /// Optional ratio strings whose variables are substituted at run time. When a ratio is
        /// unset it defaults to 1, so the data spans the full width or height.
        /// </summary>
        public string ScreenToFullRecordRatio;
        public string ScreenToFullHeightRatio = null;
      

        public string Signal;

        public override bool ImplementPerformStep()
        {
            bool result = false;
            try
            {
                double ratio = 1;
                if (ScreenToFullRecordRatio != null)
                {
                    ratio = double.Parse(Evaluator.SubstituteVars(ScreenToFullRecordRatio));
                }
                double heightRatio = 1;
                if (ScreenToFullHeightRatio != null)
                {
                    heightRatio = double.Parse(Evaluator.SubstituteVars(ScreenToFullHeightRatio));
                }
                string signal = null;
                if (Signal != null)
                {
                    signal = Evaluator.SubstituteVars(Signal);
                }


                Sicl lSicl = IOManager.I.GetConnection();

                if (Axis == WindowOperation.HORIZONTAL || Axis == WindowOperation.VERTICAL_AND_HORIZONTAL)
                {
                    double numPoints = double.Parse(lSicl.Query(":ACQ:POINTS?"));
                    double srate = double.Parse(lSicl.Query(":ACQ:SRATE?"));
                    double timeRange = double.Parse(lSicl.Query(":TIM:RANGE?"));

                    // Record length in seconds is points divided by sample rate: 1000 points at
                    // 1e9 samples per second give 1e-6 s, and a ratio of 2 then sets the time
                    // range to 5e-7 s. The range is rewritten only when it differs from that
                    // target by more than 1 percent.
                    double samplerecsec = numPoints * 1 / srate;
                    if (Math.Abs(1 - timeRange / (samplerecsec / ratio)) > .01)
                    {
                        lSicl.Output(":TIM:RANGE " + samplerecsec / ratio);
                    }

                    // Each displayed waveform memory gets the same scaling, using its own point
                    // count and X increment rather than the live acquisition settings.
                    for (int i = 1; i <= NUM_WAVEFORM_MEMORIES; i++)
                    {
                        string wmem = "WMEM" + i;
                        bool display = lSicl.QueryBool(":" + wmem + ":DISPLAY?");
                        if (display)
                        {
                            lSicl.Output(":WAVEFORM:SOURCE " + wmem);
                            double wfmxinc = lSicl.QueryDouble(":WAVEFORM:XINC?");
                            int wmempts = (int)lSicl.QueryDouble(":WAVEFORM:POINTS?");
                            double wmemsec = (double)wmempts * wfmxinc / ratio;
                            lSicl.Output(":" + wmem + ":XRANGE " + wmemsec);
                        }
                    }
                }
                if (Axis == WindowOperation.VERTICAL || Axis == WindowOperation.VERTICAL_AND_HORIZONTAL)
                {
                    // Centres the offset between the measured min and max and divides their span
                    // by the height ratio: max 1.2 and min -0.4 give an offset of 0.4 and, at
                    // ratio 1, a range of 1.6.
                    double max = double.Parse(lSicl.Query(":MEAS:VMAX? " + signal));
                    double min = double.Parse(lSicl.Query(":MEAS:VMIN? " + signal));

                    string offsetCmd = ":" + signal + ":";
                    string rangeCmd = ":" + signal + ":";
                    // The command path depends on the signal prefix, compared case-insensitively;
                    // any other prefix throws, and the step returns false.
                    if (signal.ToUpper().StartsWith("WMEM"))
                    {
                        offsetCmd += "YOFFSET ";
                        rangeCmd += "YRANGE ";
                    }
                    else if (signal.ToUpper().StartsWith("CHAN")) {
                        offsetCmd += "OFFSET ";
                        rangeCmd += "RANGE ";
                    }
                    else if (signal.ToUpper().StartsWith("FUNC")) {
                        offsetCmd += "VERTICAL:OFFSET ";
                        rangeCmd += "VERTICAL:RANGE ";
                    }
                    else {
                        throw new Exception("WindowDataStep is not supported for this signal");
                    }

                    lSicl.Output(offsetCmd + ((max + min) / 2));
                    lSicl.Output(rangeCmd + ((max - min) / heightRatio));
                }
                result = true;
            }
            catch (Exception ex)
            {
                AppDebug.DoException(ex, "Error Windowing Data");
            }

            return result;
        }
    }
}
