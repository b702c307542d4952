using System;

namespace TestStepLib
{
   public interface IResultNotifySink
   {
      void ResultAdded(ReportedTest test);
   }
}
