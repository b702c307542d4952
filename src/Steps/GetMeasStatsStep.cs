using System;
using System.Globalization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Reads the statistics of one of the scope's displayed measurements (:MEASure:RESults?,
   /// statistics on: per measurement "label,current,min,max,mean,std dev,count") into the
   /// variables StatsVar (current), StatsVar_min, _max, _mean, _stddev and _count.
   /// </summary>
   public class GetMeasStatsStep : TestStep
   {
      private const int FIELDS_PER_MEAS = 7;

      /// <summary>
      /// Base name of the variables set.
      /// </summary>
      public string StatsVar;
      /// <summary>
      /// Which measurement of the results to read, from 1 (number or expression).
      /// </summary>
      public string MeasNum = "1";

      public GetMeasStatsStep()
      {
      }

      public override bool ImplementPerformStep()
      {
         bool success = false;
         try
         {
            Sicl IO = IOManager.I.GetConnection();
            string statsVar = Eval.SubstituteVars(StatsVar);
            int measNum = Eval.StringToInt(MeasNum);

            // Statistics must be on for each measurement in the results to carry all seven fields.
            IO.Output(":MEASure:STATistics ON");
            string response = IO.Query(":MEASure:RESults?");
            if (response == null)
            {
               throw new Exception("timeout issuing query: :MEASure:RESults?");
            }
            string[] fields = response.Trim().Split(',');
            // Fields are zero-based. For measNum 2, first = 7: label at 7, current at 8 and count
            // at 13, so at least 14 fields are needed.
            int first = (measNum - 1) * FIELDS_PER_MEAS;
            // Rejects 0 and negatives, which would give a negative first (0 gives -7).
            if (measNum < 1 || first + FIELDS_PER_MEAS > fields.Length)
            {
               throw new Exception("no statistics for measurement " + measNum + " in: " + response);
            }

            // InvariantCulture keeps '.' as the decimal point whatever the PC's locale. The
            // variables are set one by one, so a field that fails to parse leaves the earlier ones
            // already set.
            Eval.SetVar(statsVar, double.Parse(fields[first + 1], CultureInfo.InvariantCulture));
            Eval.SetVar(statsVar + "_min", double.Parse(fields[first + 2], CultureInfo.InvariantCulture));
            Eval.SetVar(statsVar + "_max", double.Parse(fields[first + 3], CultureInfo.InvariantCulture));
            Eval.SetVar(statsVar + "_mean", double.Parse(fields[first + 4], CultureInfo.InvariantCulture));
            Eval.SetVar(statsVar + "_stddev", double.Parse(fields[first + 5], CultureInfo.InvariantCulture));
            Eval.SetVar(statsVar + "_count", double.Parse(fields[first + 6], CultureInfo.InvariantCulture));
            AppDebug.Trace(", Statistics of " + fields[first] + " into " + statsVar);
            success = true;
         }
         catch (Exception e)
         {
            AppDebug.DoException(e, "Error Reading Measurement Statistics from Scope.");
         }
         return success;
      }
   }
}
