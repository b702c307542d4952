using System;

namespace TestStepLib.Steps
{
   public class AccumulateStatsStep : TestStep
   {
   }
}
