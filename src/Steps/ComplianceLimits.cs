using System;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
   /// <summary>
   /// The pass limits of a ComplianceStep (element PassLimits): Min and/or Max, each a number,
   /// a variable or an expression ($(expr) allowed); an empty one is no limit. Both limits
   /// are inclusive.
   /// </summary>
   public class ComplianceLimits
   {
      public const string MIN_VAR = "LimitMin";
      public const string MAX_VAR = "LimitMax";

      public string Min;
      public string Max;

      /// <summary>
      /// The value of Min as last evaluated (NaN: no lower limit).
      /// </summary>
      [XmlIgnore]
      public double DoubleMin = double.NaN;
      /// <summary>
      /// The value of Max as last evaluated (NaN: no upper limit).
      /// </summary>
      [XmlIgnore]
      public double DoubleMax = double.NaN;

      public ComplianceLimits()
      {
      }

      /// <summary>
      /// Evaluates the limits for the step, with its test's evaluator.
      /// </summary>
      public void UpdateLimits(ComplianceStep cs)
      {
         mUpdateLimits((cs.Test != null) ? cs.Test.Evaluator : Evaluator.Instance);
      }

      /// <summary>
      /// True when actual is within the limits as last evaluated (UpdateLimits). margin: the distance to the nearest limit in
      /// percent of the limit span (both limits) or of the limit's magnitude (one limit);
      /// negative when outside, NaN when it cannot be told (no limit, or a zero span).
      /// </summary>
      public bool Evaluate(Evaluator eval, double actual, ref double margin)
      {
         bool hasMin = !double.IsNaN(DoubleMin);
         bool hasMax = !double.IsNaN(DoubleMax);
         bool pass = (!hasMin || actual >= DoubleMin) && (!hasMax || actual <= DoubleMax);

         double distance = double.NaN;
         double scale = double.NaN;
         if (hasMin && hasMax)
         {
            distance = Math.Min(actual - DoubleMin, DoubleMax - actual);
            scale = DoubleMax - DoubleMin;
         }
         else if (hasMin)
         {
            distance = actual - DoubleMin;
            scale = Math.Abs(DoubleMin);
         }
         else if (hasMax)
         {
            distance = DoubleMax - actual;
            scale = Math.Abs(DoubleMax);
         }
         margin = (scale > 0) ? 100.0 * distance / scale : double.NaN;
         return pass;
      }

      /// <summary>
      /// The test as text for the report, e.g. "1.0 mV &lt;= VALUE &lt;= 2.0 mV" ("" without limits).
      /// </summary>
      public string GetTestDescriptor(Evaluator e, ComplianceStep cs)
      {
         return mDescribe(cs, "{0} <= VALUE <= {1}", "VALUE >= {0}", "VALUE <= {1}");
      }

      /// <summary>
      /// The test in short, e.g. "1.0 mV to 2.0 mV", "&gt;= 1.0 mV" ("" without limits).
      /// </summary>
      public string GetShortTestDescriptor(Evaluator e, ComplianceStep cs)
      {
         return mDescribe(cs, "{0} to {1}", ">= {0}", "<= {1}");
      }

      // The limits as last evaluated (UpdateLimits), in the form for both, the lower or the upper limit.
      private string mDescribe(ComplianceStep cs, string both, string lower, string upper)
      {
         bool hasMin = !double.IsNaN(DoubleMin);
         bool hasMax = !double.IsNaN(DoubleMax);
         string format = hasMin ? (hasMax ? both : lower) : (hasMax ? upper : "");
         return string.Format(format, hasMin ? mFormat(DoubleMin, cs) : "", hasMax ? mFormat(DoubleMax, cs) : "");
      }

      /// <summary>
      /// Stores the values of the limits given in variables LimitMin and LimitMax.
      /// </summary>
      public void SetLimitVariables(Evaluator eval)
      {
         mUpdateLimits(eval);
         if (!double.IsNaN(DoubleMin))
            eval.SetVar(MIN_VAR, DoubleMin);
         if (!double.IsNaN(DoubleMax))
            eval.SetVar(MAX_VAR, DoubleMax);
      }

      private void mUpdateLimits(Evaluator eval)
      {
         DoubleMin = mEvaluateLimit(eval, Min);
         DoubleMax = mEvaluateLimit(eval, Max);
      }

      private static double mEvaluateLimit(Evaluator eval, string limit)
      {
         if (limit == null || limit.Trim() == string.Empty)
            return double.NaN;
         return eval.Evaluate(limit);
      }

      private static string mFormat(double value, ComplianceStep cs)
      {
         return Utils.FormatSci(value, ComplianceStep.GetPrecisionDigits(cs)) + cs.GetUnits();
      }
   }
}
