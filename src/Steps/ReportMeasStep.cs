/*
 * Turns a measured value or a text result into a ComplianceStep report entry, but only when
 * auto-reporting is enabled. ActualText takes priority over the ActualValue expression. A numeric
 * value is evaluated to a double and carries the precision, summary and statistics settings with
 * it. If the evaluation fails, the entry is still reported, with a NaN value, empty strings and no
 * statistics. An optional image event is raised before the result event.
 */
using System;
using System.Globalization;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
	public class ReportMeasStep : TestStep
    {
        public string ActualDescriptor;
        public string ActualValue;  //text eval'able in test manager.  Interpret like a limit.
                                    //sets both Actual double and Actual string 
        public string ActualText;   //string result
        public bool   NeedImage;
        public string Units;
        public string DecimalPoints;

        public string PrecisionLevel;

        /// <summary>
        /// This setting takes effect only when SummaryReference is true; otherwise statistics are
        /// not accumulated.
        /// </summary>
        public bool ComputeSummaryStats {get { return mComputeSummaryStats; } set { mComputeSummaryStats = value; } }
        public bool UseEngineering = true;
        public string LinkText = "";

        public string LinkFile = "";

        public bool SummaryReference = true;

        private bool mComputeSummaryStats = true;

        public ReportMeasStep()
        {
            
         }

        private int mGetPrecisionDigits()
        {


            // With no PrecisionLevel the default is -3. Otherwise it is log10 of the level
            // truncated toward zero, so "0.001" gives -3 and "0.05" (log10 about -1.30) gives -1.
            int val =-3;
            if(PrecisionLevel !=null && PrecisionLevel!="")
            {
                double precision = double.Parse(PrecisionLevel);
                val = (int)Math.Log10(precision);
            }
            return val;
        }

        public string GetActualValue()
        {
            string theValue;
            // The digit count comes from ComplianceStep.GetPrecisionDigits, not from
            // mGetPrecisionDigits above.
            int digits = ComplianceStep.GetPrecisionDigits(this);
            if (ActualText != null && ActualText != "")
            {
                theValue = Eval.SubstituteVars(ActualText);
                
            }
            else if (ActualValue != null && ActualValue != "")
            {
                double actVal = mTest.Evaluator.Evaluate(ActualValue);
                // The numeric value is formatted in scientific form at that precision, and the
                // units are appended directly after it.
                theValue = Utils.FormatSci (actVal,digits) + GetUnits();
            }
            else
            {
                theValue = "";
            }

            return theValue;

        }

        public string GetUnits()
        {
            if(Units == null)
            {
                return "";
            }
            return Units;
        }

        override public bool ImplementPerformStep()
        // overrides TestStep
        {
            bool bSuccess = false;
            try
            {
                if (Settings.GetInstance().GetAutoReport())
                {
                    ComplianceStep ReportResult = new ComplianceStep();
                    
                    ReportResult.ActualDescriptor = Eval.SubstituteVars(ActualDescriptor);

                    ReportResult.Units = Units;
                    if (ActualText != null && ActualText != "")
                    {
                        ReportResult.ActualText = Eval.SubstituteVars(ActualText);
                        // A text result is copied into ActualValue as well, so the report shows
                        // the text and never counts it toward statistics.
                        ReportResult.ActualValue = ReportResult.ActualText;
                        ReportResult.SummaryReference = SummaryReference;
                        ReportResult.AccumulateStatistics = false;
                    }
                    else
                    {
                        try
                        {
                            ReportResult.DoubleActualValue = Eval.Evaluate(ActualValue);
                            ReportResult.ActualValue = ReportResult.DoubleActualValue.ToString(CultureInfo.InvariantCulture);
                            ReportResult.PrecisionLevel = PrecisionLevel;
                            ReportResult.SummaryReference = SummaryReference;
                            ReportResult.AccumulateStatistics = SummaryReference?ComputeSummaryStats:false;
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                            // An evaluation error is swallowed here, so the entry is still
                            // reported. It carries NaN and takes no part in statistics or the
                            // summary.
                            ReportResult.DoubleActualValue = Double.NaN;
                            ReportResult.ActualText = "";
                            ReportResult.ActualValue = "";
                            ReportResult.AccumulateStatistics = false;
                            ReportResult.SummaryReference = false;
                        }
                    }
                    
                    
                    

                    ReportResult.LinkText = LinkText;
                    ReportResult.LinkFile = LinkFile;
                    if (NeedImage == true)
                    {
                        // The image is linked to its result through ReportResult's hash code.
                        FireNewScopeImage(this, new ReportImageArgs(mTest, ReportResult, ReportResult.GetHashCode(), false));
                    }
                    FireNewResult(this, new ReportResultArgs(mTest, ReportResult, true));
 
                }

                // The step also counts as successful when auto-report is off and nothing is
                // reported.
                bSuccess = true;
            }
            catch (Test.UserCancelledTestException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error adding results to report\n");
            }
            return bSuccess;
        }

   }
}
