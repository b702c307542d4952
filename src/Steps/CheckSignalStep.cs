using System;

namespace TestStepLib.Steps
{
   public abstract class CheckSignalStep : TestStep
   {
      protected abstract bool ImplementCheck(AgtAppUtilClass.Sicl IO);
   }
}
