using System;
using System.Collections;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Runs its Steps once when Condition (an expression) is true, else skips them. The
   /// condition is decided when the step starts; the steps inside may change it.
   /// </summary>
   public class ConditionalStep : TestStepContainer
   {
      public string Condition;

      public ConditionalStep()
         : base()
      {
      }

      override public ArrayList AllSteps
      {
         get { return Steps; }
      }

      override public void ComputeSubsteps()
      // overrides TestStep
      {
         if (mNeedToReGenerateSubsteps)
         {
            bool bRun = Eval.Evaluate(Condition) == 1;
            mActiveStepList = bRun ? StepList : null;
            // A look-ahead (GetLastSubstep) does not fix the decision.
            if (!mGettingLastSubStep)
               mNeedToReGenerateSubsteps = false;
         }
      }
   }
}
