using System;
using System.Xml.Serialization;
using TestStepLib.Steps;

namespace TestStepLib
{
   /// <summary>
   /// The item a compliance step reports when it is checked against limits:
   /// a ReportedTestTrialItem with the limits text, pass/fail and margin.
   /// </summary>
   public class ReportedTestTrialComplianceItem : ReportedTestTrialItem
   {
      public enum eMarginStatus { PASS, WARN, FAIL }

      public bool Pass = true;
      /// <summary>
      /// limits text, e.g. "VALUE &lt;= 35 ps"
      /// </summary>
      public string TestDescriptor;
      /// <summary>
      /// margin in percent as the step formats it ("##0.0"); null when there is none
      /// </summary>
      public string Margin;
      public double DoubleMargin = Double.NaN;

      public ReportedTestTrialComplianceItem()
      {
      }

      public ReportedTestTrialComplianceItem(ComplianceStep cstep, bool passed)
         : base(cstep)
      {
         Evaluator e = Evaluator.Instance;

         Pass = passed;
         TestDescriptor = e.SubstituteVars(cstep.GetTestDescriptor(e, cstep));
         Margin = cstep.Margin;
         DoubleMargin = (cstep.Margin == null) ? Double.NaN : cstep.DoubleMargin;
         // keep the number in step with the formatted ActualValue
         if (cstep.IsNumeric)
            DoubleActualValue = e.Evaluate(cstep.ActualValue);
      }

      /// <summary>
      /// FAIL when failed or below the critical margin, WARN below the warning margin
      /// (margin highlighting settings), else PASS.
      /// </summary>
      public static eMarginStatus GetMarginStatus(bool pass, double margin)
      {
         if (!pass)
            return eMarginStatus.FAIL;

         Settings settings = Settings.GetInstance();
         if (Double.IsNaN(margin) || !settings.HasSetting(Settings.MarginHighlightingSetting) || !settings.MarginHighlightingEnabled)
            return eMarginStatus.PASS;
         if (margin < (double)settings.MarginCriticalLevel)
            return eMarginStatus.FAIL;
         if (margin < (double)settings.MarginWarningLevel)
            return eMarginStatus.WARN;
         return eMarginStatus.PASS;
      }
   }
}
