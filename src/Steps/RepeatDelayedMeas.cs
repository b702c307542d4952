/*
 * Sweeps the scope's timebase window delay over RepCount passes, reading one measurement statistic
 * at each delay and storing summary values as variables. Each pass queries the measurement results
 * and finds the line titled by the substituted SearchMeasString. It takes the StatIndex-th
 * comma-separated value after the title and adds it to a running min, max, sum and count before
 * moving the delay on. The BaseVariable-prefixed variables are written only after every pass has
 * succeeded.
 */
using System;
using System.Globalization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
	public class RepeatDelayedMeas : TestStep
    {
        public int RepCount;
        public double DelayStart;
        public double DelayIncrement;
        public String SearchMeasString;
        public String BaseVariable;
        public string AssignmentString = "current,min,max,mean,std,count";
        public int StatIndex;

        override public bool ImplementPerformStep()
        // overrides TestStep
        {
            bool bSuccess = false;
            double temp;
            
            int count =0;
            double max = double.MinValue, min = double.MaxValue;
            double sum = 0;
            try
            {
                AgtAppUtilClass.Sicl IO = IOManager.I.GetConnection();
                FireStatusChanged("Performing automated step (Sending Data)...", "", mStatusInfo);

                IO.Output(":TIMEBASE:WINDOW:DELAY " + DelayStart.ToString(CultureInfo.InvariantCulture));

                for (int i = 0; i < RepCount; i++)
                {
                    double percent = i*1.0/RepCount;
                    PercentComplete = percent;
                    CheckForCancel();

                    IO.Output(":MEAS:STATISTICS ON");

                    String buffer = IO.Query(":MEAS:Results?");

                    String dSearchMeasString = Eval.SubstituteVars(SearchMeasString);

                    int startIndex = buffer.IndexOf(dSearchMeasString);
                    int titleIndex = -1;


                    if (startIndex != -1)
                    {
                        // The value list starts after the first comma that follows the title. For
                        // the line "X,a,b,c" with search text "X", StatIndex 1 selects b.
                        titleIndex = buffer.IndexOf(",", startIndex);
                    }

                    if (startIndex == -1 || titleIndex == -1)
                        throw new Exception("Cannot retrieve measurement statistics for " + dSearchMeasString);

                    int endIndex = buffer.IndexOf("\n", startIndex);
                    String valueResults = "";

                    // If no newline follows the title, endIndex is -1 and valueResults stays
                    // empty, so the parse below throws and the catch ends the step with false.
                    if (endIndex > titleIndex)
                    {
                         valueResults = buffer.Substring(titleIndex + 1, (endIndex - titleIndex - 1));
                    }
                    String[] buffer2 = valueResults.Split(',');

                    temp = double.Parse(buffer2[StatIndex], CultureInfo.InvariantCulture);

                    if (temp > max)
                    {
                        max = temp;
                    }
                    if (temp < min)
                    {
                        min = temp;
                    
                    }
                    count++;
                    sum += temp;
                    // The *OPC? query waits until the scope has applied the new delay. With
                    // DelayStart 0 and DelayIncrement 1e-6, the passes measure at 0, 1e-6 and
                    // 2e-6.
                    IO.Query(":TIMEBASE:WINDOW:DELAY " + (DelayStart + DelayIncrement * (i + 1)).ToString(CultureInfo.InvariantCulture) + ";*OPC?");
                }
                     Eval.SetVar(BaseVariable+"_max", max);
                     Eval.SetVar(BaseVariable+"_min", min);
                     Eval.SetVar(BaseVariable+"_count", (double)count);
                     Eval.SetVar(BaseVariable+"_sum", sum);
                     // When RepCount is 0 the loop never runs, so count is 0 and the mean is 0/0,
                     // which is NaN.
                     Eval.SetVar(BaseVariable+"_mean", sum/(double)count);

                bSuccess = true;
            }
            catch (Test.UserCancelledTestException e)
            {
                // A cancellation is rethrown so the test stops rather than being logged as a send
                // error.
                throw e;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");
            }

               

            return bSuccess;
        }

    }
}
