using System;

namespace TestStepLib
{
   /// <summary>
   /// Told when a test's result has changed (a trial was finished).
   /// </summary>
   public interface IResultNotifySink
   {
      void ResultAdded(ReportedTest test);
   }
}
