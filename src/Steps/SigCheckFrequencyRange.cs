using System;

namespace TestStepLib.Steps
{
    public class SigCheckFrequencyRange : CheckSignalStep
    {
        public double MinFreq;
        public double MaxFreq;
        public string Signal;
        public int NumAcqs;

        public SigCheckFrequencyRange()
        {
            // Default mAllowNext to true, subclasses can override it
            // when needed.
            mAllowNext = true;
        }


        // Parameters may be passed in as lvars or channels, so make
        //   sure all lvars are resolved before doing the comparisons
        protected override bool ImplementCheck(AgtAppUtilClass.Sicl IO)
        {
            string sig = null;

            TranslateParam(Signal, ref sig);  // Convert Signal to string

            // Every one of NumAcqs readings must lie within [MinFreq, MaxFreq], inclusive. If
            // NumAcqs is zero or negative, no query is made and the check passes.
            for (int i = 0; i < NumAcqs; i++)
            {
                string freqres = IO.Query(":DIG;MEAS:FREQ? " + sig);

                // Convert freq string to double
                Double freq = Double.Parse(freqres);

                // Compare against Min/Max
                if ((freq < MinFreq) || (freq > MaxFreq))
                {
                    // The first out-of-range reading fails the check without taking the remaining
                    // acquisitions.
                    return false;
                }
            }

            return true;
        }
    }

    public class RepeatComplianceStep
    {
        public int RepCount;
        public int GoBack;
        public string StatsVar;

        public RepeatComplianceStep()
	    {
	    }
    }
}
