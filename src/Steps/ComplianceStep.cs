using System;
using System.ComponentModel;
using System.Windows.Forms;
using AgtAppUtilClass;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for ComplianceStep.
	/// 
	/// This step type evaluates the measured value of ActualValue against PassTest or,
	/// if no PassTest is given, against PassLimits.
	/// </summary>
	public class ComplianceStep : TestStep
	{
		public string ActualDescriptor;
		public string DescriptorTag;
		public string ActualValue;
		public string ActualText;
		public bool NeedImage;
		public bool CircleRedPoints;
		public bool code;		
		public bool InsertAtFront;
		public double DoubleActualValue;
		public ComplianceLimits PassLimits;
		public string Units;
		public string DecimalPoints;
		public string PrecisionLevel;
		public string Margin;
		public bool ManualMargin;
		private string mImageCaption;
		private string mReportImageDescription;
					/// <summary>
					///  Text String to use for Compliance Step Description
					/// </summary>
					public  string ImageCaption 
					{
						get
						{
							if (mImageCaption != null)
							{
								// Variables are substituted on every read. If no caption is set,
								// ActualDescriptor is returned without substitution.
								return Evaluator.SubstituteVars(mImageCaption);
							}
							return ActualDescriptor;
						}											
						set{mImageCaption=value;}
					}
		
		public bool HasImage
		{
			get
			{
				return (Imagefile != null && Imagefile != "");
			}
		}
					/// <summary>
					///  Stores any limits that are variables
					/// </summary>
					public void SetLimitVariables() {
						if (PassLimits != null)
							PassLimits.SetLimitVariables(Eval);
					}
					/// <summary>
					/// Description to us in the Report
					/// </summary>
					public  string ReportImageDescription 
					{
						get
						{
							if (mReportImageDescription != null)
							{
								return Evaluator.SubstituteVars(mReportImageDescription);
							}
							// This falls back to ImageCaption, which in turn falls back to
							// ActualDescriptor.
							return ImageCaption;
						}											
						set{mReportImageDescription=value;}
					}
		public static int GetPrecisionDigits(ComplianceStep cs){
			return Utils.GetPrecisionDigits(cs.PrecisionLevel);
		}
		public static int GetPrecisionDigits(ReportMeasStep rs){
			return Utils.GetPrecisionDigits(rs.PrecisionLevel);
		}		
		/// <summary>
		/// True if step forms part of a permutation and its result should be
		/// used during accumulation for statistics
		/// </summary>
		public bool AccumulateStatistics 
		{
			get{return mAccumulateStatistics;}
			set{mAccumulateStatistics = value;}
		}
		/// <summary>
		/// True if actual value is result of an evaluation (as opposed to being
		/// text)
		/// </summary>
		public bool IsNumeric 
		{
			get
			{
				// Text takes precedence over a value. The step is numeric only when ActualText is
				// empty and ActualValue is present.
				return (ActualText == null || ActualText == "") && (ActualValue != null && ActualValue != "");
			}
		}
		public int TestID 
		{
			get{return mTest.Header.ID;}
		}
		public string GetUnits(){
			if (Units == null)
				return "";
			return Units;
		}
		private bool mAccumulateStatistics = true;
		public string GetTestDescriptor(Evaluator e, ComplianceStep cs)
		{
			// An explicit TestDescriptor wins. Otherwise the limits are refreshed from the step
			// before they describe the test.
			if (TestDescriptor != null && TestDescriptor != "")
				return Eval.SubstituteVars(TestDescriptor);
			if (PassLimits == null)
				return "";
			PassLimits.UpdateLimits(cs);
			return PassLimits.GetTestDescriptor(e, cs);
		}
		public string GetShortTestDescriptor(Evaluator e, ComplianceStep cs)
		{
			if (TestDescriptor != null && TestDescriptor != "")
				return Eval.SubstituteVars(TestDescriptor);
			if (PassLimits == null)
				return "";
			PassLimits.UpdateLimits(cs);
			return PassLimits.GetShortTestDescriptor(e, cs);
		}
		private string GetFormatString()
		{
			string s = "#,##0.####";	// Default formatting
			if (DecimalPoints != null)
			{
				int i=0;
				TranslateParam(DecimalPoints, ref i);
				// DecimalPoints fixes the number of decimals. For example, 3 gives "#,##0.000" and
				// 0 gives "#,##0". The default allows up to four optional decimals.
				s = "#,##0";
				if (i > 0)
					s += ".0";
				for(int j=1; j<i; j++)
					s += "0";
			}
			return s;
		}

		private void SaveScopeImage(ComplianceStep cstep, Test test)
		{
			FireNewScopeImage(this, new TestStep.ReportImageArgs(mTest, this, this.GetHashCode(), CircleRedPoints));
		}

		public override void Report()
		{
		}	
		public string PassTest = "";
		public bool SummaryReference = true;
		public bool UseEngineering = true;
		public bool Passed
		{
			get
			{
				bool bResult = false;
				if(PassTest != null && PassTest != "")
				{
					// NaN means no margin, and it leads to Margin being set to null below.
					DoubleMargin = double.NaN;
					try{
						if(ManualMargin && ManualMarginValue != null)
							DoubleMargin = Eval.Evaluate(ManualMarginValue);
						else
							if (!double.IsNaN(Nominal))
							{
								double measured = Eval.Evaluate(ActualValue);
								// The margin is the negative distance from Nominal. For example,
								// 10.2 measured against 10 gives -0.2.
								DoubleMargin = -Math.Abs(measured - Nominal);
							}
					}catch(Exception ex) { }
					// The step passes only when PassTest evaluates to exactly 1.0.
					bResult = Eval.Evaluate(PassTest) == 1.0; // Evaluate the PassTest test
				}
				else if(PassLimits != null)	// Otherwise, use old method for evaluating
				{
					if (AppDebug.QuickTest)
					{
						DoubleMargin = 0;
						Random r = new Random();	// Variable to calculate random number
						int	a = r.Next();
						int	b = Int32.MaxValue;
						PassLimits.UpdateLimits(this);
						PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
						// a/b lies in [0, 1), so the simulated value falls between DoubleMin and
						// DoubleMax. For example, min 1, max 3 and a ratio of 0.5 give 2.
						DoubleActualValue = ((a / ((double) b)) * (PassLimits.DoubleMax - PassLimits.DoubleMin)) + PassLimits.DoubleMin;
						bResult = PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
					}
					else
					{
						DoubleMargin = 0;
						PassLimits.UpdateLimits(this);
						DoubleActualValue = Eval.Evaluate(ActualValue);
						bResult = PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
					}
				}
				else
				{
					throw new Exception("No PassTest and no pass limits for this compliance step!\n");
				}
				// set limit margin var
				if (Double.IsNaN(this.DoubleMargin))
					this.Margin = null;
				else
					Margin = DoubleMargin.ToString("##0.0");
				return bResult;
			}
		}
		public string LinkText = "";		
		public string LinkFile = "";

		[XmlIgnore]
		public string Imagefile = "";

		public double Nominal = double.NaN;
		public string ManualMarginValue;
		public double DoubleMargin;
		/// <summary>
		/// Implements the performStep method.  This method is overridden
		/// and used to do the specific work of this type of step.
		/// NOTE: No GUI/UI code permitted in perfromStep!  This is
		/// not the main thread and the UI will not be updated properly.
		/// </summary>
		public override bool ImplementPerformStep()
		{
			bool bMeasurementResult=false;
			bool bReportResult =false;

			try
			{
				if(PassLimits != null)
				{
					
					this.PassLimits.UpdateLimits(this);
				}
				// Evaluate Pass/Fail
				bMeasurementResult = this.Passed;

				// See if the step requires a scope image (NEVER SET)
				bool bTempSCOPE_IMAGE = false;

				if(this.NeedImage && !bTempSCOPE_IMAGE)
				{
					this.SaveScopeImage(this, this.mTest);
				}

				// The return value reports that evaluation completed, not that the step passed. A
				// failing measurement still returns true, and only an exception returns false.
				bReportResult = true;
			}
			catch(Exception e)
			{
				AppDebug.DoException(e, 
									 "Error in Compliance Step.\n"
									 + "PassTest = " + PassTest);
			}
			
			
			// A result is fired only when auto-reporting is on and evaluation did not throw.
			if(bReportResult && Settings.GetInstance().GetAutoReport())
			{
				this.FireNewResult(this, bMeasurementResult);
			}		
	
			return bReportResult;
		}

		public string TestDescriptor="";
		/// <summary>
		/// Indicates if this step is a compliance result (as opposed to an informational
		/// result).
		/// </summary>
		internal bool IsComplianceResult 
		{
			get
			{
				string s = GetTestDescriptor(Evaluator, this);
				// A step counts as a compliance result exactly when its test descriptor is
				// non-empty.
				return (s != null) && (s != String.Empty);
			}
		}
		public int RealDecimalPoints
		{
			get
			{
				int decimalPoints=0;
				TranslateParam(DecimalPoints, ref decimalPoints);
				return decimalPoints;
			}
		}

		public ComplianceStep()
		{
		}
	}
}
