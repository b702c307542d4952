/*
 * Performs a test step that sounds a beep, with frequency and duration held as strings that may
 * contain variables.
 */
using System;
using System.Xml.Serialization;
using System.Runtime;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for BeepStep.
	/// </summary>
	public class BeepStep:TestStep
	{
        public string Frequency = "500";
		public string DurationMS="500";

        public BeepStep()
		{
			
		}

        public override bool ImplementPerformStep()
        {
            bool passed = false;
            try
            {
                // Variables are substituted, then the text is parsed as a double and truncated:
                // "440.9" becomes 440.
                int f = (int)(Double.Parse(base.Eval.SubstituteVars(this.Frequency)));
                int d = (int)(Double.Parse(base.Eval.SubstituteVars(this.DurationMS)));
                AgtAppUtilClass.Utils.Beep(f, d);
                passed = true;
            }
            catch (Exception e)
            {
                // Any parse or beep failure is reported here and the step returns false instead of
                // throwing.
                AppDebug.DoException(e,"Error Beeping.");
            }
            return passed;
        }
	}
}
