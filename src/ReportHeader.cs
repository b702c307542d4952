using System;

namespace TestStepLib
{
   public class ReportHeader
   {
      public class ReportHeaderGroup
      {
      }
      public class ReportHeaderItem
      {
      }
   }
}
