/*
 * Runs a chosen set of tests from a test list file at the command line and saves a compliance
 * report. Main parses the test ids and calls Run. Run fills the shared Settings instance, loads
 * the test list and reloads any earlier report so that trials accumulate. It then calls mRunTrial
 * for each selected test. mRunTrial wires the test's events to the reporter, the console and
 * confirmation dialogs, walks the step list, then closes the trial in the reporter and the file
 * manager. The settings are set before anything in Run reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AgtAppUtilClass;
using TestStepLib.Steps;

namespace TestStepLib.Example
{
   /// <summary>
   /// Does the host's part for one run of a test list: the app framework that normally runs
   /// this library is not here. Arguments: test-config folder, device (report) folder, test ids.
   /// </summary>
   public class Program
   {
      public const string TEST_LIST_FILE = "tests.xml";
      public const string SCOPE_RESPONSES_FILE = "scope.txt";

      public static int Main(string[] args)
      {
         // With fewer than two arguments, the usage text is printed and exit code 2 is returned
         // without running anything.
         if (args.Length < 2)
         {
            Console.WriteLine("usage: TestStepLib.Example <test-config folder> <device folder> [test id ...]");
            return 2;
         }
         List<int> ids = new List<int>();
         // Arguments from the third on are test ids, and int.Parse throws on one that is not an
         // integer; for example "cfg dev 3 7" gives ids [3, 7].
         for (int i = 2; i < args.Length; i++)
            ids.Add(int.Parse(args[i]));
         Run(args[0], args[1], ids);
         // Exit code 0 is returned even when tests fail or are cancelled; the outcome is only in
         // the printed lines and the saved report.
         return 0;
      }

      /// <summary>
      /// Runs the tests (all when ids is empty), saves the report, and returns the reporter.
      /// </summary>
      public static ComplianceReporter Run(string configDir, string deviceDir, List<int> ids)
      {
         Settings settings = Settings.GetInstance();
         settings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, Path.GetFullPath(configDir));
         settings.DeviceBaseDir = Path.GetFullPath(deviceDir);
         // The scope address setting is pointed at the responses file inside the config folder,
         // built from the full config path.
         settings.SetSetting("ScopeAddress", Path.Combine(Path.GetFullPath(configDir), SCOPE_RESPONSES_FILE));
         settings.MarginHighlightingEnabled = true;
         settings.MarginWarningLevel = 10;
         settings.MarginCriticalLevel = 0;
         // CreateDirectory does nothing when the folder already exists.
         Directory.CreateDirectory(settings.ReportFilesDir);

         CustomTypes.LoadSatelliteAssemblies();
         Evaluator evaluator = new Evaluator();
         // Satellite assemblies are loaded first; the list is deserialized with
         // CustomTypes.TypeArray as its extra known types.
         TestList testList = (TestList)Utils.GetObjectFromFile(typeof(TestList), settings.ConfigDir, TEST_LIST_FILE, CustomTypes.TypeArray);
         ComplianceReporter reporter = new ComplianceReporter(testList, evaluator, new ReportHeader(), null);

         // Earlier runs on this device folder: their trials go on accumulating.
         string reportData = Path.Combine(settings.ReportDir, ComplianceReporter.REPORT_FILENAME);
         if (File.Exists(reportData))
            reporter.DoLoadReport(reportData);

         foreach (Test test in testList.Tests)
         {
            // An empty id list selects every test; otherwise tests run in the test list's order,
            // not the argument order, so ids [7, 3] over tests 3, 5, 7 run 3 then 7.
            if (ids.Count > 0 && !ids.Contains(test.Header.ID))
               continue;
            bool cancelled = mRunTrial(test, evaluator, reporter);
            Console.WriteLine(test.Header.ID + " " + test.Header.Name + ": " + (cancelled ? "CANCELLED" : test.State.ToString()));
         }

         // After all tests, the file manager and the reporter are told the run ended, and only
         // then is the report saved to settings.GetReportFile().
         AteFileManager.Instance.OnRunEnded();
         reporter.FinishRun();
         reporter.DoSaveReport(settings.GetReportFile());
         return reporter;
      }

      /// <summary>Runs one trial of the test; true when the user cancelled it.</summary>
      private static bool mRunTrial(Test test, Evaluator evaluator, ComplianceReporter reporter)
      {
         test.Evaluator = evaluator;
         test.InMultiTrial = true;   // each run adds a trial to the test's earlier ones
         test.NewResult += delegate(object sender, TestStep.ReportResultArgs e)
         {
            reporter.AddItem(e.compliancestep, e.test, e.result, e.AppendTrialResults);
         };
         test.NewImage += delegate(object sender, TestStep.ReportImageArgs e)
         {
            reporter.ReportImage(e.compliancestep, e.test, e.id.ToString(), e.CircleRedPoints);
         };
         test.StatusChanged += delegate(object sender, TestStep.StatusEventArgs e)
         {
            // When GlobalStatus is set, it is printed instead of the title, status and
            // instructions.
            Console.WriteLine("  " + (e.GlobalStatus ?? (e.title + ": " + e.status + " " + e.instructions)));
         };
         test.NeedUserConfirmation += delegate(object sender, Test.UserConfirmationEventArgs e)
         {
            // Cancel is set only when the user presses Cancel.
            e.Cancel = UserMsg.Ask(null, "Confirm to go on with the test.", test.Header.Name,
               MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) == DialogResult.Cancel;
         };
         test.VerifyConnection += delegate(object sender, TestStep.VerifyConnectionEventArgs e)
         {
            // Continue is true only when the user presses OK.
            e.Continue = UserMsg.Ask(null, "Connect " + e.ConnectionTag + ", then press OK.", test.Header.Name,
               MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) == DialogResult.OK;
         };
         test.ExistingResult += delegate(object sender, TestStep.GetExistingResultEventArgs e)
         {
            // Gives the test its earlier result from the reporter, which may have been filled from
            // the loaded report, looked up by the test's ID.
            e.Result = reporter.GetReportedTest(test.Header.ID);
         };

         test.Reset(false);
         bool cancelled = false;
         try
         {
            bool lastStep = false;
            TestStep step;
            // GetNextSubstep returns null after the last step; a step whose ShouldPerformStep is
            // false is skipped and the walk goes on.
            while ((step = test.StepList.GetNextSubstep(ref lastStep)) != null)
            {
               if (step.ShouldPerformStep())
                  step.PerformStep();
            }
         }
         catch (Test.UserCancelledTestException)
         {
            // A user cancel ends the step walk, but the trial is still finished below.
            cancelled = true;
         }
         catch (Exception e)
         {
            // an error in the test's steps ends this test only
            AppDebug.ShowException(e, test.Header.Name, "The test stopped at an error in its steps.");
         }
         // This runs after a normal end and after either catch, so every trial, whether cancelled
         // or failed, is closed in the reporter and the file manager.
         reporter.FinishTestTrial(test);
         AteFileManager.Instance.OnTrialEnded();
         // The number is incremented after FinishTestTrial, so the trial just reported keeps its
         // own number.
         test.CurrentTrialNum++;
         return cancelled;
      }
   }
}
