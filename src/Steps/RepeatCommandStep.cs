/*
 * Sends one variable-substituted command to the connection a parsed number of times, using
 * CheckOutput instead of plain Output when UseErrQuery is set, while reporting progress and
 * checking for cancellation before each send. Cancellation propagates to the caller; any other
 * failure is logged and turns into a false result.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Step that sends a command to the scope a given number of times.
    /// </summary>
    public class RepeatCommandStep : TestStep
    {
        public string Command;
        public string RepCount;
        public bool UseErrQuery;
        public long TimeoutMs = -1;

        public override bool ImplementPerformStep()
        {
            bool success = false;
            // A count of zero or less skips the loop entirely, and the step still returns true.
            int repeatcounts = Eval.StringToInt(RepCount);
            string cmd = Eval.SubstituteVars(Command);

            AppDebug.Trace("Repeating Command (" + cmd + ") " + repeatcounts + " times");
            Console.WriteLine("Repeating Command (" + cmd + ") " + repeatcounts + " times");

            Sicl io = IOManager.I.GetConnection();

            // set timeout
            if (TimeoutMs != -1)
                io.Timeout = TimeoutMs;

            try
            {
                this.PercentComplete = 0;
                for (int i = 0; i < repeatcounts; ++i)
                {
                    this.CheckForCancel();
                    // Fraction done before this send, from 0 up to below 1; for example, with 4
                    // repeats it goes 0, 0.25, 0.5, 0.75 and is never set to 1 here.
                    this.PercentComplete = (double)i * 1.0 / repeatcounts;
                    if (UseErrQuery)
                    {
                        io.CheckOutput(cmd);
                    }
                    else
                    {
                        io.Output(cmd);
                    }
                }
                success = true;
            }
            catch (Test.UserCancelledTestException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Repeating Meas Step to Scope.");
            }

            return success;
        }
    }
}
