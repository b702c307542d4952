using System;
using System.Collections;
using TestStepLib.Steps;

namespace TestStepLib
{
   /// <summary>
   /// Walks a list of steps in order, descending into containers: each call of
   /// GetNextSubstep hands out the next step to perform (never a container itself).
   /// A step stays current until it has no more substeps to give (a plain step: once
   /// it is performed or skipped).
   /// </summary>
   public class StepList
   {
      private ArrayList mSteps;
      private int mIndex = 0;

      public StepList() : this(null)
      {
      }

      public StepList(ArrayList steps)
      {
         mSteps = (steps != null) ? steps : new ArrayList();
      }

      /// <summary>
      /// Returns the next step to perform, or null when the list is done. LastStep is set
      /// when the step returned is the last of the list as far as can be told now (a loop
      /// may still go round again), and when null is returned.
      /// </summary>
      public TestStep GetNextSubstep(ref bool LastStep)
      {
         while (mIndex < mSteps.Count)
         {
            TestStep step = (TestStep)mSteps[mIndex];
            bool stepLast = true;   // a plain step is its own last substep
            TestStep substep = step.GetNextSubstep(ref stepLast);
            if (substep != null)
            {
               LastStep = stepLast && (mIndex == mSteps.Count - 1);
               return substep;
            }
            mIndex++;
         }
         LastStep = true;
         return null;
      }

      /// <summary>
      /// The step of this list that gave the last substep (the first step before any, the
      /// last one once the list is done); null for an empty list.
      /// </summary>
      public TestStep GetCurrentStep()
      {
         if (mSteps.Count == 0)
            return null;
         return (TestStep)mSteps[Math.Min(mIndex, mSteps.Count - 1)];
      }

      /// <summary>
      /// The step being performed: the current substep of the current step.
      /// </summary>
      public TestStep GetCurrentSubstep()
      {
         TestStep step = GetCurrentStep();
         if (step == null)
            return null;
         return step.GetCurrentSubstep();
      }

      /// <summary>
      /// The last step this list would perform: the last substep of its last step.
      /// </summary>
      public TestStep GetLastSubstep()
      {
         if (mSteps.Count == 0)
            return null;
         return ((TestStep)mSteps[mSteps.Count - 1]).GetLastSubstep();
      }

      /// <summary>
      /// Starts the walk again from the first step and resets every step.
      /// </summary>
      public void Reset()
      {
         mIndex = 0;
         foreach (TestStep step in mSteps)
         {
            step.ResetStep();
         }
      }
   }
}
