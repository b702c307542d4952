using System;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Aligns the loaded mask to the waveform on the scope (:MTESt:ALIGn) and waits until done.
   /// </summary>
   public class CustomMaskAlignStep : TestStep
   {
      /// <summary>
      /// How long the alignment may take, in ms.
      /// </summary>
      public long Timeout = 20000;

      public CustomMaskAlignStep()
      {
      }

      public override bool ImplementPerformStep()
      {
         bool rslt = false;
         try
         {
            Sicl IO = IOManager.I.GetConnection();
            FireStatusChanged("Aligning mask.  Please Wait...", "Aligning Mask...", mStatusInfo);
            // Set on the shared connection and not restored, so later steps using it keep this
            // timeout.
            IO.Timeout = Timeout;
            // *OPC? answers only once the align has completed, so this query waits up to Timeout.
            if (IO.Query(":MTES:ALIGN;*OPC?") == null)
            {
               throw new Exception("timeout issuing query: :MTES:ALIGN;*OPC?");
            }
            rslt = true;
         }
         catch (Exception e)
         {
            AppDebug.DoException(e, "Error Aligning the Mask.");
         }
         return rslt;
      }
   }
}
