using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Set Memory Depth will attempt to configure the depth of waveform memory used
    /// during data acquisition.  :TIM:REF should be set first, for the most accurate
    /// results.  The return value from the scope is reported to the Test Report, in the @ReportExpected
    /// field.
    /// </summary>
    public class SetMemDepthStep : TestStep
	{
        /// <summary>
        /// report_error adds a Warning field to the report; prompt_error asks the user, who may
        /// cancel the run.
        /// </summary>
        [XmlAttribute("report_error")]
        public bool report_error = true;

        [XmlAttribute("prompt_error")]
        public bool prompt_error = false;

        public override bool ImplementPerformStep()
        {
           bool status = false;

           try
           {
               // Memory depth parameter may be an eval expression
               // so handle that by substituting in any variables
               string tMemDepth = Eval.SubstituteVars(StepDescriptor);
               // After substitution the descriptor must be a plain number; Parse throws otherwise
               // and the step returns false.
               double depth = double.Parse(tMemDepth);

               // send and immediately query the value of acq:points
               AgtAppUtilClass.Sicl scope = TestStepLib.IOManager.I.GetConnection();
               scope.Output(":ACQ:POINTS " + depth);

               double queriedDepth = double.Parse( scope.Query(":ACQ:POINTS?") );

               //The scope sets the memory depth to a value not necessarily
               //equal to the 'acq:points' inputted value.  This is caused by
               //the requirement that all channels be a power of 2,
               //so there may be some rounding done.

               // sanity check -Sometimes the scope reports a memdepth of 0 immediately
               // after setting it to a valid value- the 0 reporting probably indicates that
               // the scope is taking longer than expected to acquire the proper memory.
               if (queriedDepth == 0 || ((queriedDepth / depth) < .99))
               {
                    // match the current language
                    String maxLegalMemString = String.Format("{0:0,0}", queriedDepth);
                    // "{0:0,0}" inserts the current culture's group separator, so 1048576 becomes
                    // "1,048,576".
                    String requestedMemString = String.Format("{0:0,0}", depth);
                    String msg = "Unable to set the required memory depth.  You have requested "
                                + requestedMemString + " points, but the memory depth has been set to "
                                + maxLegalMemString
                                + " points.  This scope does not allow the requested memory depth in this configuration.";

                    if (prompt_error)
                    {
                        String ifOkMsg = "  Press OK to continue with the test.  Press Cancel  to cancel this and any remaining tests.";

                        String finalMsg = msg + ifOkMsg;

                         DialogResult result = UserMsg.Ask(null, finalMsg, "Cannot Set Requested Memory Depth",
                             MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1);

                        // OK continues with the test; Cancel ends this and every remaining test.
                        if (result == DialogResult.Cancel)
                        {
                            throw new Test.UserCancelledTestException( this.Test, "All remaining tests have been cancelled");
                        }
                    }

                    if (report_error)
                        this.ReportFieldValue("Warning", msg);
               }

               // We have made it to this point, so the operation was sucessfull (including the next command)

               status = true;
           }
           catch (Test.UserCancelledTestException e)
           {
               // Caught ahead of the general handler so a user cancel propagates instead of
               // becoming a logged step failure.
               throw e;
           }
           catch (Exception ex)
           {
               AppDebug.DoException(ex, "Error Setting Memory Depth.");
           }

           return status;
        }
	}
}
