/*
 * Evaluates the level and hysteresis expressions and substitutes variables into the signal name.
 * It then sends one threshold-definition command whose upper, middle and lower values are the
 * level plus hysteresis, the level, and the level minus hysteresis.
 */
using System;
using System.Windows.Forms;
using System.Media;
using TestStepLib;


namespace TestStepLib.Steps
{
	public class SetThresholdsStep : TestStep
	{
		//Serializable Members
		public enum ThreshMethod {LEVEL_HYSTERESIS};
		/// <summary>
		/// Level and Hysteresis are expressions for the step's Evaluator. Either one left null
		/// counts as 0.0.
		/// </summary>
		public string Level;
		public string Hysteresis;
		public string Signal;
		public ThreshMethod Method;

		public override bool ImplementPerformStep()
		{
			bool r = false;

			try
			{
				double level = 0.0;
				if (Level != null)
					level = this.Evaluator.Evaluate(Level);
				double hyst = 0.0;
				if (Hysteresis != null)
					hyst = this.Evaluator.Evaluate(Hysteresis);
				string sigStr = null;
				if (Signal != null)
					sigStr = this.Evaluator.SubstituteVars(Signal);

				AgtAppUtilClass.Sicl siclConnection = IOManager.I.GetConnection();

				if (Method == ThreshMethod.LEVEL_HYSTERESIS)
				{
					// Level 2 with hysteresis 0.5 sends "2.5, 2, 1.5, " followed by the signal. A
					// null Signal leaves the command ending in ", ".
					string cmd = ":MEAS:DEF THR, VOLT, " +
						(level + hyst) + ", " +
						(level) + ", " +
						(level - hyst) + ", " +
						sigStr;

					siclConnection.CheckOutput(cmd);
				}
				else
				{
					// Any Method value other than LEVEL_HYSTERESIS is rejected before anything is
					// sent.
					throw new Exception("Threshold method not supported: " + Method);
				}
				r = true;
			}
			catch (Exception e)
			{
				AppDebug.DoException(e, "Error Windowing Data");
			}

			return r;
		}
	}
}
