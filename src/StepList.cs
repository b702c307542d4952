using System;

namespace TestStepLib
{
   public class StepList
   {
   }
}
