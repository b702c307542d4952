using System;

namespace TestStepLib
{
   /// <summary>
   /// Whether the files (images) generated during the current trial are to be kept:
   /// a trial that will not be among the worst stored trials has them discarded.
   /// Reset when the trial ends.
   /// </summary>
   public class GeneratedFileSaveStatus
   {
      private bool mDiscard;

      public void MarkToBeDiscarded()
      {
         mDiscard = true;
      }

      public bool WillBeDiscarded
      {
         get { return mDiscard; }
      }

      public void Reset()
      {
         mDiscard = false;
      }
   }
}
