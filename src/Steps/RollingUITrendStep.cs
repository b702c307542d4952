/*
 * Sends the oscilloscope commands that select the trend waveform and request its data, then reads
 * one binary item off the response before stepping PercentComplete through RepCount repetitions.
 * Any exception is reported through AppDebug and the step returns false.
 */
using System;
using AgtAppUtilClass;


namespace TestStepLib.Steps
{
    public class RollingUITrendStep : TestStep
    {
        public int RepCount;
        public double DelayStart;
        public double DelayIncrement;
        public string DestinationMemory;

        public override bool ImplementPerformStep()
        {
            bool success = false;
            try
            {
                AgtAppUtilClass.Sicl sicl = IOManager.I.GetConnection();

                FireStatusChanged("Performing automated step (Sending Data)...", "", mStatusInfo);

                // setup scope to give us trend
                sicl.Output(":WAVEFORM:SOURCE MTREND");

                // go get trend now
                sicl.Output(":WAVEFORM:DATA?");

                // eat off header stuff
                int valint = 0;
                // Reading one item into valint consumes the start of the response before anything
                // else reads from the connection.
                sicl.ReadBinary(1, ref valint);


                // With RepCount 4, PercentComplete takes 0, 0.25, 0.5 and 0.75; a zero or negative
                // RepCount skips the loop and leaves PercentComplete unchanged.
                for (int repCount = 0; repCount < RepCount; repCount++)
                {
                    // NOTE repCount starts at zero. no +1 needed to eval percentage below
                    double pc = (((double)repCount) * 1.0 / ((double)RepCount));
                    PercentComplete = pc;
                }

                success = true;
            }
            catch (Exception e)
            {
                // success is still false here, so the caller sees a failed step instead of an
                // exception.
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");
            }
            return success;
        }

    }
}
