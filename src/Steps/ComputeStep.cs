using System;

namespace TestStepLib.Steps
{
   public class ComputeStep : TestStep
   {
   }
}
