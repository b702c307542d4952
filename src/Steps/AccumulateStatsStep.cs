using System;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Accumulates a value into the statistics variables StatsVar_min, _max, _mean and _count
   /// (StatsVar itself gets the value). The statistics start afresh when _count is not yet
   /// a variable, or after a step with Clear set.
   /// </summary>
   public class AccumulateStatsStep : TestStep
   {
      /// <summary>
      /// Base name of the statistics variables.
      /// </summary>
      public string StatsVar;
      /// <summary>
      /// The value to add: a number, variable or expression.
      /// </summary>
      public string Value;
      /// <summary>
      /// True: clear the statistics (count 0) instead of adding a value.
      /// </summary>
      public bool Clear = false;

      public AccumulateStatsStep()
      {
      }

      public override bool ImplementPerformStep()
      {
         bool success = false;
         try
         {
            string statsVar = Eval.SubstituteVars(StatsVar);
            if (Clear)
            {
               Eval.SetVar(statsVar + "_min", 0);
               Eval.SetVar(statsVar + "_max", 0);
               Eval.SetVar(statsVar + "_mean", 0);
               Eval.SetVar(statsVar + "_count", 0);
            }
            else
            {
               double value = Eval.Evaluate(Value);
               double count = mGetCount(statsVar + "_count");
               double min = value;
               double max = value;
               double mean = value;
               if (count > 0)
               {
                  min = Math.Min(Eval.GetVar(statsVar + "_min"), value);
                  max = Math.Max(Eval.GetVar(statsVar + "_max"), value);
                  mean = Eval.GetVar(statsVar + "_mean");
                  mean += (value - mean) / (count + 1);
               }
               Eval.SetVar(statsVar + "_min", min);
               Eval.SetVar(statsVar + "_max", max);
               Eval.SetVar(statsVar + "_mean", mean);
               Eval.SetVar(statsVar + "_count", count + 1);
               Eval.SetVar(statsVar, value);
            }
            success = true;
         }
         catch (Exception e)
         {
            AppDebug.DoException(e, "Error Accumulating Statistics of " + StatsVar);
         }
         return success;
      }

      // The count so far; 0 while the count variable does not exist.
      private double mGetCount(string countVar)
      {
         try
         {
            return Eval.GetVar(countVar);
         }
         catch (ArgumentException)
         {
            return 0;
         }
      }
   }
}
