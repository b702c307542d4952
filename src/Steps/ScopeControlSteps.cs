/*
 * Runs a mask test on an oscilloscope as a test step and reports the results. DoMaskTestStep can
 * align the mask, sets the run-until criterion from one of three settings, starts the test and
 * then polls in WaitUntilWaveform or WaitUntilTimeOrUI until the test is done. It then reads the
 * failure count of each region, stores the counts as evaluator variables, and raises a
 * failure-detail result and an image result. The connection's FailOnIclearTimeout flag is switched
 * off while waiting and restored in the finally block. RemoveMarkersStep only removes markers over
 * the shared connection.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;

using AgtAppUtilClass;


namespace TestStepLib.Steps
{
    public class RunMaskTestStep : TestStep
    {
		/// <summary>
		/// These count and time settings are strings because each one passes through
		/// Eval.SubstituteVars before parsing, so each can hold variable references.
		/// </summary>
		public string			NumWaveforms="1";
        public string			NumUIs="1";
        public string			Time="1.0";
        [XmlElement("RunUntilType")]
        public MaskRunUntilType	mRunUntilType=MaskRunUntilType.WAVEFORMS;
        /// <summary>
        /// Prefix for the variables written after the run. For example, "MTest" yields
        /// "MTest_REG1Failures" and so on, plus "MTestTotalFailures".
        /// </summary>
        public string			MaskFailureVar="MTest";
        public bool				Align = false;
        public bool				ReportResults=true;
        public bool				ReportNumWaveforms=true;
        public bool             ReportOnly = false;
        public bool				NeedImage = true;
        public bool				RemoveMarkers = true;
        /// <summary>
        /// Milliseconds slept between polls in WaitUntilWaveform only; the time/UI loop uses a
        /// fixed 100 ms.
        /// </summary>
        public int				WaitForMaskSleep = 500;
        /// <summary>
        /// Translated into the description prefix of the reported results, and also used as the
        /// image caption when no caption is set.
        /// </summary>
        public string			ReportResultsBaseVar;

        public enum MaskRunUntilType
        {
            WAVEFORMS,
            TIME,
            UNIT_INTERVALS
        }

        /// <summary>
        /// The delegate is called right after the mask test starts, before any averaging restart
        /// and before waiting. It is skipped in ReportOnly mode.
        /// </summary>
        public delegate void SiclVoidDelegate(Sicl IO);
        SiclVoidDelegate mPostStartDelegate = null;
        public void SetPostStartDelegate(SiclVoidDelegate d)
        {
            mPostStartDelegate = d;
        }

        string mImageCaption;
        /// <summary>
        /// Variables are substituted on every read, so the caption reflects their values at report
        /// time rather than when it was set.
        /// </summary>
        public string ImageCaption
        {
            get 
            {
                if (mImageCaption != null)
                {
                    return Evaluator.SubstituteVars(mImageCaption);
                }
                else return Eval.SubstituteVars(ReportResultsBaseVar);
            }
            set
            {
                mImageCaption = value;
            }
        }

        string mReportImageDescription;
        /// <summary>
        /// An explicit description is returned without substitution; otherwise the substituted
        /// ImageCaption is returned.
        /// </summary>
        public string ReportImageDescription
        {
            get
            {
                if (mReportImageDescription != null)
                {
                    return mReportImageDescription;
                }
                else return ImageCaption;
            }
            set
            {
                mReportImageDescription = value;
            }
        }

        public override bool ImplementPerformStep()
        {
            return DoMaskTestStep(this);
        }

        /// <summary>
        /// Returns true only if every step completes. Any exception, including the validation
        /// errors thrown below, goes to AppDebug.DoException and the method returns false. Some
        /// settings are read from maskStep and others from this instance; ImplementPerformStep
        /// passes this, so both refer to the same object.
        /// </summary>
        public bool DoMaskTestStep(RunMaskTestStep maskStep)
        {
            bool rslt = false;
            Sicl IO = IOManager.I.GetConnection();
            // Saved so that the finally block can restore the connection flag that the wait loops
            // change.
            bool oldFailOnIclearTimeout = IO.FailOnIclearTimeout;

            try
            {
                string eval="";
                // eval receives the translated base variable, which becomes the prefix of the
                // result descriptions below.
                TranslateParam(ReportResultsBaseVar, ref eval);
                if(maskStep.Align)
                {
                    FireStatusChanged("Aligning mask.  Please Wait...", "Aligning Mask...", mStatusInfo);
                    IO.Query(":MTES:ALIGN;*OPC?");
                }
                // In ReportOnly mode no run is configured or started; only the counts already on
                // the scope are read and reported.
                if (!ReportOnly)
                {
                    string rpntWfms;
                    int numWaveforms = 0;
                    int numUIs = 0;
                    double time = 0;
                    FireStatusChanged("Performing Mask Test.  Please Wait...", "Performing Mask Test...", mStatusInfo);
                    switch (mRunUntilType)
                    {
                        case MaskRunUntilType.WAVEFORMS:
                            rpntWfms = Eval.SubstituteVars(maskStep.NumWaveforms);
                            // The count is parsed as a float and truncated, so "2.9" gives 2.
                            // Inputs such as "0.5" truncate to 0 and raise the error below.
                            numWaveforms = (int)float.Parse(rpntWfms);
                            if (numWaveforms > 0)
                            {
                                IO.Output(string.Format(":MTES:RUMODE WAVEFORMS, {0}", numWaveforms));
                            }
                            else
                            {
                                Exception e = new Exception("Please specifies > 0 waveforms for the Mask Test Run Until criteria");
                                throw e;
                            }
                            break;
                        case MaskRunUntilType.TIME:
                            rpntWfms = Eval.SubstituteVars(maskStep.Time);
                            // Parsed with the invariant culture so that "1.5" reads the same in
                            // any locale; the error text treats the value as minutes.
                            time = float.Parse(rpntWfms, CultureInfo.InvariantCulture);
                            if (time > 0)
                            {
                                IO.Output(string.Format(CultureInfo.InvariantCulture, ":MTES:RUMODE TIME, {0}", time));
                            }
                            else
                            {
                                Exception e = new Exception("Please specifies > 0 minute for the Mask Test Run Until criteria");
                                throw e;
                            }
                            break;
                        case MaskRunUntilType.UNIT_INTERVALS:
                            rpntWfms = Eval.SubstituteVars(maskStep.NumUIs);
                            numUIs = (int)float.Parse(rpntWfms);
                            if (numUIs > 0)
                            {
                                IO.Output(string.Format(":MTES:RUMODE UI, {0}", numUIs));
                                //make sure we got a valid command back
                                string err = IO.Query(":SYST:ERR?");
                                if (int.Parse(err) != 0)
                                {
                                    Exception e = new Exception("Must set the correct condition to use Run Until Unit Interval in mask test.");
                                    throw e;                                    
                                }

                            }
                            else
                            {
                                Exception e = new Exception("Please specifies > 0 Unit Interval for the Mask Test Run Until criteria");
                                throw e;
                            }
                            break;
                    }

                    double aveCount = 0;
                    // The averaging state is read before starting, because the averaged case below
                    // needs a stop and a restart.
                    bool averaging = IO.QueryBool(":ACQ:AVER?");
                    if(averaging)
                        aveCount = double.Parse(IO.Query(":ACQ:AVER:COUNT?"));

                    IO.Output(":DISP:CGRADE ON");
                    string persistence = IO.Query(":DISP:PERSISTENCE?");
                    IO.Output(":MTES:START");

                    // now call the post-start stuff, if any
                    if (mPostStartDelegate != null)
                        mPostStartDelegate(IO);


                    // Runs only when averaging is on with a positive count. Persistence is cycled
                    // through minimum and infinite and then set back to the value read before the
                    // start, after which acquisition runs again.
                    if (aveCount > 0)
                    {
                        // resetting averaging count will start the run
                        // we need to stop first
                        IO.Output(":STOP;:CDIS;:DIG;");
                        IO.Output(":DISP:PERSISTENCE MINIMUM");
                        IO.Output(":DISP:PERSISTENCE INFINITE");
                        IO.Output(":DISP:PERSISTENCE " + persistence);//now set it back to the original user value :(
                        IO.Output(":RUN");
                    }


                    // The wait loops catch timeouts and issue device clears themselves, so the
                    // flag is off only until the finally block.
                    IO.FailOnIclearTimeout = false;//Do not throw execption
                    switch (mRunUntilType)
                    {
                        case MaskRunUntilType.WAVEFORMS:
                            WaitUntilWaveform(IO, numWaveforms);
                            break;
                        case MaskRunUntilType.TIME:
                        case MaskRunUntilType.UNIT_INTERVALS:
                            WaitUntilTimeOrUI(IO);
                            break;
                    }
                }

                // The result queries below use a 20-second timeout, replacing the 10 seconds that
                // the waveform wait loop may have set.
                IO.Timeout = 20000;

                string rpntrslt = IO.Query(":MTES:NREGIONS?");
                // Regions are numbered from 1 in both the query and the variable names, so the
                // loop index is offset by one.
                int numregions = (int)float.Parse(rpntrslt);
                int totalFailures = 0;

                int i;

                for (i = 0; i < numregions; i++)
                {
                    string region = IO.Query(":MTES:COUNT:FAILURES? REGION" + (i + 1));
                    int numFailures = (int)float.Parse(region);
                    totalFailures += numFailures;
                    // For example, a MaskFailureVar of "MTest" with 3 failures in region 2 sets
                    // "MTest_REG2Failures" to 3.
                    Eval.SetVar(maskStep.MaskFailureVar + "_REG" + (i + 1) + "Failures", (double)numFailures);
                }

                string descPrefix = eval;
                // With eval "Lane1" the prefix becomes "Lane1 -- "; with an empty eval the prefix
                // stays empty.
                if (eval != "")
                    descPrefix += " -- ";

                if(maskStep.ReportResults && ReportNumWaveforms)
                    ReportFieldValue(descPrefix + " #Waveforms Tested", IO.Query(":MTES:COUNT:WAVEFORMS?"));

                if(maskStep.ReportResults)
                {
                    // The detail table is built only when there are failures; a clean run reports
                    // just the waveform count and the image.
                    if (totalFailures > 0)
                    {
                        string header = "REGION   ";
                        string results = header + "#FAILURES\n";
                        for (int j = 0; j < numregions; j++)
                        {
                            string param = maskStep.MaskFailureVar + "_REG" + (j + 1) + "Failures";
                            // The region column is padded to the 9-character header width, so
                            // region 1 with 3 failures becomes "1        3" followed by a newline.
                            results += ("" + (j + 1)).PadRight(header.Length) + 
                                string.Format("{0:g}\n", Eval.GetVar(param));
                        }
                        // A text-only result marked as code with no image, raised through
                        // FireNewResult.
                        ComplianceStep reportStep = new ComplianceStep();
                        reportStep.SetObjRefs(Eval, mTest);
                        reportStep.NeedImage = false;
                        reportStep.code = true;
                        reportStep.ActualDescriptor = descPrefix + "Failure Details";
                        reportStep.ActualText = results;
                        reportStep.ImageCaption = ImageCaption;
                        reportStep.AccumulateStatistics = false;
                        reportStep.SummaryReference = false;
                        reportStep.ReportImageDescription = ReportImageDescription;

                        // since this is synced, we have to set its test to real test
                        reportStep.Test = mTest;

                        FireNewResult(reportStep, new ReportResultArgs(mTest, reportStep, true));
                    }                                        
                }

                if (NeedImage)
                {
                    if (RemoveMarkers)
                    {
                        Utils.RemoveMarkers(IO);
                    }
                    System.Text.StringBuilder desc = new System.Text.StringBuilder();
                    desc.Append(ImageCaption);

                    // For example, caption "Eye" with 5 failures gives "Eye -- 5 FAILURES"; with
                    // none it gives "Eye -- No Failures".
                    if (totalFailures > 0)
                    {
                        desc.Append(" -- ");
                        desc.Append(totalFailures);
                        desc.Append(" FAILURES");
                    }
                    else
                    {
                        desc.Append(" -- No Failures");
                    }

                    ComplianceStep imageStep = new ComplianceStep();
                    imageStep.SetObjRefs(Eval, mTest);
                    imageStep.NeedImage = true;
                    imageStep.code = false;
                    imageStep.ActualDescriptor = desc.ToString();
                    imageStep.ImageCaption = desc.ToString();
                    imageStep.AccumulateStatistics = false;
                    imageStep.SummaryReference = true;
                    imageStep.ReportImageDescription = ReportImageDescription;

                    // since this is synced, we have to set its test to real test
                    imageStep.Test = mTest;

                    // Use this special call to get sequential ScopeImages to count up rather
                    // than staying the same at "999999900".
                    FireNewScopeImage(this, new ReportImageArgs(mTest, imageStep, mTest.Header.ID, false));	// Image goes with 
                    // this step

                    FireNewResult(imageStep, new ReportResultArgs(mTest, imageStep, true));
                }

                // Set on every successful path, including ReportOnly mode, so later steps can
                // branch on the total.
                Eval.SetVar(maskStep.MaskFailureVar + "TotalFailures", (double)totalFailures);
                FireStatusChanged("Mask Test Complete.", "Mask Test Complete.", mStatusInfo);
                rslt = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Performing Automated Mask Test.");
            }
            finally
            {
                IO.FailOnIclearTimeout = oldFailOnIclearTimeout;
            }
            return rslt;
        }

        /// <summary>
        /// Polls the tested-waveform count until it reaches NumWaveforms. Each parsed count is
        /// capped at the target, and an OverflowException maps to int.MaxValue, which ends the
        /// loop. Any other parse error is shown and leaves count unchanged, so polling goes on.
        /// </summary>
        void WaitUntilWaveform(Sicl IO, int NumWaveforms)
        {
            string rslt = IO.Query(":MTES:COUNT:WAVEFORMS?");
            // Every later poll in this loop uses a 10-second timeout.
            IO.Timeout = 10000;
            int count = 0;
            try
            {
                float rpntCount = float.Parse(rslt);
                if (rpntCount > NumWaveforms) rpntCount = NumWaveforms;
                count = (int)rpntCount;
            }
            catch (System.OverflowException)
            {
                // assume it means the count is max int
                count = int.MaxValue;
            }
            catch (Exception e)
            {
                AppDebug.ShowException(e, "Error Parsing Num Mask Waveforms", "Error Parsing Num Mask Waveforms");
            }
            // Counts consecutive query timeouts and resets to zero after each successful query.
            int tDot=0;//for time out waveform? query
            while (count < NumWaveforms)
            {
                System.Threading.Thread.Sleep(WaitForMaskSleep);
                // Called on every pass, so cancelling takes effect within one sleep interval.
                CheckForCancel();
                bool devClear;
                try
                {
                    devClear = false;
                    // On a timeout rslt is not reassigned and keeps the previous reply, so the
                    // parse below reuses the last known count.
                    rslt = IO.Query(":MTES:COUNT:WAVEFORMS?");
                    tDot = 0;//query succeeded -- reset timeout counter
                }
                catch (Sicl.SiclIOTimeoutException)
                {
                    devClear = true;
                    IO.DeviceClear();
                }
                if (rslt == null)
                {
                    throw new Exception("timeout issuing mask test query");
                }
                try
                {
                    float rpntCount = float.Parse(rslt);
                    if (rpntCount > NumWaveforms) rpntCount = NumWaveforms;
                    count = (int)rpntCount;
                }
                catch (System.OverflowException)
                {
                    // assume it means the count is max int
                    count = int.MaxValue;
                }
                catch (Exception e)
                {
                    AppDebug.ShowException(e, "Error Parsing Num Mask Waveforms", "Error Parsing Num Mask Waveforms");
                }
                string timeout = "";
                if(devClear)
                {
                    tDot++;
                    // Shows tDot % 10 dots: 3 timeouts show "...", and the tenth shows none.
                    for(int da=tDot%10;da>0;da--)
                        timeout+=".";
                    IO.DeviceClear();
                }

                // The final argument is true only while no waveform has been counted yet.
                FireStatusChanged("Waiting for Mask Test... (" + count + " / " + NumWaveforms + ") tested" + timeout, "Performing Mask Test...", mStatusInfo, count == 0);

            }
        }

        /// <summary>
        /// Polls the running query every 100 ms and stops once the reply parses to 0 or less. A
        /// reply that is not an integer throws and ends the step through the caller's catch block.
        /// The status text cycles through four spinner characters.
        /// </summary>
        void WaitUntilTimeOrUI(Sicl IO)
        {
            int running = 1;
            char[] pulse = {'-','/','|','\\'};
            int i = 0;

            while (running > 0)
            {
                CheckForCancel();
                System.Threading.Thread.Sleep(100);

                string rslt = IO.Query(":MTESt:RUNning?");
                running = int.Parse(rslt);

                FireStatusChanged("Waiting for Mask Test...[" + pulse[i++ % pulse.Length] + "]", "Performing Mask Test...", mStatusInfo, false);

            } 
        }

    }
    /// <summary>
    /// A standalone step that removes markers on the shared connection. It returns false and
    /// reports the exception if that fails.
    /// </summary>
    public class RemoveMarkersStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            bool rslt = false;
            try
            {
                Sicl IO = IOManager.I.GetConnection();
                Utils.RemoveMarkers(IO);
                rslt=true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");
            }
            return rslt;
            
            
        }
    }
}
