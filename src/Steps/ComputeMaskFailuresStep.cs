/*
 * Queries the connected instrument for the number of mask-test regions and for the failure count
 * of each region. Each region's count is stored as a numeric evaluator variable, along with their
 * total, under names built from StepDescriptor.
 */
using System;

using TestStepLib;
using TestStepLib.TestPlan;
using TestStepLib.Steps;
namespace TestStepLib.Steps
{
	public class ComputeMaskFailuresStep : TestStep
	{
		public override bool ImplementPerformStep()
		{
			bool r = false;
			try
			{
				AgtAppUtilClass.Sicl siclConnection = IOManager.I.GetConnection();

				if (StepDescriptor == null)
					throw new Exception("Cannot have ResultVar == null for ComputeMaskFailures" +
						" Step");

				string nregions = siclConnection.Query(":MTES:NREGIONS?");
				// Parsed as a float and then cast, so a floating-point reply such as "3.0" becomes
				// 3. The cast truncates toward zero.
				int num_regions = (int)(float.Parse(nregions));

				int total_failures = 0;
				for (int i = 0; i < num_regions; i++)
				{
					string region_failures = siclConnection.Query(":MTES:COUNT:FAILURES? REGION" + (i + 1));

					int failures = (int)(float.Parse(region_failures));

					total_failures += failures;

					// Regions are numbered from 1. With StepDescriptor "M1", region 2 is stored as
					// "M1_REG2Failures", and the total goes to "M1TotalFailures", which has no
					// underscore.
					Eval.SetVar(this.StepDescriptor + "_REG" + (i + 1) + "Failures",
						(double)failures);
				}

				Eval.SetVar(this.StepDescriptor + "TotalFailures",
					(double)total_failures);
				r = true;
			}
			catch (Exception e)
			{
				// DoException rethrows, so a failure propagates instead of returning false.
				AppDebug.DoException(e, "Error Computing Mask Test Failures.");
			}

			return r;

		}


	}

}
