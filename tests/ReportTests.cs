/*
 * Checks what runs of the example program report, through xUnit facts. Each fact builds its tests
 * as XML strings with TestXml and LimitStep, then runs them through mRun against one config folder
 * and one device folder that belong to the test instance. Because of that, repeated runs add
 * trials to the same stored results. The facts read the returned ComplianceReporter through mItem,
 * mResult and mRow: verdicts, margins, kept trials, statistics, summary tables, the saved report
 * and its loading, and screenshots. Some facts change static ComplianceReporter settings or a
 * private AppDebug field, so Dispose and a finally block set them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AgtAppUtilClass;
using TestStepLib;
using TestStepLib.Example;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>
   /// The results of runs of the example program: pass/fail and margins, trials, the saved
   /// report and loading it back.
   /// </summary>
   public class ReportTests : IDisposable
   {
      /// <summary>
      /// Prefix for a step's type attribute; the steps are written as derived types of a serialized
      /// base step type.
      /// </summary>
      private const string X = "xsi:type=";
      /// <summary>
      /// A new device folder for each instance, so each fact's reports and ScratchPad start empty.
      /// </summary>
      private readonly string mDeviceDir = TestDirs.NewDeviceDir();
      /// <summary>
      /// Read before any fact changes the static, so Dispose can put the starting value back.
      /// </summary>
      private readonly int mTrialsToStore = ComplianceReporter.NUM_WORST_TRIALS_TO_STORE;
      private string mConfigDir;

      /// <summary>
      /// Sets shared static reporter settings back after a fact, because a change made by one fact
      /// would otherwise stay in effect for facts that run later in the same process.
      /// </summary>
      public void Dispose()
      {
         ComplianceReporter.NUM_WORST_TRIALS_TO_STORE = mTrialsToStore;
         ComplianceReporter.ViewFilterWorstNTrials = 1;
         ComplianceReporter.TrialOrderingScheme = ReportedTestTrialContainer.ResultSortingScheme.WorstFirst;
      }

      /// <summary>A test element: id, name, steps.</summary>
      public static string TestXml(int id, string name, string steps)
      {
         // The name is written into both Name and Tag.
         return "<Test><Header><ID>" + id + "</ID><Name>" + name + "</Name><Tag>" + name + "</Tag></Header><Steps>" + steps + "</Steps></Test>";
      }

      /// <summary>A compliance step of value against limits (min or max empty: none).</summary>
      public static string LimitStep(string descriptor, string value, string min, string max, string more = "")
      {
         // The extra XML in more goes inside the Step after PassLimits, for example Units or
         // NeedImage; an empty min or max gives an empty element.
         return "<Step " + X + "'ComplianceStep'><ActualDescriptor>" + descriptor + "</ActualDescriptor><ActualValue>" + value
            + "</ActualValue><PassLimits><Min>" + min + "</Min><Max>" + max + "</Max></PassLimits>" + more + "</Step>";
      }

      // Runs the tests; the first run makes the config folder with those scope responses ('|' for the tab).
      private ComplianceReporter mRun(string tests, string scope)
      {
         // Only the first call builds the config folder. Later calls ignore tests and scope and
         // run the same tests again, so each run adds a trial to the results in mDeviceDir.
         if (mConfigDir == null)
            mConfigDir = TestDirs.NewConfigDir(tests, scope.Replace("|", "\t"));
         // The empty list is passed for every run in these facts.
         return Program.Run(mConfigDir, mDeviceDir, new List<int>());
      }

      private static ReportedTestTrialItem mItem(ComplianceReporter reporter, int id, string descriptor)
      {
         // Looks only at the first stored trial; List.Find gives null when no item has that
         // descriptor.
         return reporter.GetReportedTest(id).TrialResults[0].TrialReferences.Find(i => i.ActualDescriptor == descriptor);
      }

      private static string mResult(ComplianceReporter reporter, int id, string descriptor)
      {
         // Throws if the item is missing or is not a compliance item, which makes a wrong
         // descriptor fail the fact.
         ReportedTestTrialComplianceItem item = (ReportedTestTrialComplianceItem)mItem(reporter, id, descriptor);
         return (item.Pass ? "PASS " : "FAIL ") + item.Margin;
      }

      // The cells of a trial summary table row.
      private static string mRow(TrialSummaryTable table, int row)
      {
         // A cell with markup shows as name, colon and markup type, for example "0.0 %:WARNING"; a
         // cell without markup shows its name only.
         return string.Join("|", table.Rows[row].Columns.ConvertAll(c => c.Name + (c.MarkupType == TrialSummaryTable.Column.TableMarkupType.NONE ? "" : ":" + c.MarkupType)));
      }

      [Fact]
      public void LimitsAndPassTestGivePassFailAndMargins()
      {
         // Test 1 computes v = 0.95 and checks it against limits given as expressions; test 2
         // mixes a PassTest step with a step that has only a maximum.
         ComplianceReporter reporter = mRun(
            TestXml(1, "Limits", "<Step " + X + "'ComputeStep'><Expression>v = 0.95</Expression></Step>"
               + LimitStep("In range", "v", "$(v - 0.95)", "$(2 * 0.5)", "<Units>V</Units>")
               + LimitStep("At max", "1", "0.5", "1")
               + LimitStep("At min", "0.5", "0.5", ""))
            + TestXml(2, "PassTest", "<Step " + X + "'ComplianceStep'><ActualDescriptor>Ratio</ActualDescriptor><ActualValue>3</ActualValue>"
               + "<PassTest>3 &gt; 2</PassTest><TestDescriptor>VALUE &gt; 2</TestDescriptor><Nominal>2.5</Nominal></Step>"
               + LimitStep("Over max", "1.1", "", "1")),
            "");

         ReportedTestTrialComplianceItem inRange = (ReportedTestTrialComplianceItem)mItem(reporter, 1, "In range");
         // The limits evaluate to 0.95 - 0.95 = 0 and 2 * 0.5 = 1. The value 0.95 is 0.05 from the
         // nearer limit, 5 % of the range 1, so the result reads "PASS 5.0" and the value is shown
         // as 950 mV.
         Assert.Equal(new[] { "PASS 5.0", "0 V <= VALUE <= 1 V", "950 mV" }, new[] { mResult(reporter, 1, "In range"), inRange.TestDescriptor, inRange.ActualValue });
         // A pass with a margin of 5, below the warning level of 10 asserted at the end, gives
         // WARN.
         Assert.Equal(ReportedTestTrialComplianceItem.eMarginStatus.WARN, ReportedTestTrialComplianceItem.GetMarginStatus(inRange.Pass, inRange.DoubleMargin));
         // the limits are inclusive: a value on a limit passes with no margin
         Assert.Equal(new[] { "PASS 0.0", "PASS 0.0" }, new[] { mResult(reporter, 1, "At max"), mResult(reporter, 1, "At min") });
         // PassTest decides; its margin is the distance to the nominal value
         Assert.Equal(new[] { "PASS -0.5", "FAIL -10.0" }, new[] { mResult(reporter, 2, "Ratio"), mResult(reporter, 2, "Over max") });

         Assert.True(reporter.GetReportedTest(1).TrialSummary.Pass);
         Assert.False(reporter.GetReportedTest(2).TrialSummary.Pass);
         // One failing step makes the whole test FAIL.
         Assert.Equal(Test.TestState.FAIL, reporter.GetReportedTest(2).GetTest().State);
         // the trial summary: the worst item, its margin marked against the warning level (10 %)
         Assert.Equal("Trial 1 (Worst)|PASS|1 |0.0 %:WARNING", mRow(reporter.GetReportedTest(1).TrialSummaryTables[0], 6));
         Assert.Equal("Trial 1 (Worst)|FAIL|1.1 |-10.0 %:FAIL", mRow(reporter.GetReportedTest(2).TrialSummaryTables[0], 6));
         Assert.Equal(10, reporter.MarginReporting.WarningAtPercent);
      }

      [Fact]
      public void RunsAddTrialsKeptWorstFirstWithStatisticsOverAll()
      {
         // Keeps only the two worst trials of each test, while statistics still cover all trials.
         ComplianceReporter.NUM_WORST_TRIALS_TO_STORE = 2;
         string tests = TestXml(1, "Vpp", "<Step " + X + "'MeasStep' action='v = :MEASure:VPP? CHANnel1' />"
               + LimitStep("Vpp", "v", "0", "1", "<Units>V</Units>")
               + "<Step " + X + "'ReportMeasStep'><ActualDescriptor>mV</ActualDescriptor><ActualValue>v * 1000</ActualValue></Step>")
            // no margin (PassTest without nominal): a failed trial first, then the earlier trial
            + TestXml(2, "Check", "<Step " + X + "'MeasStep' action='v = :MEASure:VPP? CHANnel1' />"
               + "<Step " + X + "'ComplianceStep'><ActualDescriptor>Vpp</ActualDescriptor><ActualValue>v</ActualValue>"
               + "<PassTest>v &gt; 0.6</PassTest><TestDescriptor>VALUE &gt; 0.6</TestDescriptor></Step>");
         // the scope answers each of the tests 0.9 in the first run, 0.5 in the second, then 0.95
         string query = ":MEASure:VPP? CHANnel1|";
         // Each VPP query takes the next answer in order. The first run's two tests read 0.9 and
         // 0.9, the second run's read 0.5 and 0.5, and the third run's test 1 reads 0.95.
         mRun(tests, query + "0.9\n" + query + "0.9\n" + query + "0.5\n" + query + "0.5\n" + query + "0.95\n");
         // These runs reuse the config folder, and with it the scope responses, made by the call
         // above.
         mRun(tests, "");
         // The view settings are changed before the third run so its tables are built with them.
         ComplianceReporter.ViewFilterWorstNTrials = 2;
         ComplianceReporter.TrialOrderingScheme = ReportedTestTrialContainer.ResultSortingScheme.ChronologicalOrder;
         ComplianceReporter reporter = mRun(tests, "");

         ReportedTest vpp = reporter.GetReportedTest(1);
         Assert.Equal(3, vpp.TrialSummary.NumTrials);
         // margins 10, 50, 5 %: the two worst are kept, worst first
         Assert.Equal(new long[] { 2, 0 }, vpp.TrialResults.ConvertAll(t => t.TrialNum));
         // Test 2 has no margin. Trial 1, the 0.5 that fails VALUE > 0.6, comes first, then trial
         // 0.
         Assert.Equal(new long[] { 1, 0 }, reporter.GetReportedTest(2).TrialResults.ConvertAll(t => t.TrialNum));
         Assert.False(reporter.GetReportedTest(2).TrialSummary.Pass);
         // statistics over all three trials
         ResultStat actual = vpp.ActualValueStats;
         // The values are 0.9, 0.5 and 0.95: count 3, minimum 0.5, maximum 0.95 and sum 2.35.
         Assert.Equal(new double[] { 3, 0.5, 0.95, 2.35 }, new double[] { actual.Count, actual.Min, Math.Round(actual.Max, 6), Math.Round(actual.Sum, 6) });
         Assert.Equal(0.7833333, actual.Average, 6);
         // Deviations from the mean 0.78333 are 0.11667, -0.28333 and 0.16667. Their squares add
         // to 0.121667, and dividing by n - 1 = 2 gives 0.060833, whose square root is 0.246644.
         Assert.Equal(0.2466441, actual.StdDev, 6);
         // The range 0.95 - 0.5 = 0.45 shows as 450 mV. The mV report step adds 900 + 500 + 950 =
         // 2350, shown as "2.35 k".
         Assert.Equal(new[] { "450 mV", "3", "2.35 k" }, new[] { actual.RangeFormatted, vpp.ReferenceStats[0].Count.ToString(), vpp.ReferenceStats[0].SumFormatted });
         // the view: the two worst trials in the order they were run, then the statistics
         TrialSummaryTable table = vpp.TrialSummaryTables[0];
         Assert.Equal(".|Result|Actual Value|Margin|mV", string.Join("|", table.Header.ConvertAll(c => c.Name)));
         // The average margin is (10 + 50 + 5) / 3 = 21.667 %.
         Assert.Equal("Avg||783.333 mV|21.667 %|783.333 ", mRow(table, 0));
         // Trial numbers start at 0 and labels start at 1: TrialNum 0 is "Trial 1" and TrialNum 2
         // is "Trial 3 (Worst)".
         Assert.Equal("Trial 1|PASS|900 mV|10.0 %|900 ", mRow(table, 6));
         Assert.Equal("Trial 3 (Worst)|PASS|950 mV|5.0 %:WARNING|950 ", mRow(table, 7));
         Assert.Equal(2, reporter.LargestStoredTrialCount);
         // The asserted 4 is the largest stored count, 2, plus the 2 passed in.
         Assert.Equal(4, reporter.MaxTrialCountAfterRun(new List<int> { 1 }, 2));
      }

      [Fact]
      public void ResultsAreClearedAndDeletedWithTheirTests()
      {
         // Test 1 fails (0.8 < 0.9), test 2 passes but asks to be retested, and test 3 has no
         // compliance step, so it gets no result.
         ComplianceReporter reporter = mRun(TestXml(1, "Low", LimitStep("Vpp", "0.8", "0.9", "1.1"))
            + TestXml(2, "Ok", LimitStep("Vpp", "1", "0.9", "1.1")).Replace("</Header>", "</Header><NeedsRetest>true</NeedsRetest>")
            + TestXml(3, "Idle", "<Step " + X + "'ComputeStep'><Expression>x = 1</Expression></Step>"), "");
         Test low = reporter.GetReportedTest(1).GetTest(), ok = reporter.GetReportedTest(2).GetTest();
         List<string> events = new List<string>();
         // The ?. turns an event that carries no test into an entry with an empty ID.
         reporter.ResultAdded += delegate (object s, ComplianceReporter.ResultEventArgs e) { events.Add("added " + e.test?.Header.ID); };
         reporter.ResultDeleted += delegate (object s, ComplianceReporter.ResultEventArgs e) { events.Add("deleted " + e.test?.Header.ID); };

         // a test with a result need not run again as a prerequisite, unless it asks to
         List<int> prereqs = new List<int> { 1, 2, 3 };
         // Test 1 has a result and is removed. Test 2 stays because of NeedsRetest, and test 3
         // stays because it has no result.
         reporter.PruneTestPrereqs(3, prereqs);
         Assert.Equal(new[] { 2, 3 }, prereqs);
         // a finished trial tells the reporter: the test takes the result's state
         reporter.GetReportedTest(2).Pass = false;
         ((IResultNotifySink)reporter).ResultAdded(reporter.GetReportedTest(2));
         Assert.Equal(Test.TestState.FAIL, ok.State);

         reporter.ClearResult(low);
         Assert.Null(reporter.GetReportedTest(1));
         Assert.Equal(Test.TestState.UNTESTED, low.State);
         // a trial begun and never finished leaves an empty result, which ResetActiveTest removes
         reporter.AddItem(low.GetLastComplianceStep(), low, false, true);
         Assert.True(reporter.GetReportedTest(1).IsHidden);
         // The second argument excludes hidden results from the lookup.
         Assert.Null(reporter.GetReportedTest(1, true));
         reporter.ResetActiveTest();
         Assert.Equal(new List<int> { 2 }, reporter.GetAllResultTestIds());

         reporter.DeleteResultById(2);
         // Deleting a result also resets the test's trial counter and its multi-trial flag.
         Assert.Equal(new object[] { Test.TestState.UNTESTED, 0, false }, new object[] { ok.State, ok.CurrentTrialNum, ok.InMultiTrial });
         Assert.Empty(reporter.ReportedTests);
         // Two entries have no test ID; these come from the hidden result left by AddItem and
         // cleared by ResetActiveTest.
         Assert.Equal(new[] { "added 2", "deleted 1", "deleted ", "added ", "deleted 2" }, events);
      }

      [Fact]
      public void ClearResultsClearsEveryTest()
      {
         ComplianceReporter reporter = mRun(TestXml(1, "Low", LimitStep("Vpp", "0.8", "0.9", "1.1")) + TestXml(2, "Ok", LimitStep("Vpp", "1", "0.9", "1.1")), "");
         Test ok = reporter.GetReportedTest(2).GetTest();
         int deleted = 0;
         reporter.ResultDeleted += delegate { deleted++; };

         // Both results go, but only one ResultDeleted event is raised.
         reporter.ClearResults();

         Assert.Empty(reporter.ReportedTests);
         Assert.Equal(Test.TestState.UNTESTED, ok.State);
         Assert.Equal(1, deleted);
      }

      // A reporter on the config folder's test list, as the host makes it.
      private ComplianceReporter mHostReporter()
      {
         // Loads the test list saved in the config folder's app/config directory, so mRun must
         // have built mConfigDir first.
         TestList testList = (TestList)Utils.GetObjectFromFile(typeof(TestList), Path.Combine(mConfigDir, "app", "config"), Program.TEST_LIST_FILE, CustomTypes.TypeArray);
         return new ComplianceReporter(testList, new Evaluator(), new ReportHeader(), null);
      }

      /// <summary>
      /// Script of scope replies, one query and its reply per line with '|' between them, as mRun
      /// expects: an identity reply, then a VPP of 0.812.
      /// </summary>
      private const string SAMPLE = "*IDN?|KEYSIGHT TECHNOLOGIES,DSO90804A,MY12345678,05.70.00\n:MEASure:VPP? CHANnel1|0.812\n";

      private static string mSampleTests()
      {
         // 0.812 falls below the 0.9 to 1.1 limits, so test 1 fails; test 2 never gets a result.
         return TestXml(1, "Vpp", "<Step " + X + "'MeasStep' action='vpp = :MEASure:VPP? CHANnel1' />" + LimitStep("Vpp", "vpp", "0.9", "1.1", "<Units>V</Units>"))
            + TestXml(2, "Idle", "<Step " + X + "'ComputeStep'><Expression>x = 1</Expression></Step>");
      }

      [Fact]
      public void SavedReportHasHeaderAndLoadsBackIntoTheTests()
      {
         // The singleton Config's values appear in the saved report header.
         Config config = Config.GetInstance();
         config.ModelNumber = "DSO90804A";
         config.SerialNumber = "MY12345678";
         config.InfiniiumSWVersion = "05.70.00";
         mRun(mSampleTests(), SAMPLE);

         string scratch = Path.Combine(mDeviceDir, "ScratchPad");
         string xml = File.ReadAllText(Path.Combine(scratch, "report.xml"));
         // The report begins with a stylesheet instruction that points to the copied
         // report_files/report.xsl.
         Assert.StartsWith("<?xml:stylesheet type=\"text/xsl\" href=\"report_files/report.xsl\" ?>", xml);
         Assert.Matches("<Name>Infiniium Serial Number</Name>\\s*<Value>MY12345678</Value>", xml);
         // Only the current year is checked, because the full value depends on when the fact runs.
         Assert.Matches("<Name>Last Test Date</Name>\\s*<Value>[^<]*" + DateTime.Now.Year, xml);
         Assert.True(File.Exists(Path.Combine(scratch, "report_files", "report.xsl")));
         // The HTML report is read as UTF-16.
         string html = File.ReadAllText(Path.Combine(scratch, "report.html"), System.Text.Encoding.Unicode);
         Assert.Contains("DSO90804A", html);
         // The limits 0.9 and 1.1 appear as 900 mV and 1.1 V, with the less-than signs escaped in
         // the HTML.
         Assert.Contains("900 mV &lt;= VALUE &lt;= 1.1 V", html);

         // Changed so the assertion further down shows that loading the report brings the header
         // value back.
         config.ModelNumber = "other";
         ComplianceReporter reporter = mHostReporter();
         int added = 0;
         reporter.ResultAdded += delegate { added++; };
         reporter.DoLoadReport(Path.Combine(scratch, ComplianceReporter.REPORT_FILENAME));

         ReportedTest vpp = reporter.GetReportedTest(1);
         // 0.812 is 0.088 below the minimum 0.9; 0.088 / 0.2 = 44 % of the range, so the margin is
         // -44.0.
         Assert.Equal(new object[] { 1L, false, "812 mV", "-44.0" }, new object[] { vpp.NumTrials, vpp.Pass, vpp.TrialResults[0].ActualValue, vpp.TrialResults[0].Margin });
         Assert.Equal(Test.TestState.FAIL, vpp.GetTest().State);
         Assert.Equal(1, vpp.GetTest().CurrentTrialNum);
         // Test 2 ran but has no compliance step, so it has no result to load.
         Assert.Null(reporter.GetReportedTest(2));
         Assert.Equal("DSO90804A", config.ModelNumber);
         Assert.Equal(1, added);

         // a result whose test has left the test list is kept, and the header still loads
         config.ModelNumber = "other";
         // An empty test list: no test in it matches the stored result.
         reporter = new ComplianceReporter(new TestList(), new Evaluator(), new ReportHeader(), null);
         reporter.DoLoadReport(Path.Combine(scratch, ComplianceReporter.REPORT_FILENAME));
         Assert.Equal(new object[] { 1L, false }, new object[] { reporter.GetReportedTest(1).NumTrials, reporter.GetReportedTest(1).Pass });
         Assert.Equal("DSO90804A", config.ModelNumber);
      }

      [Fact]
      public void ReportInTheOldFormatIsConvertedAndRunsGoOnFromIt()
      {
         // The extra 1.0 reply is not read by this run; it is left for the run made after the old
         // report is loaded.
         mRun(mSampleTests(), SAMPLE + ":MEASure:VPP? CHANnel1|1.0\n");
         string dat = Path.Combine(mDeviceDir, "ScratchPad", ComplianceReporter.REPORT_FILENAME);
         // Overwrites the saved report with a result of one trial that uses the older layout,
         // which has no trial list, together with a header group.
         File.WriteAllText(dat, "<ComplianceReporter><TestResults><Result><TestID>1</TestID><TestName>Vpp</TestName><Pass>false</Pass>"
            + "<ActualValue>812 mV</ActualValue><Units>V</Units><Margin>-44.0</Margin><References><Reference><Units>V</Units><ActualDescriptor>Vpp</ActualDescriptor>"
            + "<ActualValue>812 mV</ActualValue><Pass>false</Pass><Margin>-44.0</Margin></Reference></References></Result></TestResults>"
            + "<ReportHeader><ReportHeaderGroups><ReportHeaderGroup><GroupName>General</GroupName><ReportHeaderItems><ReportHeaderItem>"
            + "<Name>Serial Number</Name><Value>MY0001</Value></ReportHeaderItem></ReportHeaderItems></ReportHeaderGroup></ReportHeaderGroups></ReportHeader></ComplianceReporter>");

         // This overload takes an application name. It rewrites the file with a data format marker
         // and applies the header's serial number to Config.
         mHostReporter().DoLoadReport("TestApp", dat);
         Assert.Contains("<DataFormat>LegacyVersionMultiTrials</DataFormat>", File.ReadAllText(dat));
         Assert.Equal("MY0001", Config.GetInstance().SerialNumber);
         // This run reads the remaining 1.0 and adds a second trial after the loaded one.
         ComplianceReporter reporter = mRun(mSampleTests(), "");

         ReportedTest vpp = reporter.GetReportedTest(1);
         Assert.Equal(2, vpp.NumTrials);
         Assert.False(vpp.Pass);
         // the old result is the first trial, the worst; statistics take it in
         Assert.Equal(new object[] { 0L, false, "812 mV", -44.0 }, new object[] { vpp.TrialResults[0].TrialNum, vpp.TrialResults[0].Pass, vpp.TrialResults[0].ActualValue, vpp.TrialResults[0].DoubleMargin });
         Assert.Equal(new object[] { 1L, true, "1 V" }, new object[] { vpp.TrialResults[1].TrialNum, vpp.TrialResults[1].Pass, vpp.TrialResults[1].ActualValue });
         // The statistics count both trials: the loaded 0.812 and the new 1.0.
         Assert.Equal(new object[] { 2L, 0.812, 1.0 }, new object[] { vpp.ActualValueStats.Count, Math.Round(vpp.ActualValueStats.Min, 6), Math.Round(vpp.ActualValueStats.Max, 6) });
      }

      private static string mShotTest(string value)
      {
         // A value inside the 0 to 1 limits with NeedImage, so the step's trial stores an image.
         return TestXml(1, "Shot", LimitStep("Vpp", value, "0", "1", "<NeedImage>true</NeedImage>"));
      }

      private static string mImage(ComplianceReporter reporter, int trial)
      {
         string image = reporter.GetReportedTest(1).TrialResults.Find(t => t.TrialNum == trial).TrialReferences[0].ImageFile;
         // An empty ImageFile means the trial kept no image, and null is returned then.
         return image == "" ? null : Path.Combine(Settings.GetInstance().ReportDir, image);
      }

      [Fact]
      public void QuickTestReportsADrawnScreenshot()
      {
         // Sets a private static flag through reflection; the finally block clears it so later
         // facts run without it.
         var quickTest = typeof(AppDebug).GetField("msQuickTest", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
         quickTest.SetValue(null, true);
         try
         {
            ComplianceReporter reporter = mRun(mShotTest("0.5"), "");

            // The drawn image is 640 by 480 and its name starts with the test ID, trial and test
            // name.
            using (System.Drawing.Bitmap png = new System.Drawing.Bitmap(mImage(reporter, 0)))
               Assert.Equal(new[] { 640, 480 }, new[] { png.Width, png.Height });
            Assert.StartsWith("1_1_Shot_", Path.GetFileName(mImage(reporter, 0)));
         }
         finally
         {
            quickTest.SetValue(null, false);
         }
      }

      // Red, as the GIF keeps it.
      private static bool mIsRed(System.Drawing.Color c)
      {
         // Allows some loss in the red channel while still requiring green and blue to be zero.
         return c.R > 240 && c.G == 0 && c.B == 0;
      }

      [Fact]
      public void ScopeScreenshotWithScalesIsSavedForTheWorstTrialsOnly()
      {
         // The config folder is made here rather than in mRun so the script can carry every
         // display query. The "@screen.gif" reply refers to the GIF written into this folder
         // below. The four VPP replies, 0.95, 0.5, 1.1 and 1.5, go to four runs and give margins
         // of 5 %, 50 %, -10 % and -50 %.
         mConfigDir = TestDirs.NewConfigDir(mShotTest("vpp"), (":MEASure:VPP? CHANnel1|0.95\n:MEASure:VPP? CHANnel1|0.5\n:MEASure:VPP? CHANnel1|1.1\n:MEASure:VPP? CHANnel1|1.5\n"
            + "*IDN?|KEYSIGHT,DSO9102A,MY1,05.70\n:DISPlay:CGRade?|0\n:DISPlay:DATA? GIF, GRATICULE, ON, NORMAL|@screen.gif\n"
            + ":CHANnel1:DISPlay?|1\n:CHANnel1:SCALe?|0.1\n:CHANnel1:OFFSet?|0\n:TIMebase:SCALe?|1E-9\n:TIMebase:POSition?|0\n:CHANnel2:DISPlay?|0\n"
            + ":FUNCtion1:DISPlay?|0\n:FUNCtion2:DISPlay?|0\n:FUNCtion3:DISPlay?|0\n:FUNCtion4:DISPlay?|0\n"
            + ":MEASure:JITTer:TRENd?|0\n:MEASure:JITTer:SPECtrum?|0\n").Replace("|", "\t"));
         // A plain red 200 by 100 image stands for the scope's screen.
         using (System.Drawing.Bitmap gif = new System.Drawing.Bitmap(200, 100))
         {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(gif))
               g.Clear(System.Drawing.Color.Red);
            gif.Save(Path.Combine(mConfigDir, "screen.gif"), System.Drawing.Imaging.ImageFormat.Gif);
         }
         // Puts a VPP measurement at the start of the steps, so the limit step's value vpp is set
         // before it is checked.
         File.WriteAllText(Path.Combine(mConfigDir, "app", "config", "tests.xml"), File.ReadAllText(Path.Combine(mConfigDir, "app", "config", "tests.xml"))
            .Replace("<Steps>", "<Steps><Step " + X + "'MeasStep' action='vpp = :MEASure:VPP? CHANnel1' />"));

         // Passing null is fine here because mConfigDir is already set, so the tests argument is
         // never read.
         ComplianceReporter reporter = mRun(null, "");
         using (System.Drawing.Bitmap png = new System.Drawing.Bitmap(mImage(reporter, 0)))
         {
            // the scope's screen with the scales below it
            Assert.Equal(200, png.Width);
            // The height is greater than the GIF's 100 rows because the scales are added below the
            // screen: the top stays red and the bottom row is not.
            Assert.True(png.Height > 100);
            Assert.True(mIsRed(png.GetPixel(10, 10)));
            Assert.False(mIsRed(png.GetPixel(10, png.Height - 1)));
         }
         // the report's table of the images, by the image's description
         TrialSummaryTable images = reporter.GetReportedTest(1).TrialSummaryTables[1];
         // The second summary table lists the images, named after the step descriptor, with file
         // paths relative to the report folder.
         Assert.Equal(new object[] { TrialSummaryTable.SummaryTableType.IMAGE_SUMMARY, "Vpp", "Trial 1: Vpp|" + Path.Combine("report_files", Path.GetFileName(mImage(reporter, 0))) },
            new object[] { images.Type, images.Name, mRow(images, 0) });
         // a better trial than the one whose files are kept: its screenshot is not saved
         reporter = mRun(null, "");
         // Trial 1 (50 %) is better than trial 0 (5 %), so no image is stored for it and only one
         // PNG exists.
         Assert.Null(mImage(reporter, 1));
         Assert.Single(Directory.GetFiles(Settings.GetInstance().ReportFilesDir, "*.png"));
         // failing trials (-10 %, then -50 %): the worse one keeps its screenshot
         mRun(null, "");
         reporter = mRun(null, "");
         // Trial 3 (-50 %) is worse than trial 2 (-10 %), so its screenshot is kept.
         Assert.NotNull(mImage(reporter, 3));
      }
   }
}
