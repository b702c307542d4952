using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Mask Run Until step, used to run the mask for a specific number of cycles
    /// forever, or until a failure occurs.  Useful for long-running mask tests.  Mask
    /// Test must be enabled and a valid mask file already loaded and aligned.
    /// </summary>
	public class MaskRunUntilStep : TestStep
	{

        public enum StopOnFailureType
        {
           AnyWaveformFailsAny  = 0, // Stop on any waveform fail
           AnyWaveformFailsAll  = 1, // Stop if any waveform fails all regions
           AnyWaveformPassesAll = 2, // Stop if any waveform passes all regions (end of mask test)
        }

        public enum RunUntilType
        {
            Forever  = 0, // Run forever until stopped by failure condition
            Waveforms= 1, // Run for n waverforms
            Time     = 2, // Run for x hours  y minutes  z seconds
        }

        public enum FailConditionType
        {
            AnyWaveformsFailures = 0, // Fail the step if any waveforms failed the mask test
            NoneFailedCondition  = 1, // Fail the step if no failures occured
            NonePassedCondition  = 2, // Fail the step if no waveforms passed (useful for testing failures)
        }

        /// <summary>
        /// Parsed by TranslateParam; for Waveforms it is the count sent as the :MTES:RUMODE
        /// argument and used as the loop limit.
        /// </summary>
        public string RunUntilLimit;  // the number of waveforms or time limit that we are running

        public RunUntilType RunUntil;

        public bool StopOnFailure;

        public StopOnFailureType StopOnFailureCondition;

        public FailConditionType StepFailureCondition;


        /// <summary>
        /// Each pass takes one :DIG acquisition and then reads the mask counters. The loop ends
        /// when the limit is reached or the stop condition is met. Any exception makes the step
        /// return false, including Time mode, which throws on the first pass.
        /// </summary>
        public override bool ImplementPerformStep()
        {
            bool status = false;

            try
            {

                AgtAppUtilClass.Sicl scope = IOManager.I.GetConnection();
                
                // set the cycle count/time
                double maxWaveforms = 0;
                TranslateParam(RunUntilLimit, ref maxWaveforms);

                switch (RunUntil)
                {
                    case RunUntilType.Waveforms: 
                        scope.Output(":MTES:RUMODE WAVEFORMS, " + maxWaveforms);
                        break;
                    case RunUntilType.Time: 
                        scope.Output(":MTES:RUMODE TIME, " + maxWaveforms);
                        break;
                    case RunUntilType.Forever: 
                    default:
                        scope.Output(":MTES:RUMODE FOREVER");
                        break;

                }

                // Get the number of mask regions
                string response = scope.Query(":MTES:NREGIONS?");
                // Read as a float and then truncated, so a reply of "+2.00000E+00" gives 2
                // regions.
                int numRegions = (int)float.Parse( response );

                // Update the UI Progress
                FireStatusChanged("Acquiring Signal.  Please Wait...",
                                   "Acquiring Signal...",
                                   mStatusInfo);

                // Start Mask test
                int totalFailures = 0;

                // Mask testing is started before the first :DIG, so that acquisition is counted.
                scope.Output(":MTES:START");
                
                // collect some waveforms
                scope.Output(":DIG");
                bool haveFailures = false;
                bool allPassed = true;

                int[] prevResults = new int[24];
                for (int i=0; i<24; i++)
                    prevResults[0] = 0;

                // Starts at 0, so in AnyWaveformPassesAll mode a first failure count of 0 ends the
                // loop at once.
                float prevFailures = 0;
                // monitor the results
                while (true)
                {
                    // Check if we are finished
                    bool testingFinished = false;
                    switch (RunUntil)
                    {
                        case RunUntilType.Time:
                            throw (new Exception("Run Until Time not yet implemented"));
                        case RunUntilType.Waveforms:
                            float numWaveforms = float.Parse(scope.Query(":MTES:COUNT:WAVEFORMS?"));
                            // Strictly greater: with a limit of 100 the loop runs until the
                            // counter reports 101.
                            testingFinished = (numWaveforms > maxWaveforms);
                            break;
                        case RunUntilType.Forever: 
                            break;
                            
                    }
                    if (testingFinished)
                    {
                        break;
                    }
                        
                    // Check for failures
                    float numFailures = float.Parse( scope.Query(":MTES:COUNT:FWAVEFORMS?"));
                    
                    if( this.StopOnFailureCondition == StopOnFailureType.AnyWaveformPassesAll)
                    {
                        haveFailures = numFailures > 0;
                        // An unchanged failure count means the latest acquisition added no failing
                        // waveform, so this mode stops there.
                        if( numFailures == prevFailures) break;// if it hasn't changed since last query, end now. 
                        else prevFailures = numFailures;
                    }
                    else if (numFailures > 0)
                    {
                        haveFailures = true;

                        if (StopOnFailureCondition == StopOnFailureType.AnyWaveformFailsAny)
                        {
                            allPassed = false;
                            break;
                        }
                        else if (StopOnFailureCondition == StopOnFailureType.AnyWaveformFailsAll)
                        {
                            // Cleared by any region with zero failures or a count unchanged since
                            // the previous pass. The step stops only if every region gained
                            // failures on this pass.
                            bool someRegionPassed = true;
                            for (int Region = 0; Region < numRegions; Region++)
                            {
                                // find the number of failures
                                string result = scope.Query( ":MTES:COUNT:FAILURES? REGION" + (Region + 1));

                                int result_i = (int)float.Parse( result );
                                if (result_i == 0 || // there must be at least 1 failure in all of the regions
                                    prevResults[Region] == result_i) // the waveform is different from the waveform that previously failed
                                {
                                    someRegionPassed = false;
                                }
                                prevResults[Region] = result_i;

                                totalFailures += result_i;
                            }
                            if (someRegionPassed)
                            {
                                allPassed = false;
                                break;
                            }
                        }
                    }

                    // Continue the test
                    scope.Output(":DIG");
                }

                status = true;
                // NonePassedCondition has no case here and takes the default branch.
                switch (StepFailureCondition)
                {
                    case FailConditionType.NoneFailedCondition:
                        // allPassed becomes false only when the loop broke on a failure condition.
                        status = !allPassed;  // The desired behavior when the DUT should have passed the mask test (any mode)
                        break;
                    case FailConditionType.AnyWaveformsFailures:
                    default:
                        status = !haveFailures;  
                        break;
                }
            }
            catch (Exception ex)
            {
                AppDebug.DoException(ex, "Error Performing Automated Mask Test.");
            }
            return status;
        }
	}

}
