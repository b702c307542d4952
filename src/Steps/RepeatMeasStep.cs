/*
 * Takes a repeated instrument reading and stores its statistics. It sends the substituted
 * MeasQuery RepCount times over the shared connection and scales each reply by Multiplier. It
 * tracks the minimum, maximum and running sum, then writes min, max, mean, count and the last
 * reading into evaluator variables named from StatsVar. A user cancel is passed on; any other
 * error is reported and the step returns false.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using AgtAppUtilClass;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Readmeas with statistics
	/// </summary>
	public class RepeatMeasStep : TestStep
	{
		public string RepCount = "100.0";
		public string Multiplier = "1.0";

		public string MeasQuery;		
		public string StatsVar;

		public RepeatMeasStep()
		{
		}

		public override bool ImplementPerformStep()
		{			
			return DoRepeatMeasStep(this);
		}

		// Readmeas
		public bool DoRepeatMeasStep(RepeatMeasStep repeatmeas)
		{
			float min = float.MaxValue;
			float max = float.MinValue;
			bool bQueryresult = false;
			try
			{
				Sicl Io = IOManager.I.GetConnection();					
				FireStatusChanged("Performing automated step (Sending Data)...","", mStatusInfo);
				float f = 0;
				float fMean = 0;
				string mq;
				mq = Eval.SubstituteVars(repeatmeas.MeasQuery);
				double m;
				m = Eval.StringToDouble(repeatmeas.Multiplier);
				int count;
				count = Eval.StringToInt(repeatmeas.RepCount);
				for(int i=0;i<count;i++)
				{
					string resp;
					resp = Io.Query(mq);
					CheckForCancel();
					if(resp == null || resp == "")
						throw new Exception("timeout issuing query: " + mq);
					// Parsed with the invariant culture, so a reply of "1.5E-3" with multiplier
					// "1000" gives 1.5.
					f = (float) (double.Parse(resp, CultureInfo.InvariantCulture) * m);
					if(f < min)
						min=f;
					if(f > max)
						max=f;
					Console.WriteLine("Measured " + mq + " = " + f + "\n");
					fMean +=f;
				}
				// With a count of zero no query is sent, the mean is 0/0 (NaN), and min and max
				// keep their starting extremes.
				float fresult = fMean/count;
				Eval.SetVar(repeatmeas.StatsVar+"_min", (double)min);
				Eval.SetVar(repeatmeas.StatsVar+"_max", (double)max);
				Eval.SetVar(repeatmeas.StatsVar+"_mean", (double)fresult);
				Eval.SetVar(repeatmeas.StatsVar+"_count", (double)count);
				// The bare StatsVar name receives the final reading, not the mean.
				Eval.SetVar(repeatmeas.StatsVar, (double)f);
				FireStatusChanged("Performing automated step (Done).","", mStatusInfo);
				bQueryresult = true;
			}
			catch(Test.UserCancelledTestException e)
			{
				// Rethrown so a cancel is not absorbed by the general handler below.
				throw e;
			}
			catch(Exception ex)
			{
				AppDebug.DoException(ex, "Error Repeating Meas Step to Scope.");
			}
			return bQueryresult;
		}
	}
}
