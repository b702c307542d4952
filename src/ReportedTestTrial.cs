using System;

namespace TestStepLib
{
   public class ReportedTestTrial
   {
   }
}
