using System;

namespace TestStepLib.Steps
{
   public class GetMeasStatsStep : TestStep
   {
   }
}
