using System;

namespace TestStepLib
{
   public class ReportedTestTrialContainer
   {
      public enum ResultSortingScheme { WorstFirst, ChronologicalOrder }
   }
}
