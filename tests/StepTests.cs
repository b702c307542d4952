/*
 * Runs each kind of test step through Program.Run on a config folder generated per run, and reads
 * its effect back: the state of the scope connection, evaluator variables, config variables,
 * reported trial items and console text. mRun wraps steps into test 1; mRunTests writes the config
 * folder with the scope's canned query responses and extra files and captures the console into
 * mConsole; mRunCommaCulture repeats a run under de-DE; mRunFails returns the exception.log a
 * failed run leaves. Evaluator.Instance and Config keep their values between runs, so names
 * expected to stay unset, such as after, must not be set by any step in any test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using TestStepLib;
using TestStepLib.Example;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>
   /// Each step type run on a test list through the example program, its effect read back:
   /// the scope stand-in's settings, variables, config variables, reported results, console.
   /// </summary>
   public class StepTests
   {
      /// <summary>
      /// Start of the xsi:type attribute that picks each step's class; every step string adds the
      /// quoted type name.
      /// </summary>
      private const string X = "xsi:type=";
      private string mConsole;
      /// <summary>
      /// One device folder per test instance; the reports and exception logs of its runs collect
      /// there.
      /// </summary>
      private string mDeviceDir = TestDirs.NewDeviceDir();

      // Runs one test (id 1) holding the steps on a scope with those responses ('|' for the tab);
      // files: path (in the config folder), text pairs.
      private ComplianceReporter mRun(string steps, string scope, params string[] files)
      {
         // The test gets ID 1, the ID mItem reads results under.
         return mRunTests("<Test><Header><ID>1</ID><Name>T1</Name><Tag>T1</Tag></Header><Steps>" + steps + "</Steps></Test>", scope, files);
      }

      private ComplianceReporter mRunTests(string tests, string scope, params string[] files)
      {
         // Responses are given as query|answer lines; each | becomes a tab before NewConfigDir
         // gets the table.
         string config = TestDirs.NewConfigDir(tests, scope.Replace("|", "\t"));
         // files alternates a path inside the config folder and its text, so an odd count throws
         // on the last path.
         for (int i = 0; i < files.Length; i += 2)
            File.WriteAllText(Path.Combine(config, files[i]), files[i + 1]);
         TextWriter console = Console.Out;
         StringWriter output = new StringWriter();
         Console.SetOut(output);
         try
         {
            return Program.Run(config, mDeviceDir, new List<int>());
         }
         finally
         {
            Console.SetOut(console);
            // Read in finally so mConsole is set even when the run throws.
            mConsole = output.ToString();
         }
      }

      // Runs the steps on a PC whose culture writes a comma for the decimal point.
      private ComplianceReporter mRunCommaCulture(string steps, string scope, params string[] files)
      {
         CultureInfo culture = Thread.CurrentThread.CurrentCulture;
         // de-DE writes 0.5 as 0,5, so these runs show whether numbers sent to the scope or
         // reported keep the form each side expects.
         Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
         try
         {
            return mRun(steps, scope, files);
         }
         finally
         {
            Thread.CurrentThread.CurrentCulture = culture;
         }
      }

      // Runs the steps; the error that ended the test, as the run's exception.log tells it.
      private string mRunFails(string steps, string scope)
      {
         string log = Path.Combine(mDeviceDir, "ScratchPad", "exception.log");
         // The old log is deleted first, so the text read afterwards is this run's.
         File.Delete(log);
         mRun(steps, scope);
         return File.ReadAllText(log);
      }

      private static string mScope(string query)
      {
         // The default connection, used by steps that name no device, is queried so tests read
         // back what the commands left.
         return IOManager.I.GetConnection().Query(query);
      }

      private static double mVar(string name)
      {
         // GetVar throws ArgumentException for a name never set, which tests use to show that a
         // step did not run.
         return Evaluator.Instance.GetVar(name);
      }

      private static ReportedTestTrialItem mItem(ComplianceReporter reporter, string descriptor)
      {
         // The first trial of test 1; Find gives null when no item has the descriptor.
         return reporter.GetReportedTest(1).TrialResults[0].TrialReferences.Find(i => i.ActualDescriptor == descriptor);
      }

      [Fact]
      public void ScopeCommandStepsSendTheirCommands()
      {
         string meter = Path.Combine(TestDirs.NewDir(), "meter.txt");
         File.WriteAllText(meter, "");
         // meterAddress points at an empty file; the connection named meter is later asked for
         // what :INPut 1 set.
         Settings.GetInstance().SetSetting("meterAddress", meter);
         // Worked expressions: $(2*1E-9) sends 2E-9, $(4*2) sends 8, $(0.4*2) puts 0.8 in the
         // annotation text and CHAN$(1) becomes CHAN1.
         ComplianceReporter reporter = mRun(
            // the scope starts with an error in its queue: the checked commands fail unless it is cleared
            "<Step " + X + "'ClearErrorsStep' />"
            + "<Step " + X + "'CommandStep' action=':TIMebase:SCALe $(2*1E-9)' />"
            + "<Step " + X + "'CommandStep' action=':CHANnel1:SCALe 0.2' ignoreerror='true' />"
            + "<Step " + X + "'CommandStep' action=':MEASure:VPP? CHANnel1' />"
            + "<Step " + X + "'CommandStep' action=':INPut 1' device='meter' />"
            + "<Step " + X + "'SiclCommandFile' action='c2.cmd' />"
            + "<Step " + X + "'CmdFileStep' action='c3.cmd' />"
            + "<Step " + X + "'RepeatCommandStep'><Command>:ACQuire:COUNt $(4*2)</Command><RepCount>3</RepCount><UseErrQuery>true</UseErrQuery></Step>"
            + "<Step " + X + "'SetMemDepthStep' action='$(1E6)' prompt_error='true' />"
            + "<Step " + X + "'SetMemDepthStep' action='1E6' />"
            + "<Step " + X + "'AnnotationStep' action='Vpp $(0.4*2)'><Num>3</Num><Grid>2</Grid></Step>"
            + "<Step " + X + "'AnnotationStep'><Num>4</Num><Display>false</Display></Step>"
            + "<Step " + X + "'SetThresholdsStep'><Level>0.5</Level><Hysteresis>0.25</Hysteresis><Signal>CHAN$(1)</Signal></Step>"
            + "<Step " + X + "'WindowDataStep'><Axis>VERTICAL_AND_HORIZONTAL</Axis><ScreenToFullRecordRatio>2</ScreenToFullRecordRatio>"
            + "<ScreenToFullHeightRatio>0.5</ScreenToFullHeightRatio><Signal>CHANnel1</Signal></Step>"
            + "<Step " + X + "'WindowDataStep'><Axis>VERTICAL</Axis><ScreenToFullHeightRatio>0.5</ScreenToFullHeightRatio><Signal>WMEM2</Signal></Step>"
            + "<Step " + X + "'ShowWorstInContextStep'><ZoomType>ZOOM_TO_MIN</ZoomType><UI>1E-10</UI><NumUIInContext>20</NumUIInContext></Step>"
            + "<Step " + X + "'RollingUITrendStep'><RepCount>2</RepCount></Step>"
            + "<Step " + X + "'RemoveMarkersStep' />"
            + "<Step " + X + "'CustomMaskAlignStep' />",
            ":SYSTem:ERRor?|-113,\"Undefined header\"\n:MEASure:VPP? CHANnel1|0.8\n"
            + ":ACQuire:POINts 1000000|500000\n:ACQuire:SRATe?|1E10\n:TIMebase:RANGe?|1E-6\n"
            + ":WMEMory1:DISPlay?|1\n:WMEMory2:DISPlay?|0\n:WMEMory3:DISPlay?|0\n:WMEMory4:DISPlay?|0\n"
            + ":WAVeform:XINCrement?|1E-12\n:WAVeform:POINts?|1000\n:WAVeform:XORigin?|-1E-9\n:WAVeform:DATA?|0.1,0.3,-0.2,0.05\n"
            + ":MEASure:VMAX? CHANnel1|0.75\n:MEASure:VMIN? CHANnel1|-0.25\n:MEASure:VMAX? WMEM2|1.5\n:MEASure:VMIN? WMEM2|0.5\n",
            "app/c2.cmd", ":CHANnel2:DISPlay ON\n", "app/c3.cmd", ":CHANnel3:DISPlay ON\n");

         // No checked command failed, so LastSiclErr was never set and reading it throws.
         Assert.Throws<ArgumentException>(() => mVar("LastSiclErr"));
         Assert.Equal(2E-9, double.Parse(mScope(":TIM:SCAL?")));
         Assert.Equal("0.2", mScope(":CHAN1:SCAL?"));
         Assert.Equal("1", IOManager.I.GetConnection("meter").Query(":INP?"));
         // Channels 2 and 3 were turned on by the two command files in the app folder.
         Assert.Equal("1", mScope(":CHAN2:DISP?"));
         Assert.Equal("1", mScope(":CHAN3:DISP?"));
         Assert.Equal("8", mScope(":ACQ:COUN?"));
         // the scope took less memory than asked: the warning is reported
         Assert.Equal("500000", mScope(":ACQ:POIN?"));
         // The responses give 500000 for the 1000000-point request, so the depth falls short and a
         // Warning item names it.
         Assert.Contains("the memory depth has been set to 500,000 points", mItem(reporter, "Warning").ActualValue);
         // reported without the prompt too (the default)
         Assert.Equal(2, reporter.GetReportedTest(1).TrialResults[0].TrialReferences.FindAll(i => i.ActualDescriptor == "Warning").Count);
         Assert.Equal("\"Vpp 0.8\"", mScope(":DISP:ANN3:TEXT?"));
         Assert.Equal("2", mScope(":DISP:ANN3:GRID?"));
         Assert.Equal("1", mScope(":DISP:ANN3:DISP?"));
         Assert.Equal("0", mScope(":DISP:ANN4:DISP?"));
         // Level 0.5 with hysteresis 0.25 gives upper 0.75, middle 0.5 and lower 0.25 on CHAN1.
         Assert.Equal("THR, VOLT, 0.75, 0.5, 0.25, CHAN1", mScope(":MEAS:DEF?"));
         // window: the record of 500000 points at 1E10 Sa/s over 2 screens; WMEM1 likewise; vertical
         Assert.Equal(5E-10, double.Parse(mScope(":WMEM1:XRAN?")), 15);
         // CHANnel1 spans -0.25 to 0.75: the middle, 0.25, is the offset, and the 1 V span over
         // the 0.5 height ratio gives range 2; WMEM2 spans 0.5 to 1.5, giving offset 1 and range
         // 2.
         Assert.Equal("0.25", mScope(":CHAN1:OFFS?"));
         Assert.Equal("2", mScope(":CHAN1:RANG?"));
         Assert.Equal("1", mScope(":WMEM2:YOFF?"));
         Assert.Equal("2", mScope(":WMEM2:YRAN?"));
         // worst (minimum) trend point: index 2; then 20 UI around it
         Assert.Equal(-1E-9 + 2E-12, double.Parse(mScope(":TIM:POS?")), 15);
         Assert.Equal(2E-9, double.Parse(mScope(":TIM:RANG?")), 15);
         Assert.Equal("MTREND", mScope(":WAV:SOUR?"));
         Assert.Equal("0", mScope(":MARK:MODE?"));
         // The custom mask step is checked by its console text.
         Assert.Contains("Aligning mask", mConsole);

         // a fractional position on a PC writing decimal commas goes with a point
         mRunCommaCulture("<Step " + X + "'AnnotationStep' action='Note'><XPosition>0.5</XPosition></Step>", "");
         // Sent with a point although de-DE writes 0,5.
         Assert.Equal("0.5", mScope(":DISP:ANN1:XPOS?"));
      }

      [Fact]
      public void CommandErrorGoesToLastSiclErr()
      {
         mRun("<Step " + X + "'CommandStep' action=':CHANnel9:SCALe 1' />", ":SYSTem:ERRor?|64,\"End or identifier matched\"\n");

         // The response table queues error 64, and the failing command stores that number in
         // LastSiclErr.
         Assert.Equal(64, mVar("LastSiclErr"));
      }

      [Fact]
      public void MeasurementStepsSetVariablesFromTheScope()
      {
         ComplianceReporter reporter = mRun(
            "<Step " + X + "'MeasStep' action='vpp = :MEASure:VPP? CHANnel1'><WaitInterval>1</WaitInterval><WaitForValid>true</WaitForValid><MaxAttempts>3</MaxAttempts></Step>"
            + "<Step " + X + "'RepeatMeasStep'><RepCount>3</RepCount><Multiplier>1E-9</Multiplier><MeasQuery>:MEASure:FREQuency? CHANnel$(1)</MeasQuery><StatsVar>f</StatsVar></Step>"
            + "<Step " + X + "'RepeatDelayedMeas'><RepCount>2</RepCount><DelayStart>1E-9</DelayStart><DelayIncrement>1E-9</DelayIncrement>"
            + "<SearchMeasString>Rise time</SearchMeasString><BaseVariable>rd</BaseVariable><StatIndex>2</StatIndex></Step>"
            + "<Step " + X + "'GetMeasStatsStep'><StatsVar>rise</StatsVar></Step>"
            + "<Step " + X + "'AccumulateStatsStep'><StatsVar>acc</StatsVar><Clear>true</Clear></Step>"
            + "<Step " + X + "'AccumulateStatsStep'><StatsVar>acc</StatsVar><Value>f_max</Value></Step>"
            + "<Step " + X + "'AccumulateStatsStep'><StatsVar>acc</StatsVar><Value>f_min * 2</Value></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>p = f_mean * 2</Expression></Step>"
            + "<Step " + X + "'ComputeMaskFailuresStep' action='mf' />"
            + "<Step " + X + "'RunMaskTestStep'><NumWaveforms>10</NumWaveforms><MaskFailureVar>MA</MaskFailureVar><NeedImage>false</NeedImage><ReportResultsBaseVar>wf</ReportResultsBaseVar></Step>"
            + "<Step " + X + "'RunMaskTestStep'><Time>0.5</Time><RunUntilType>TIME</RunUntilType><MaskFailureVar>MB</MaskFailureVar><ReportResults>false</ReportResults><NeedImage>false</NeedImage></Step>"
            + "<Step " + X + "'RunMaskTestStep'><NumUIs>1000</NumUIs><RunUntilType>UNIT_INTERVALS</RunUntilType><MaskFailureVar>MC</MaskFailureVar><ReportResults>false</ReportResults><NeedImage>false</NeedImage></Step>"
            + "<Step " + X + "'MaskRunUntilStep'><RunUntil>Forever</RunUntil></Step>"
            + "<Step " + X + "'SigCheckFrequencyRange'><MinFreq>0.9E9</MinFreq><MaxFreq>1.1E9</MaxFreq><Signal>CHANnel2</Signal><NumAcqs>2</NumAcqs></Step>"
            + "<Step " + X + "'SigCheckGotRealTrigs'><UseDigitize>true</UseDigitize></Step>"
            + "<Step " + X + "'SigCheckManual'><PassCondition>p > 3</PassCondition></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>done = 1</Expression></Step>",
            // a measurement not yet valid, then valid; answers in turn
            ":MEASure:VPP? CHANnel1|9.99999E+37\n:MEASure:VPP? CHANnel1|0.5\n"
            + ":MEASure:FREQuency? CHANnel1|1E9\n:MEASure:FREQuency? CHANnel1|3E9\n:MEASure:FREQuency? CHANnel1|2E9\n"
            + ":MEASure:RESults?|@results.txt\n"
            + ":MTESt:NREGions?|2\n:MTESt:COUNt:FAILures? REGION1|3\n:MTESt:COUNt:FAILures? REGION2|0\n"
            + ":ACQuire:AVERage?|0\n:DISPlay:PERSistence?|MIN\n:MTESt:COUNt:WAVeforms?|10\n:MTESt:RUNning?|0\n"
            + ":MTESt:COUNt:FWAVeforms?|0\n:MTESt:COUNt:FWAVeforms?|2\n:MEASure:FREQuency? CHANnel2|1E9\n",
            "results.txt", "Rise time,3.2E-11,3.0E-11,3.4E-11,3.1E-11,1E-12,50\n");

         // The first answer, 9.99999E+37, is not taken as valid; WaitForValid asks again and the
         // second, 0.5, is kept.
         Assert.Equal(0.5, mVar("vpp"));
         // Frequencies 1E9, 3E9 and 2E9 times the 1E-9 multiplier give 1, 3 and 2: min 1, max 3,
         // mean 2, count 3, and f keeps the last, 2.
         Assert.Equal(new[] { 1.0, 3, 2, 3, 2 }, new[] { mVar("f_min"), mVar("f_max"), mVar("f_mean"), mVar("f_count"), mVar("f") });
         // Each of the two delayed measurements reads 3.4E-11 from the results row, so rd_max is
         // that and rd_count is 2.
         Assert.Equal(new[] { 3.4E-11, 2 }, new[] { mVar("rd_max"), mVar("rd_count") });
         // measured at 1E-9 and 2E-9, then stepped on once more
         Assert.Equal(3E-9, double.Parse(mScope(":TIM:WIND:DEL?")), 15);
         // From the results row, rise takes the first value, rise_max the third, and rise_stddev
         // and rise_count the last two.
         Assert.Equal(new[] { 3.2E-11, 3.4E-11, 1E-12, 50 }, new[] { mVar("rise"), mVar("rise_max"), mVar("rise_stddev"), mVar("rise_count") });
         // After Clear, acc gets f_max 3 and f_min * 2 = 2: min 2, max 3, mean 2.5, count 2.
         Assert.Equal(new[] { 2.0, 3, 2.5, 2 }, new[] { mVar("acc_min"), mVar("acc_max"), mVar("acc_mean"), mVar("acc_count") });
         // f_mean 2 doubled gives p 4, which also lets the manual check p > 3 pass.
         Assert.Equal(4, mVar("p"));
         // Region 1 reports 3 failures and region 2 none, so each mask total is 3.
         Assert.Equal(new[] { 3.0, 3, 3, 3, 3 }, new[] { mVar("mf_REG1Failures"), mVar("mfTotalFailures"), mVar("MATotalFailures"), mVar("MBTotalFailures"), mVar("MCTotalFailures") });
         Assert.Equal("10", mItem(reporter, "wf --  #Waveforms Tested").ActualValue);
         Assert.Contains("1        3", mItem(reporter, "wf -- Failure Details").ActualValue);
         // MaskRunUntilStep with Forever is sent as FOREVER.
         Assert.Equal("FOREVER", mScope(":MTES:RUM?"));
         Assert.Equal("TRIG", mScope(":TRIG:SWE?"));
         // done is set by the last step, so it shows every check before it passed and none ended
         // the test.
         Assert.Equal(1, mVar("done"));

         // on a PC writing decimal commas: the time goes to the scope, and its answers are read, with points
         mRunCommaCulture("<Step " + X + "'MeasStep' action='vpp = :MEASure:VPP? CHANnel1' />"
            + "<Step " + X + "'RepeatMeasStep'><RepCount>1</RepCount><MeasQuery>:MEASure:FREQuency? CHANnel1</MeasQuery><StatsVar>f</StatsVar></Step>"
            + "<Step " + X + "'RepeatDelayedMeas'><RepCount>1</RepCount><DelayStart>1.5E-9</DelayStart><SearchMeasString>Rise time</SearchMeasString><BaseVariable>rd</BaseVariable><StatIndex>2</StatIndex></Step>"
            + "<Step " + X + "'RunMaskTestStep'><Time>0.5</Time><RunUntilType>TIME</RunUntilType><ReportResults>false</ReportResults><NeedImage>false</NeedImage></Step>"
            + "<Step " + X + "'GetMeasStatsStep'><StatsVar>rise</StatsVar></Step>",
            ":ACQuire:AVERage?|0\n:DISPlay:PERSistence?|MIN\n:MTESt:RUNning?|0\n:MTESt:NREGions?|0\n"
            + ":MEASure:RESults?|@results.txt\n:MEASure:VPP? CHANnel1|0.5\n:MEASure:FREQuency? CHANnel1|1.5E9\n",
            "results.txt", "Rise time,3.2E-11,3.0E-11,3.4E-11,3.1E-11,1E-12,50\n");
         // Under de-DE the run-until time goes out as TIME, 0.5 and the window delay as 1.5E-09.
         Assert.Equal("TIME, 0.5", mScope(":MTES:RUM?"));
         Assert.Equal("1.5E-09", mScope(":TIM:WIND:DEL?"));
         // Point-written answers such as 1.5E9 and the results row are read as the same numbers
         // under de-DE.
         Assert.Equal(new[] { 0.5, 1.5E9, 3.4E-11, 3.2E-11, 3.4E-11 }, new[] { mVar("vpp"), mVar("f"), mVar("rd_max"), mVar("rise"), mVar("rise_max") });
      }

      [Fact]
      public void FlowAndConfigStepsRunInOrderUntilTheTestEnds()
      {
         string sub = "<TestList xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><Tests><Test><Header><ID>9</ID><Name>Sub</Name><Tag>Sub</Tag></Header><Steps>"
            + "<Step " + X + "'ComputeStep'><Expression>sub = n * 10</Expression></Step></Steps></Test></Tests></TestList>";
         mRun("<Step " + X + "'ComputeStep'><Expression>n = 0</Expression></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>w = 0</Expression></Step>"
            + "<Step " + X + "'RepeatStep'><RepCount>$(1+2)</RepCount><Steps><Step " + X + "'ComputeStep'><Expression>n = n + 1</Expression></Step></Steps></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>r = 0</Expression></Step>"
            + "<Step " + X + "'RepeatStep'><RepCount>n - 1</RepCount><Steps><Step " + X + "'ComputeStep'><Expression>r = r + 1</Expression></Step></Steps></Step>"
            + "<Step " + X + "'WhileStep'><Condition>w &lt; 4</Condition><Steps><Step " + X + "'ComputeStep'><Expression>w = w + 1</Expression></Step>"
            + "<Step " + X + "'SleepStep' action='10' /></Steps></Step>"
            + "<Step " + X + "'ConditionalStep'><Condition>n == 3</Condition><Steps><Step " + X + "'SetConfigStep' action='flowGain = $(n * 2)' /></Steps></Step>"
            + "<Step " + X + "'ConditionalStep'><Condition>n == 5</Condition><Steps><Step " + X + "'ComputeStep'><Expression>skipped = 1</Expression></Step></Steps></Step>"
            + "<Step " + X + "'BeepStep'><Frequency>$(220 * 2)</Frequency><DurationMS>20</DurationMS></Step>"
            + "<Step " + X + "'MessageBoxStep'><Title>Question</Title><Message>Go on after $(n)?</Message><Buttons>YesNo</Buttons><MessageType>Info</MessageType></Step>"
            + "<Step " + X + "'SetConfigStep' action='flowFirstAnswer = $(MessageBoxStepResult)' />"
            + "<Step " + X + "'MessageBoxStep'><Message>Ready?</Message><Buttons>okcancel</Buttons><DefaultButton>Button1</DefaultButton></Step>"
            + "<Step " + X + "'SetConfigStep' action='flowSecondAnswer = $(MessageBoxStepResult)' />"
            + "<Step " + X + "'MessageBoxStep'><Title>Note</Title><Message>Ready at $(n)</Message><MessageType>stat_msg</MessageType></Step>"
            + "<Step " + X + "'VerifyConfigValueStep'><ConfigName>flowMode</ConfigName><ResponseConfig>flowModeAnswer</ResponseConfig><TestValue>manual</TestValue>"
            + "<Title>Mode</Title><Prompt>Manual mode?</Prompt><DefaultResponse>skip</DefaultResponse><DefaultConfigValue>manual</DefaultConfigValue></Step>"
            + "<Step " + X + "'VerifyConfigValueStep'><ConfigName>flowUnset</ConfigName><ResponseConfig>flowUnsetAnswer</ResponseConfig><TestValue>manual</TestValue><DefaultResponse>skip</DefaultResponse></Step>"
            + "<Step " + X + "'VerifyConnectionStep' action='CHAN$(1) probe' />"
            + "<Step " + X + "'XmlStep' action='manual.xml' />"
            + "<Step " + X + "'XmlStep' action='cmdfile.xml' />"
            + "<Step " + X + "'XmlTestStep'><TestTag>Sub</TestTag><Filename>sub.xml</Filename></Step>"
            + "<Step " + X + "'ExitTestStep'><Message>Done at $(n)</Message></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>after = 1</Expression></Step>",
            "",
            "app/manual.xml", "<StepInfo><StepTitle>Probe CHAN1</StepTitle><StatusInfo>Clip the probe on</StatusInfo></StepInfo>",
            "app/cmdfile.xml", "<StepInfo><Type>CmdFileScope</Type><Filename>c4.cmd</Filename></StepInfo>",
            "app/c4.cmd", ":CHANnel4:DISPlay ON\n", "app/config/sub.xml", sub);

         // The first RepeatStep runs 3 times, so n is 3 and sub, n * 10 from the sub-test in
         // sub.xml, is 30; the second runs n - 1 = 2 times; the while loop stops when w reaches 4.
         Assert.Equal(new[] { 3.0, 4, 30, 2 }, new[] { mVar("n"), mVar("w"), mVar("sub"), mVar("r") });
         // n == 5 is false, so the step inside never sets skipped.
         Assert.Throws<ArgumentException>(() => mVar("skipped"));
         Config config = Config.GetInstance();
         // n == 3 holds, so SetConfigStep stores $(n * 2) = 6.
         Assert.Equal("6", config.GetVariable("flowGain"));
         // YesNo answers its default button, No; the OKCancel one Button1, OK; an OK box only tells
         Assert.Equal("No", config.GetVariable("flowFirstAnswer"));
         Assert.Equal("OK", config.GetVariable("flowSecondAnswer"));
         Assert.Equal("None", config.GetVariable("MessageBoxStepResult"));
         // MessageType stat_msg shows on the console as [Stat_Msg] with title and message, and
         // $(n) expands to 3.
         Assert.Contains("[Stat_Msg] Note: Ready at 3", mConsole);
         Assert.Equal("manual", config.GetVariable("flowMode"));
         // flowMode gets its DefaultConfigValue manual, which matches TestValue, and the answer
         // stored is yes; flowUnset has no default value, so the DefaultResponse skip is stored.
         Assert.Equal("yes", config.GetVariable("flowModeAnswer"));
         Assert.Equal("skip", config.GetVariable("flowUnsetAnswer"));
         Assert.Contains("Connect CHAN1 probe", mConsole);
         // manual.xml shows its title and status info, while cmdfile.xml runs c4.cmd, turning
         // channel 4 on.
         Assert.Contains("Probe CHAN1: Perform the required actions. Clip the probe on", mConsole);
         Assert.Contains("Confirm to go on with the test.", mConsole);
         Assert.Equal("1", mScope(":CHAN4:DISP?"));
         // the exit step ends the test: the step after it is not run
         Assert.Contains("Done at 3", mConsole);
         Assert.Contains(": CANCELLED", mConsole);
         Assert.Throws<ArgumentException>(() => mVar("after"));
      }

      [Fact]
      public void ReportingStepsReportTheirResults()
      {
         string image = Path.Combine(TestDirs.NewDir(), "eye.png");
         File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
         ComplianceReporter reporter = mRun(
            "<Step " + X + "'ComputeStep'><Expression>vpp = 0.812</Expression></Step>"
            + "<Step " + X + "'ReportMeasStep'><ActualDescriptor>Amplitude $(1)</ActualDescriptor><ActualValue>vpp * 1000</ActualValue><Units>mV</Units></Step>"
            + "<Step " + X + "'ReportMeasStep'><ActualDescriptor>Probe</ActualDescriptor><ActualText>N$(2+3)</ActualText></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>INITIALIZE_HEADER</Operation><ActualDescriptor>Lanes</ActualDescriptor><Value>Lane,Vpp</Value></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>ADD_ROW</Operation><Value>1,$(vpp)</Value></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>ADD_ROW</Operation><Value>2,0.9</Value></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>REPORT</Operation></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>INITIALIZE_HEADER</Operation><ActualDescriptor>Pairs</ActualDescriptor><Value>A;Bb</Value><ColumnDelimiter>;</ColumnDelimiter></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>ADD_ROW</Operation><Value>1;2</Value></Step>"
            + "<Step " + X + "'AccumulateResultTableStep'><Operation>REPORT</Operation></Step>"
            + "<Step " + X + "'ReportImageStep'><DeleteOriginal>false</DeleteOriginal><Filename>" + image + "</Filename><Caption>Eye $(1)</Caption></Step>",
            "");

         Assert.Equal("812 mV", mItem(reporter, "Amplitude 1").ActualValue);
         Assert.Equal("N5", mItem(reporter, "Probe").ActualValue);
         // Each column is as wide as its longest cell plus two spaces: Lane is 4 wide, padded to
         // 6; Vpp and 0.812 reach 5, padded to 7; rows end with a newline.
         Assert.StartsWith("Lane  Vpp    \n1     0.812  \n2     0.9    \n", mItem(reporter, "Lanes").ActualValue);
         // With ; as the delimiter, A pads to 3 and Bb to 4.
         Assert.StartsWith("A  Bb  \n1  2   \n", mItem(reporter, "Pairs").ActualValue);
         ReportedTestTrialItem eye = mItem(reporter, "Eye 1");
         // The image is copied into the report folder under the item's ImageFile name, and
         // DeleteOriginal false keeps the source.
         Assert.True(File.Exists(Path.Combine(Settings.GetInstance().ReportDir, eye.ImageFile)));
         Assert.True(File.Exists(image));

         // on a PC writing decimal commas the value is reported, shown in the PC's own format
         mDeviceDir = TestDirs.NewDeviceDir();
         reporter = mRunCommaCulture("<Step " + X + "'ReportMeasStep'><ActualDescriptor>Amplitude</ActualDescriptor><ActualValue>0.8125 * 1000</ActualValue><Units>mV</Units></Step>", "");
         // 0.8125 * 1000 = 812.5, shown as 812,5 under de-DE; the fresh device folder gives this
         // run its own report.
         Assert.Equal("812,5 mV", mItem(reporter, "Amplitude").ActualValue);
      }

      [Fact]
      public void FailedSignalCheckGoesOnOrCancelsTheTest()
      {
         // the frequency check lets the user go on (the default answer), the manual one only cancel
         mRunTests("<Test><Header><ID>1</ID><Name>Freq</Name></Header><Steps>"
            + "<Step " + X + "'SigCheckFrequencyRange'><MinFreq>0.9E9</MinFreq><MaxFreq>1.1E9</MaxFreq><Signal>CHANnel1</Signal><NumAcqs>1</NumAcqs></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>goneOn = 1</Expression></Step></Steps></Test>"
            + "<Test><Header><ID>2</ID><Name>Manual</Name></Header><Steps>"
            + "<Step " + X + "'SigCheckManual'><PassCondition>goneOn > 1</PassCondition></Step>"
            + "<Step " + X + "'ComputeStep'><Expression>after = 1</Expression></Step></Steps></Test>",
            ":MEASure:FREQuency? CHANnel1|2E9\n");

         // Test 1's check fails on 2E9, but the default answer goes on, so goneOn is 1; test 2's
         // goneOn > 1 then fails, the only answer is Cancel, and after is never set.
         Assert.Equal(1, mVar("goneOn"));
         Assert.Throws<ArgumentException>(() => mVar("after"));
         // The console records the Cancel answer given at the manual check's Retry/Cancel prompt.
         Assert.Contains("[Retry/Cancel] -> Cancel", mConsole);
      }

      [Fact]
      public void BadStepParametersEndTheTest()
      {
         // Each run ends at its bad step, and the reason is read from that run's exception.log.
         Assert.Contains("invalid SetVariable expression", mRunFails("<Step " + X + "'SetConfigStep' action='no assignment' />", ""));
         // DIFF1 is refused for vertical windowing even though the responses give its maximum and
         // minimum.
         Assert.Contains("not supported for this signal", mRunFails("<Step " + X + "'WindowDataStep'><Axis>VERTICAL</Axis><Signal>DIFF1</Signal></Step>",
            ":MEASure:VMAX? DIFF1|1\n:MEASure:VMIN? DIFF1|0\n"));
         Assert.Contains("Annotation# must be between 1 and 12", mRunFails("<Step " + X + "'AnnotationStep'><Num>13</Num></Step>", ""));
         // The command file step, through DeviceName, and CommandStep, through device, both fail
         // on an unknown device name.
         Assert.Contains("device not found: nodevice", mRunFails("<Step " + X + "'SiclCommandFile' action='c.cmd' DeviceName='nodevice' />", ""));
         Assert.Contains("device not found: nodevice", mRunFails("<Step " + X + "'CommandStep' action='*RST' device='nodevice' />", ""));
         // XmlStep names the missing file in its error.
         Assert.Contains("File does not exist: missing.xml", mRunFails("<Step " + X + "'XmlStep' action='missing.xml' />", ""));
         // The unknown button type Maybe is printed to the console, and the test ends with an
         // AbortTestException nested in Test.
         Assert.Contains("Test+AbortTestException", mRunFails("<Step " + X + "'MessageBoxStep'><Buttons>Maybe</Buttons></Step>", ""));
         Assert.Contains("Unknown message box button type: Maybe", mConsole);
      }
   }
}
