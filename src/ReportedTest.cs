using System;

namespace TestStepLib
{
   public class ReportedTest
   {
   }
}
