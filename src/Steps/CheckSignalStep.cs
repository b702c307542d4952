using System;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Base of the signal checks: runs ImplementCheck on the scope. When the check fails the
   /// user may check again, go on with the test (only when mAllowNext) or cancel it; when
   /// run remotely, RemoteTestUtils.RemoteUserSignalCheckFailAction decides instead.
   /// </summary>
   public abstract class CheckSignalStep : TestStep
   {
      /// <summary>
      /// True to let the user go on with the test when the check fails.
      /// </summary>
      protected bool mAllowNext = false;

      protected abstract bool ImplementCheck(Sicl IO);

      public override bool ImplementPerformStep()
      {
         Sicl IO = IOManager.I.GetConnection();
         while (!ImplementCheck(IO))
         {
            string title = ParameterDefined(StepDescriptor) ? Eval.SubstituteVars(StepDescriptor) : GetType().Name;
            if (RemoteAppUtils.IsRemote)
            {
               if (RemoteTestUtils.RemoteUserSignalCheckFailAction == CustomPromptAction.Continue)
                  return true;
               throw new Test.AbortTestException(mTest, "Signal check failed: " + title);
            }

            string msg = "The signal check failed: " + title + "\n\n"
               + "Check the connections and the signal, then press Retry to check again"
               + (mAllowNext ? ", Ignore to go on with the test" : "")
               + " or " + (mAllowNext ? "Abort" : "Cancel") + " to cancel the test.";
            DialogResult result = UserMsg.Ask(null, msg, "Signal Check Failed",
               mAllowNext ? MessageBoxButtons.AbortRetryIgnore : MessageBoxButtons.RetryCancel,
               mAllowNext ? MessageBoxDefaultButton.Button3 : MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Ignore)
               return true;
            if (result != DialogResult.Retry)
               throw new Test.UserCancelledTestException(mTest, "Signal check failed: " + title);
            CheckForCancel();
         }
         return true;
      }
   }
}
