/*
 * Gets the scope connection from IOManager and empties its error queue; any exception goes to
 * AppDebug.DoException, and the step then returns false instead of throwing.
 */
using System;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Clears the scope's error queue.
   /// </summary>
   public class ClearErrorsStep : TestStep
   {
      public ClearErrorsStep()
      {
      }

      public override bool ImplementPerformStep()
      {
         // Stays false unless ClearErrorQueue returns without throwing.
         bool rslt = false;
         try
         {
            Sicl IO = IOManager.I.GetConnection();
            IO.ClearErrorQueue();
            rslt = true;
         }
         catch (Exception e)
         {
            AppDebug.DoException(e, "Error Clearing the Scope's Error Queue.");
         }
         return rslt;
      }
   }
}
