/*
 * Stops a test from within a step by showing an optional variable-substituted message, then
 * raising the same exception a user cancellation raises.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Step that ends the test, optionally showing a message first.
    /// </summary>
    public class ExitTestStep : TestStep
    {
        public String Message = "";
        public String Title = "Exiting test...";

        public ExitTestStep()
            : base()
        {
        }

        public override bool ImplementPerformStep()
        {
            String msg;
            string title = Eval.SubstituteVars(Title);

            msg = Eval.SubstituteVars(Message);
            if (msg != null && msg.Length > 0)
            {
                UserMsg.Tell(msg, title, UserMsg.EMsgType.Info);
            }
            // Always reached, even when no message was shown, so this method never returns a value
            // normally.
            throw new Test.UserCancelledTestException(null, msg);
        }
    }
}
