/*
 * Passes the signal check when PassCondition, after parameter translation, evaluates to exactly 1.
 */
using AgtAppUtilClass;

namespace TestStepLib.Steps
{public class SigCheckManual: CheckSignalStep
	{ public string PassCondition;
		public SigCheckManual()
        {
        }

        override protected bool ImplementCheck(Sicl IO)
        {
            string sPassCondition = "";
            TranslateParam(PassCondition, ref sPassCondition);
            double dPass= Eval.Evaluate(sPassCondition); 
            // Any other value, including 2 or 0.5, fails the check.
            return dPass==1;
        }
       }
   }
