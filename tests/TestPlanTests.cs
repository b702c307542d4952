/*
 * Tests for TestPlanMgr that drive it as an app framework would, through a temp config folder
 * holding the TESTS list, the MAP test map and a scope answer file, with a SpeedSetUp tab whose
 * two check boxes supply the Speed setting. The constructor points the Settings singleton at these
 * folders and initializes the TestPlanMgr singleton with parents 900 and 905, and Dispose resets
 * that shared state so each test starts clean. A plan run follows a fixed order: CreateTestPlan,
 * StartingRun, then NextPermutation, SubstitutePermutationChildren and mRun for each permutation,
 * then FinishRun. The scope answers every rise-time query with 3.2E-11 s, which is 32 ps, so child
 * 901 passes and child 902 fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TestStepLib;
using TestStepLib.Example;
using TestStepLib.Objects;
using TestStepLib.TestPlan;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>A set-up tab with the test plan setting Speed (values Speed_5G, Speed_8G).</summary>
   public class SpeedSetUp : CustomDeviceDescription
   {
      /// <summary>
      /// Both boxes get TestPlanConfigVar "Speed", so they are the two values of one plan setting,
      /// and their Names must match the Value names in MAP.
      /// </summary>
      public readonly PersistentCheckBox Speed5G = new PersistentCheckBox();
      public readonly PersistentCheckBox Speed8G = new PersistentCheckBox();

      public SpeedSetUp()
      {
         Speed5G.Name = "Speed_5G";
         Speed5G.TestPlanConfigVar = "Speed";
         Speed8G.Name = "Speed_8G";
         Speed8G.TestPlanConfigVar = "Speed";
         Controls.Add(Speed5G);
         Controls.Add(Speed8G);
         Speed5G.ClearSetting();
         Speed8G.ClearSetting();
      }

      protected override TestFilter mOnNeedStartupFilter()
      {
         return null;
      }
   }

   /// <summary>
   /// Test plans driven as an app framework does: parent test 900 ("Speed") has child 901 for
   /// Speed_5G (passes) and 902 for Speed_8G (fails); test 905 has no children.
   /// </summary>
   public class TestPlanTests : IDisposable
   {
      /// <summary>
      /// Child 901 checks the rise time against 20 to 40 ps, so 32 ps passes. Child 902 checks it
      /// against 20 to 30 ps, so 32 ps fails. Each child first reports the current $(Speed)
      /// variable as text. Test 905 only reports the constant 1.
      /// </summary>
      public const string TESTS =
         "<Test><Header><ID>901</ID><Name>Rise 5G</Name></Header><Steps>" +
         "<Step xsi:type=\"ReportMeasStep\"><ActualDescriptor>Speed</ActualDescriptor><ActualText>$(Speed)</ActualText></Step>" +
         "<Step xsi:type=\"MeasStep\" action=\"rise = :MEASure:RISetime? CHANnel1\" />" +
         "<Step xsi:type=\"ComplianceStep\"><ActualDescriptor>Rise Time</ActualDescriptor><ActualValue>rise</ActualValue>" +
         "<PassLimits><Min>20E-12</Min><Max>40E-12</Max></PassLimits><Units>s</Units></Step></Steps></Test>" +
         "<Test><Header><ID>905</ID><Name>Other</Name></Header><Steps>" +
         "<Step xsi:type=\"ReportMeasStep\"><ActualDescriptor>X</ActualDescriptor><ActualValue>1</ActualValue></Step></Steps></Test>" +
         "<Test><Header><ID>902</ID><Name>Rise 8G</Name></Header><Steps>" +
         "<Step xsi:type=\"ReportMeasStep\"><ActualDescriptor>Speed</ActualDescriptor><ActualText>$(Speed)</ActualText></Step>" +
         "<Step xsi:type=\"MeasStep\" action=\"rise = :MEASure:RISetime? CHANnel1\" />" +
         "<Step xsi:type=\"ComplianceStep\"><ActualDescriptor>Rise Time</ActualDescriptor><ActualValue>rise</ActualValue>" +
         "<PassLimits><Min>20E-12</Min><Max>30E-12</Max></PassLimits><Units>s</Units></Step></Steps></Test>";

      /// <summary>
      /// Parent 900 splits on Speed: Speed_5G selects child 901 and Speed_8G selects child 902.
      /// Test 905 has no Map entry, so it never has children.
      /// </summary>
      public const string MAP =
         "<TestMapSet><Maps><Map parentid=\"900\"><Variable name=\"Speed\"><Values>" +
         "<Value name=\"Speed_5G\"><childid>901</childid></Value>" +
         "<Value name=\"Speed_8G\"><childid>902</childid></Value>" +
         "</Values></Variable></Map></Maps></TestMapSet>";

      public readonly string ConfigDir;
      public readonly string DeviceDir;
      public readonly SpeedSetUp SetUp = new SpeedSetUp();
      public readonly List<TestInfo> AllTestInfo = new List<TestInfo>();
      /// <summary>
      /// Captures the static before any test runs so that Dispose can put it back, because a static
      /// outlives the test instance.
      /// </summary>
      private readonly int mTrialsToStore = ComplianceReporter.NUM_WORST_TRIALS_TO_STORE;

      public TestPlanTests()
      {
         // The scope line is the MeasStep's command upper-cased, tab-separated from the 3.2E-11
         // answer.
         ConfigDir = TestDirs.NewConfigDir(TESTS, ":MEASURE:RISETIME? CHANNEL1\t3.2E-11\n");
         DeviceDir = TestDirs.NewDeviceDir();
         // The map must be written before Initialize is called on the next lines. Initialize reads
         // it and throws on a malformed map, as MalformedTestMapIsAnError shows.
         File.WriteAllText(Path.Combine(ConfigDir, "app", "config", "testmap.xml"), MAP);
         Settings.GetInstance().SetSetting(Settings.TEST_CONFIG_DIR_SETTING, Path.GetFullPath(ConfigDir));
         Settings.GetInstance().DeviceBaseDir = DeviceDir;
         // Save writes TestPlan.dat into this folder, so it must exist first.
         Directory.CreateDirectory(Settings.GetInstance().ReportDir);
         // Only the parents are registered as TestInfo. Children 901 and 902 are known to the
         // manager only through testmap.xml.
         AllTestInfo.Add(new TestInfo(900, "Speed", new PermutationPredicateContainer()));
         AllTestInfo.Add(new TestInfo(905, "Other", new PermutationPredicateContainer()));

         TestPlanMgr.I.CapabilityEnabled = true;
         TestPlanMgr.I.Initialize(AllTestInfo, new ComplianceReporter());
         TestPlanMgr.I.SetUpGui = SetUp;
         TestPlanMgr.I.AvailableTestIds = new List<int> { 900, 905 };
         // The manager is a singleton, so plans created by a previous test or loaded earlier are
         // cleared here before each test.
         TestPlanMgr.I.RemoveAllTestPlans();
         TestPlanMgr.I.SkipCompletedPermutations = false;
      }

      /// <summary>
      /// Runs after every test. It closes any run left open, turns off plan runs, drops all plans
      /// and restores the static trial count.
      /// </summary>
      public void Dispose()
      {
         TestPlanMgr.I.FinishRun();
         TestPlanMgr.I.TestPlanRunEnabled = false;
         TestPlanMgr.I.RemoveAllTestPlans();
         TestPlanMgr.I.ReplacingCustomDeviceDescription();
         ComplianceReporter.NUM_WORST_TRIALS_TO_STORE = mTrialsToStore;
      }

      /// <summary>
      /// Returns a new list on each call, so a caller may append terms without affecting other
      /// callers.
      /// </summary>
      public static List<PermutationTerm> BothSpeeds()
      {
         return new List<PermutationTerm> { new PermutationTerm("Speed", "Speed_5G"), new PermutationTerm("Speed", "Speed_8G") };
      }

      /// <summary>Runs the tests through the example program; the framework hands its reporter to TestPlanMgr.</summary>
      private ComplianceReporter mRun(List<int> ids)
      {
         // The framework's reporter is handed back through Initialize. Without that step, status
         // text and image indexes would not reflect the results just produced.
         ComplianceReporter reporter = Program.Run(ConfigDir, DeviceDir, ids);
         TestPlanMgr.I.Initialize(AllTestInfo, reporter);
         return reporter;
      }

      /// <summary>
      /// Plan runs need a plan for 900, the run flag set and both plan values ticked. The assert
      /// shows StartingRun's message if any of these is missing.
      /// </summary>
      private void mStartPlanRun()
      {
         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         TestPlanMgr.I.TestPlanRunEnabled = true;
         SetUp.Speed5G.Checked = true;
         SetUp.Speed8G.Checked = true;
         string message = null;
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }), message);
      }

      [Fact]
      public void PlanRunsEachPermutationAndTracksCompletion()
      {
         mStartPlanRun();
         // No child has been reported yet, so the parent shows 9.
         Assert.Equal(9, TestPlanMgr.I.GetTestStatImageIndex(900));   // NOT_TESTED
         List<int> ids;
         // The first permutation sets Speed to Speed_5G and sets one variable per value: Speed_8G
         // is "0.0" now and "1.0" in the next permutation.
         Assert.True(TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids));
         Assert.Equal("Speed_5G", Config.GetInstance().GetVariable("Speed"));
         Assert.Equal("0.0", Config.GetInstance().GetVariable("Speed_8G"));
         // The map turns parent 900 into the child for the current permutation.
         Assert.Equal(new List<int> { 901 }, TestPlanMgr.I.SubstitutePermutationChildren(ids));
         mRun(new List<int> { 901 });
         // 901 passed and 8G is still pending, so the parent shows 23.
         Assert.Equal(23, TestPlanMgr.I.GetTestStatImageIndex(900));   // GROUP_SOME_PASSED
         string status = TestPlanMgr.I.GetCurrentStatus();
         // The status text names only the permutations still left, so Speed_8G appears in it and
         // Speed_5G does not.
         Assert.Contains("Remaining Permutations Summary (overall)", status);
         Assert.Contains("Speed_8G", status);
         Assert.DoesNotContain("Speed_5G", status);

         Assert.True(TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids));
         Assert.Equal("1.0", Config.GetInstance().GetVariable("Speed_8G"));
         Assert.Equal(new List<int> { 902 }, TestPlanMgr.I.SubstitutePermutationChildren(ids));
         mRun(new List<int> { 902 });
         // Both permutations have run, so NextPermutation returns false.
         Assert.False(TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids));
         TestPlanMgr.I.FinishRun();

         // After FinishRun one child has passed and one has failed, so both the test index and the
         // group index are 25.
         Assert.Equal(25, TestPlanMgr.I.GetTestStatImageIndex(900));   // GROUP_SOME_PASSED_SOME_FAILED_DONE
         Assert.Equal(25, TestPlanMgr.I.GetGroupStateImageIndex(new List<int> { 900 }));
         Assert.Contains("All permutations for all test plans are complete.", TestPlanMgr.I.GetCurrentStatus());
      }

      [Fact]
      public void SkipCompletedPermutationsLeavesOutPermutationsAlreadyRun()
      {
         mStartPlanRun();
         List<int> ids;
         TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids);
         mRun(TestPlanMgr.I.SubstitutePermutationChildren(ids));
         // This first run completes the 5G permutation. The second StartingRun below then skips
         // it.
         TestPlanMgr.I.FinishRun();

         TestPlanMgr.I.SkipCompletedPermutations = true;
         string message = null;
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         // With SkipCompletedPermutations set, the already-run 5G permutation yields no ids. The
         // next call yields parent 900 itself.
         TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids);
         Assert.Empty(ids);
         TestPlanMgr.I.NextPermutation(new List<int> { 900 }, out ids);
         Assert.Equal(new List<int> { 900 }, ids);
      }

      [Fact]
      public void ChildExecutesOnlyWhenItsSettingIsSelected()
      {
         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         TestPlanMgr.I.TestPlanRunEnabled = true;
         SetUp.Speed5G.Checked = true;
         // Only 5G is ticked, so only its child, 901, is expected to run.
         SetUp.Speed8G.Checked = false;
         string message = null;
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         Assert.True(TestPlanMgr.I.WillChildIdExecuteThisRun(901));
         Assert.False(TestPlanMgr.I.WillChildIdExecuteThisRun(902));

         // parent 100 over Speed and Lanes excludes 8G with x4: its child for 8G/x4 never runs, though both are ticked
         File.WriteAllText(Path.Combine(ConfigDir, "app", "config", "testmap.xml"), MAP.Replace("</Maps>", "<Map parentid=\"100\"><Variable name=\"Speed\"><Values>"
            + "<Value name=\"Speed_5G\"><childid>101</childid></Value><Value name=\"Speed_8G\"><Variable name=\"Lanes\"><Values><Value name=\"Lanes_x1\"><childid>103</childid></Value>"
            + "<Value name=\"Lanes_x4\"><childid>104</childid></Value></Values></Variable></Value></Values></Variable></Map></Maps>"));
         // The exclusion is an AND of Speed_8G and Lanes_x4. It removes child 104 even though both
         // of its settings are ticked, while 103 (8G with x1) still runs.
         PermutationPredicateContainer exclusions = new PermutationPredicateContainer();
         exclusions.Add(new PermutationPredicate { Operator = "AND", Terms = new[] { new PermutationTerm("Speed", "Speed_8G"), new PermutationTerm("Lanes", "Lanes_x4") } });
         AllTestInfo.Add(new TestInfo(100, "Lanes", exclusions));
         // Re-initializing makes the manager read the rewritten map and the new TestInfo for 100.
         TestPlanMgr.I.Initialize(AllTestInfo, new ComplianceReporter());
         TestPlanMgr.I.AvailableTestIds = new List<int> { 900, 905, 100 };
         List<PermutationTerm> terms = BothSpeeds();
         foreach (string lanes in new[] { "Lanes_x1", "Lanes_x4" })
         {
            // The Lanes boxes are added to the set-up tab so that StartingRun finds a ticked,
            // enabled control for each Lanes term of the plan.
            SetUp.Controls.Add(new PersistentCheckBox { Name = lanes, TestPlanConfigVar = "Lanes", Checked = true });
            terms.Add(new PermutationTerm("Lanes", lanes));
         }
         SetUp.Speed8G.Checked = true;
         TestPlanMgr.I.CreateTestPlan(terms, 100);
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 100 }), message);
         Assert.True(TestPlanMgr.I.WillChildIdExecuteThisRun(103));
         Assert.False(TestPlanMgr.I.WillChildIdExecuteThisRun(104));
      }

      [Fact]
      public void CreateGetAndRemoveTestPlans()
      {
         // 77 is neither in AllTestInfo nor among the available ids, so CreateTestPlan refuses it.
         Assert.Throws<SystemException>(() => TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 77));
         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         TestPlanMgr.I.CreateTestPlan(new List<PermutationTerm> { new PermutationTerm("Speed", "Speed_8G") }, 905);
         Assert.Equal(BothSpeeds(), TestPlanMgr.I.GetTestPlan(900));
         // Both available tests, 900 and 905, now have plans.
         Assert.Contains("All test plans defined.", TestPlanMgr.I.GetCurrentStatus());

         TestPlanMgr.I.RemoveTestPlan(900);
         Assert.Empty(TestPlanMgr.I.GetTestPlan(900));
         // Status lines end in \r\n, and each remaining plan is listed on its own line after a
         // tab.
         Assert.Contains("Only these test plans defined:\r\n\tOther", TestPlanMgr.I.GetCurrentStatus());
         TestPlanMgr.I.RemoveAllTestPlans();
         Assert.Equal("No test plans defined.\r\n", TestPlanMgr.I.GetCurrentStatus());

         // a new project drops the plans of tests not available now too
         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         // New is called while 900 is unavailable, so its plan is dropped. Making 900 available
         // again afterwards does not restore the plan.
         TestPlanMgr.I.AvailableTestIds = new List<int> { 905 };
         TestPlanMgr.I.New();
         TestPlanMgr.I.AvailableTestIds = new List<int> { 900, 905 };
         Assert.Empty(TestPlanMgr.I.GetTestPlan(900));
      }

      [Fact]
      public void StartingRunReportsWhatStopsTheRun()
      {
         string message = null;
         SetUp.Speed5G.Checked = true;
         SetUp.Speed8G.Checked = true;
         // Without a plan run, exactly one Speed box must be ticked. Here both are ticked, so the
         // run is refused.
         Assert.False(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         Assert.Contains("one and only one TestPlan 'Speed' setting", message);

         TestPlanMgr.I.TestPlanRunEnabled = true;
         // Once plan runs are enabled, each requested parent needs a plan.
         Assert.False(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         Assert.StartsWith("One or more required Test Plans are not defined.", message);

         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         // A plan value whose check box is disabled is listed in the message, one "-
         // Variable=Value" line each, separated by \n.
         SetUp.Speed8G.Enabled = false;
         Assert.False(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         Assert.Contains("disabled on the 'Set Up' tab:\n- Speed=Speed_8G\n", message);
      }

      [Fact]
      public void WithoutPlanRunTheCheckedSettingPicksTheChild()
      {
         SetUp.Speed5G.Checked = false;
         SetUp.Speed8G.Checked = true;
         string message = null;
         // With Speed_8G as the single tick, Speed is set to it and parent 900 maps to 902. Test
         // 905 passes through unchanged and keeps its position.
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900, 905 }));
         Assert.Equal("Speed_8G", Config.GetInstance().GetVariable("Speed"));
         Assert.Equal(new List<int> { 902, 905 }, TestPlanMgr.I.SubstitutePermutationChildren(new List<int> { 900, 905 }));

         SetUp.Speed8G.Checked = false;
         // With no Speed box ticked there is no child to pick, so substitution throws and names
         // the parent test.
         ArgumentException e = Assert.Throws<ArgumentException>(() => TestPlanMgr.I.SubstitutePermutationChildren(new List<int> { 900 }));
         Assert.StartsWith("This permutation is not available for test 'Speed'", e.Message);
      }

      [Fact]
      public void ImageIndexWithoutPlanRunFollowsReportedChildren()
      {
         SetUp.Speed5G.Checked = true;
         string message = null;
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         mRun(new List<int> { 901 });
         TestPlanMgr.I.FinishRun();
         // The group image index covers 900 and 905. Test 905 was never run, so the group only
         // shows 23.
         Assert.Equal(23, TestPlanMgr.I.GetGroupStateImageIndex(new List<int> { 900, 905 }));   // GROUP_SOME_PASSED
         // 900's image follows the child selected by the current tick. Here that is 901, which
         // passed, so it shows 21.
         Assert.Equal(21, TestPlanMgr.I.GetTestStatImageIndex(900));   // GROUP_ALL_PASSED: child 901 ran and passed
         SetUp.Speed5G.Checked = false;
         SetUp.Speed8G.Checked = true;
         // Only the tick changes here, with no new run. The selected child becomes 902, which has
         // no result, so the image falls back to 9.
         Assert.Equal(9, TestPlanMgr.I.GetTestStatImageIndex(900));   // child 902 not tested
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900 }));
         mRun(TestPlanMgr.I.SubstitutePermutationChildren(new List<int> { 900 }));
         TestPlanMgr.I.FinishRun();
         // Child 902 measured 32 ps against a 30 ps maximum and failed, so the image is 20.
         Assert.Equal(20, TestPlanMgr.I.GetTestStatImageIndex(900));   // GROUP_ALL_FAILED: child 902 failed
      }

      [Fact]
      public void SaveAndLoadKeepPlansInReportFolder()
      {
         TestPlanMgr.I.CreateTestPlan(BothSpeeds(), 900);
         TestPlanMgr.I.TestPlanRunEnabled = true;
         // Save stores both the plans and the run flag in ReportDir. The flag and the plans are
         // cleared next, so Load must bring both back.
         TestPlanMgr.I.Save();
         Assert.True(File.Exists(Path.Combine(Settings.GetInstance().ReportDir, "TestPlan.dat")));
         TestPlanMgr.I.TestPlanRunEnabled = false;
         TestPlanMgr.I.RemoveAllTestPlans();

         TestPlanMgr.I.Load();
         Assert.True(TestPlanMgr.I.TestPlanRunEnabled);
         Assert.Equal(BothSpeeds(), TestPlanMgr.I.GetTestPlan(900));
      }

      [Fact]
      public void CheckBoxesAndButtonFollowTestPlanRunEnabled()
      {
         CheckBox first = new CheckBox();
         CheckBox second = new CheckBox();
         Button button = new Button();
         // Registered check boxes mirror TestPlanRunEnabled in both directions. A registered
         // button is enabled only while the flag is true.
         TestPlanMgr.I.RegisterCheckBox(first);
         TestPlanMgr.I.RegisterCheckBox(second);
         TestPlanMgr.I.RegisterButton(button);
         Assert.False(button.Enabled);

         first.Checked = true;
         Assert.True(TestPlanMgr.I.TestPlanRunEnabled);
         Assert.True(second.Checked);
         Assert.True(button.Enabled);
         // Unticking any registered box clears the flag, and the other boxes and the button follow
         // it.
         second.Checked = false;
         Assert.False(TestPlanMgr.I.TestPlanRunEnabled);
         Assert.False(first.Checked);
         Assert.False(second.Checked);
         Assert.False(button.Enabled);
      }

      [Fact]
      public void ManageButtonOpensDialogThatCreatesAndRemovesPlans()
      {
         Button button = new Button();
         TestPlanMgr.I.RegisterButton(button);
         TestPlanMgr.I.TestPlanRunEnabled = true;
         string statusShown = null;
         bool created = false;
         EventHandler onIdle = null;
         // Runs on each idle of the dialog's message loop. It returns early until the newest open
         // form is the dialog, then unsubscribes so its steps run only once. The asserts after
         // PerformClick read values set here, so the click must return only after this handler
         // closes the dialog.
         onIdle = delegate
         {
            // The last entry of OpenForms is the form opened most recently.
            Form dlg = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
            if (!(dlg is ManageTestPlansDlg))
               return;
            Application.Idle -= onIdle;
            CheckedListBox settings = null;
            foreach (Control c in dlg.Controls)
            {
               if (c is CheckedListBox) settings = (CheckedListBox)c;
               if (c is TextBox) statusShown = c.Text;
            }
            // Ticking the first listed setting and clicking Create Plan gives 900 a plan with
            // exactly one term, which Remove Plan then deletes.
            settings.SetItemChecked(0, true);
            mClick(dlg, "Create Plan");
            created = TestPlanMgr.I.GetTestPlan(900).Count == 1;
            mClick(dlg, "Remove Plan");
            dlg.Close();
         };
         Application.Idle += onIdle;
         button.PerformClick();

         Assert.Equal("No test plans defined.\r\n", statusShown);
         Assert.True(created);
         Assert.Empty(TestPlanMgr.I.GetTestPlan(900));
      }

      /// <summary>
      /// Searches only the form's top-level controls and clicks every button whose text matches
      /// exactly.
      /// </summary>
      private static void mClick(Form form, string text)
      {
         foreach (Control c in form.Controls)
         {
            if (c is Button && c.Text == text)
               ((Button)c).PerformClick();
         }
      }

      [Fact]
      public void MalformedTestMapIsAnError()
      {
         // A second Map with parentid 900 is added, so the map names that parent twice and
         // Initialize rejects it.
         File.WriteAllText(Path.Combine(ConfigDir, "app", "config", "testmap.xml"),
            MAP.Replace("</Maps>", "<Map parentid=\"900\"><Variable name=\"Speed\"><Values /></Variable></Map></Maps>"));
         FormatException e = Assert.Throws<FormatException>(() => TestPlanMgr.I.Initialize(AllTestInfo, new ComplianceReporter()));
         Assert.Contains("parentid=900 is listed more than once", e.Message);
      }

      [Fact]
      public void ReporterFinishRunGroupsResultsByParentTest()
      {
         SetUp.Speed5G.Checked = true;
         string message = null;
         Assert.True(TestPlanMgr.I.StartingRun(ref message, new List<int> { 900, 905 }));
         // tests.xml lists 901, 905, 902, yet the reporter is expected to give 901, 902, 905. Both
         // children of 900 come first, in ID order, ahead of 905.
         ComplianceReporter reporter = mRun(new List<int>());
         List<int> order = new List<int>();
         foreach (ReportedTest test in reporter.ReportedTests)
            order.Add(test.TestDescription.TestID);
         Assert.Equal(new List<int> { 901, 902, 905 }, order);
      }
   }
}
