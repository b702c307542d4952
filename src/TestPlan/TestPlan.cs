using System;

namespace TestStepLib.TestPlan
{
   public class TestPlan
   {
   }
}
