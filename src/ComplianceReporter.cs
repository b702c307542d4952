/*
 * Collects the results produced during a test run into a list of ReportedTest objects, keeps the
 * matching Test objects in step with them, and turns that list into a saved report. AddItem,
 * FinishTestTrial and FinishRun fill and order the list while tests run, and ReportImage captures
 * an instrument screenshot with a scales table for a compliance step. DoSaveReport serializes the
 * whole object with XmlSerializer into an .xml file, a reloadable .dat file and an .html file
 * built with report.xsl. DoLoadReport reads a .dat file back, reattaches each result to the test
 * list and copies header values into Config. Added, deleted and changed events go through private
 * delegates and are muted while mInhibitChangeEvents is set, so loading and clearing raise one
 * summary event at the end instead of one per result.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Xsl;
using System.Text;
using System.Runtime.CompilerServices;
using AgtAppUtilClass;
using TestStepLib.Steps;
using System.Threading;
using TestStepLib.TestPlan;
using System.Linq;

namespace TestStepLib
{
   /// <summary>
   /// Holds the report state that gets serialized: the public fields and read/write properties are
   /// what XmlSerializer writes to the .xml and .dat files. The private fields hold runtime links
   /// to the test list, evaluator and device description, and these must be supplied through the
   /// four-argument constructor or SetDeviceDescription before results are synced or images are
   /// named.
   /// </summary>
   public class ComplianceReporter : IResultNotifySink
   {
      public const string REPORT_FILENAME = "report.dat";
      /// <summary>
      /// Margin highlighting options copied from Settings into the report by mUpdateReportHeader,
      /// so that the serialized report carries the thresholds in force when it was saved.
      /// </summary>
      public class MarginReportingConfig
      {
         public bool MarginReporting;
         public double WarningAtPercent;
         public double CriticalAtPercent;


         /// <summary>
         /// XmlSerializer needs a public parameterless constructor to rebuild this nested type
         /// during load.
         /// </summary>
         public MarginReportingConfig()
         {
         }
      }

      /// <summary>
      /// Starts from CurrentDataFormat, which always returns LegacyVersionMultiTrials, so every
      /// newly built reporter is tagged with that format.
      /// </summary>
      public DataFormatConverter.eDataFormat DataFormat = CurrentDataFormat;
      public MarginReportingConfig MarginReporting = new MarginReportingConfig();

      /// <summary>
      /// Serialized as a TestResults element with one Result child per test; the order of this list
      /// is the order in the report, which FinishRun may rearrange.
      /// </summary>
      [XmlArray("TestResults"), XmlArrayItem("Result", typeof(ReportedTest))]
      public List<ReportedTest> ReportedTests = new List<ReportedTest>();

      [NonSerialized]
      private SaveFileDialog dlgSaveFile = new SaveFileDialog();
      [NonSerialized]
      private OpenFileDialog dlgOpenFile = new OpenFileDialog();
      [NonSerialized]
      private const string LAST_TEST_DATE = "Last Test Date";
      [NonSerialized]
      private const string MODEL_NUMBER = "Model Number";
      [NonSerialized]
      private const string INFINIIUM_MODEL_NUMBER = "Infiniium Model Number";
      [NonSerialized]
      private const string SERIAL_NUMBER = "Serial Number";
      [NonSerialized]
      private const string INFINIIUM_SERIAL_NUMBER = "Infiniium Serial Number";
      [NonSerialized]
      private const string INFINIIUM_SW_VERSION = "Infiniium SW Version";
      /// <summary>
      /// Number of user function traces that mGetScalesString polls, FUNC1 through FUNC4.
      /// </summary>
      [NonSerialized]
      private const int N_USER_FNS = 4;
      /// <summary>
      /// Vertical division count, used to turn a full-scale vertical range into a per-division
      /// value and to draw the horizontal grid lines of the QuickTest placeholder image.
      /// </summary>
      [NonSerialized]
      private const int N_YDIVS = 8;
      /// <summary>
      /// Horizontal division count, used the same way for the time axis and for the vertical grid
      /// lines.
      /// </summary>
      [NonSerialized]
      private const int N_XDIVS = 10;
      /// <summary>
      /// Time of the most recent AddItem call; written into the header as the last test date and
      /// parsed back from it on load, so it keeps the default DateTime value until one of those
      /// happens.
      /// </summary>
      [NonSerialized]
      private DateTime mLastResultTime;

      /// <summary>
      /// Index of the worst stored trial.
      /// </summary>
      internal const int WORST_TRIAL_INDEX = 0;
      /// <summary>
      /// Upper limit on stored worst trials; MaxTrialsToStoreFiles and
      /// SetDefaultViewFilterWorstNTrials are clamped or checked against it.
      /// </summary>
      public static int NUM_WORST_TRIALS_TO_STORE = 25;
      /// <summary>
      /// Takes the value of NUM_WORST_TRIALS_TO_STORE (25) when the type is initialized, because
      /// static fields initialize in textual order; later assignments to NUM_WORST_TRIALS_TO_STORE
      /// do not change it.
      /// </summary>
      internal static int TEMP_TRIAL_INDEX = NUM_WORST_TRIALS_TO_STORE;
      /// <summary>
      /// Backing value for MaxTrialsToStoreFiles; the getter caps what it returns at
      /// NUM_WORST_TRIALS_TO_STORE.
      /// </summary>
      private static int mMaxTrialsToStoreFiles = 1;
      [NonSerialized]
      private CustomDeviceDescription mCustomDeviceDescription;
      [NonSerialized]
      private Evaluator mEvaluator;
      [NonSerialized]
      private TestList mTestList;
      /// <summary>
      /// While true, the added, deleted and changed delegates are not invoked; bulk operations set
      /// it so that listeners are not called once per result.
      /// </summary>
      [NonSerialized]
      private bool mInhibitChangeEvents;
      /// <summary>
      /// Per-instance half of the screen capture switch; the InhibitScreenCapture property also
      /// honours the global InternalSettingsMgr flag.
      /// </summary>
      [NonSerialized]
      private bool mInhibitScreenCapture;
      private const int MAX_N_COMPLIANCE_ITEMS = 1;
      /// <summary>
      /// Fallback for ViewFilterWorstNTrials when Settings has no stored value; replaced by
      /// SetDefaultViewFilterWorstNTrials.
      /// </summary>
      private static int mDefaultViewFilterWorstNTrials = 1;
      /// <summary>
      /// Settings key under which ViewFilterWorstNTrials is kept as a string.
      /// </summary>
      public static string ViewFilterWorstNTrialsSetting = "ViewFilterWorstNTrials";
      private static bool mDefaultViewFilterIncludeImages = true;
      public static string ViewFilterIncludeImagesSetting = "ViewFilterShowImages";
      /// <summary>
      /// Fallback ordering used by TrialOrderingScheme when Settings holds no value for
      /// mTrialOrderingSchemeSetting.
      /// </summary>
      private static ReportedTestTrialContainer.ResultSortingScheme mDefaultTrialOrderingScheme = ReportedTestTrialContainer.ResultSortingScheme.WorstFirst;
      private static string mTrialOrderingSchemeSetting = "ViewFilterTrialOrdering";

      /// <summary>
      /// Replaced wholesale by the constructor argument and rebuilt from scratch by
      /// mUpdateReportHeader on every save.
      /// </summary>
      public ReportHeader ReportHeader = new ReportHeader();

      public static DataFormatConverter.eDataFormat CurrentDataFormat
      {
         get
         {
            return DataFormatConverter.eDataFormat.LegacyVersionMultiTrials;
         }
      }

      /// <summary>
      /// Used by XmlSerializer when a report is read back; an instance built this way has no test
      /// list, evaluator or device description, so only its serialized fields are meaningful.
      /// </summary>
      public ComplianceReporter()
      {
      }

      /// <summary>
      /// Wires the reporter to the live test list and evaluator; methods that look up tests or name
      /// images depend on these references being set.
      /// </summary>
      public ComplianceReporter(TestList l, Evaluator e, ReportHeader h, CustomDeviceDescription DeviceDescription)
      {
         mTestList = l;
         mEvaluator = e;
         ReportHeader = h;
         mCustomDeviceDescription = DeviceDescription;
      }

      public void SetDeviceDescription(CustomDeviceDescription DeviceDescription)
      {
         mCustomDeviceDescription = DeviceDescription;
      }

      private void mSetMarginReporting(bool Report, double WarningAtPercent, double CriticalAtPercent)
      {
         MarginReporting.MarginReporting = Report;
         MarginReporting.WarningAtPercent = WarningAtPercent;
         MarginReporting.CriticalAtPercent = CriticalAtPercent;
      }

      /// <summary>
      /// Copies every file in the reportdistrib folder under the test configuration directory into
      /// dir, creating dir first and overwriting files of the same name, so that a report folder
      /// carries its own style sheet and support files.
      /// </summary>
      public void CopyDistribFiles(string dir)
      {
         DirectoryInfo distribDir = new DirectoryInfo(Path.Combine(Settings.GetInstance().GetTestConfigDir(), "reportdistrib"));

         Directory.CreateDirectory(dir);
         FileInfo[] files = distribDir.GetFiles("*.*");
         foreach (FileInfo fi in files)
         {
            if (!Directory.Exists(fi.DirectoryName)) Directory.CreateDirectory(fi.DirectoryName);

            string dest = Path.Combine(dir, fi.Name);
            // File.Copy with overwrite fails on a read-only destination, so the destination's
            // attributes are rewritten without the ReadOnly bit before copying.
            if (File.Exists(dest))
            {
               // Clear Read Only Attribute since we want to write over this file
               File.SetAttributes(dest, File.GetAttributes(fi.FullName) & ~FileAttributes.ReadOnly);
            }

            File.Copy(Path.Combine(fi.DirectoryName, fi.Name), Path.Combine(dir, fi.Name), true);
         }
      }

      /// <summary>
      /// Rebuilds the header from nothing on each save: first the groups from the custom device
      /// description, then instrument software version, model and serial number, application
      /// version, and finally the last test date. Each Config value is added only when it is not
      /// null or empty, so absent values leave no empty rows.
      /// </summary>
      private void mUpdateReportHeader()
      {
         ReportHeader.ReportHeaderGroups.Clear();
         // Update Custom Header
         if (mCustomDeviceDescription != null)
         {
            ReportHeader.ReportHeaderGroup[] headerGroups = mCustomDeviceDescription.GetReportHeaderGroups();
            foreach (ReportHeader.ReportHeaderGroup group in headerGroups)
            {
               foreach (ReportHeader.ReportHeaderItem item in group.ReportHeaderItems)
               {
                  // Null entries in a group's item array are skipped rather than added as blank
                  // headers.
                  if (item != null)
                     ReportHeader.AddHeader(group.GroupName, item.Name, item.Value);
               }
            }
         }

         // Add Infiniium SW Version
         string sw = Config.GetInstance().InfiniiumSWVersion;
         if (sw != null && sw != "")
         {
            ReportHeader.AddHeader(INFINIIUM_SW_VERSION, sw);
         }
         String val = Config.GetInstance().ModelNumber;
         if (val != null && val != "")
         {
            ReportHeader.AddHeader(INFINIIUM_MODEL_NUMBER, val);
         }
         val = Config.GetInstance().SerialNumber;
         if (val != null && val != "")
         {
            ReportHeader.AddHeader(INFINIIUM_SERIAL_NUMBER, val);
         }
         val = Config.GetInstance().AppVersion;
         if (!String.IsNullOrEmpty(val))
         {
            ReportHeader.AddHeader("Application SW Version", val);
         }
         // Add the System Last Test Date
         ReportHeader.AddHeader(LAST_TEST_DATE, mLastResultTime.ToString());

         Settings settings = Settings.GetInstance();

         // Copies the current highlighting settings into the serialized MarginReporting block so
         // the style sheet sees the thresholds that applied when the report was written.
         mSetMarginReporting(settings.MarginHighlightingEnabled, (double)settings.MarginWarningLevel, (double)settings.MarginCriticalLevel);
      }

      /// <summary>
      /// Serializes this reporter to file through Utils.SendObjectToFile; DoLoadReport reads the
      /// same file back through Utils.GetObjectFromFile.
      /// </summary>
      public void SaveReportData(string file)
      {
         Utils.SendObjectToFile(this, typeof(ComplianceReporter), file);
      }

      /// <summary>
      /// Asks every reported test to refresh its trial summary tables so that the serialized data
      /// matches the trials stored so far.
      /// </summary>
      private void mUpdateTrialSummaries()
      {
         foreach (ReportedTest result in ReportedTests)
            result.UpdateTrialSummaryTables();
      }

      /// <summary>
      /// Writes three files named after report with its extension replaced: .xml, .dat and .html.
      /// For report C:\out\run.html the dot index gives C:\out\run.xml, C:\out\run.dat and
      /// C:\out\run.html. A name without a dot makes LastIndexOf return -1, Substring throws, and
      /// the catch block reports the error instead of saving. Utils.SavingReport stays true for the
      /// whole save and is cleared in finally whatever happens.
      /// </summary>
      public void DoSaveReport(string report)
      {
         Utils.SavingReport = true;
         // Gives each reported test its chance to prepare its fields before XmlSerializer reads
         // them.
         foreach (ReportedTest reportedTest in ReportedTests)
            reportedTest.PreSerialize();

         StreamWriter writer = null;
         StreamReader reader = null;
         System.IO.Stream reportStream = new System.IO.MemoryStream();
         XmlTextWriter xslwriter = null;

         try
         {
            string xmlfilename = report;
            int dot = xmlfilename.LastIndexOf(".");
            xmlfilename = xmlfilename.Substring(0, dot) + ".xml";
            // Built from xmlfilename but cut at the same dot index, which still marks the end of
            // the shared base name because only the extension differs.
            string datfilename = xmlfilename.Substring(0, dot) + ".dat";
            string xslfile = null;

            //Update reportfilesdir to be user specified.
            try
            {
               // A failure to locate report.xsl is swallowed here; the null check below then
               // copies the support files in and looks again.
               xslfile = Utils.GetFile(Settings.GetInstance().ReportFilesDir, "report.xsl");
            }
            catch (Exception)
            {
            }

            // if the display style sheet does not exist in the running code/user_settings/"what you specified in the user settings" copy it over!
            if (xslfile == null || !File.Exists(xslfile))
            {
               // The style sheet is missing, so the support files are copied into ReportFilesDir
               // and the lookup is repeated; if it is still absent, the Load call further down
               // throws and the catch reports it.
               CopyDistribFiles(Settings.GetInstance().ReportFilesDir);
               xslfile = Utils.GetFile(Settings.GetInstance().ReportFilesDir, "report.xsl");
            }
            else
            {
               // new in GUI 6.30. Create a folder structure that contains the reports. Then Update the report after scope image is taken
               // by this we dont need to bother about updating distrib files whenever we update the GUI and also makes report drop a LOT more portable.
               CopyDistribFiles(Settings.GetInstance().ReportFilesDir);
            }

            // Opens the .xml output before the header is rebuilt; if any later step throws,
            // finally closes this writer.
            writer = new StreamWriter(xmlfilename);

            // Summaries and header must be refreshed before Serialize runs, otherwise the XML
            // would carry stale trial tables and header rows.
            mUpdateTrialSummaries();
            mUpdateReportHeader();

            // Serialize the result data and scope image data
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ComplianceReporter));
            // Processing instruction pointing browsers at report_files/report.xsl relative to the
            // XML file, so the .xml opens styled next to the copied support files.
            writer.WriteLine("<?xml:stylesheet type=\"text/xsl\" href=\"report_files/report.xsl\" ?>");
            // Serialized once into memory; the same bytes feed both the .xml file and the XSL
            // transform.
            xmlSerializer.Serialize(reportStream, this);

            // Rewind the memory stream so it can be read from the start
            reportStream.Seek(0, SeekOrigin.Begin);

            // Open up the memory stream and send it to the output file
            reader = new StreamReader(reportStream);
            String xmlStr = reader.ReadToEnd();
            Console.Write(reader);
            writer.Write(xmlStr);
            // Closed here so the .xml is complete on disk before the rest of the save; the later
            // Close in finally finds it already closed.
            writer.Close();

            // Rewind the memory stream again for the transform
            reportStream.Seek(0, SeekOrigin.Begin);

            // Save the serialized XML file for reload later
            SaveReportData(datfilename);

            XslCompiledTransform myXslTrans = new XslCompiledTransform();
            // Compiles the style sheet found or copied above; an unreadable or missing sheet
            // throws and skips the .html output.
            myXslTrans.Load(xslfile);

            string htmlfilename = report;
            dot = htmlfilename.LastIndexOf(".");
            htmlfilename = htmlfilename.Substring(0, dot) + ".html";

            xslwriter = new XmlTextWriter(htmlfilename, Encoding.Unicode);
            // The transform output is written as UTF-16 (Encoding.Unicode) into the .html file.
            myXslTrans.Transform(XmlReader.Create(reportStream), xslwriter);
         }
         catch (Exception o)
         {
            // Save failures are reported to the user and not rethrown, so callers cannot tell from
            // the call whether the files were written.
            UserMsg.Tell("Error trying save Scope Data to file: " + report + "\nError Detail:\n" + o.Message + "\n\n" + o.ToString(), UserMsg.EMsgType.Error);
         }
         finally
         {
            Utils.SavingReport = false;

            if (writer != null) writer.Close();
            if (reader != null) reader.Close();
            if (reportStream != null) reportStream.Close();
            if (xslwriter != null) xslwriter.Close();
         }
      }


      /// <summary>
      /// Asks for a target file with a save dialog that starts in ReportDir when that folder
      /// exists; cancelling writes nothing.
      /// </summary>
      public void DoSaveReport()
      {
         string dir = Settings.GetInstance().ReportDir;
         dlgSaveFile.Filter = "xml files(*.xml)|*.xml";

         if (Directory.Exists(dir)) dlgSaveFile.InitialDirectory = dir;

         if (dlgSaveFile.ShowDialog() == DialogResult.OK)
         {
            DoSaveReport(dlgSaveFile.FileName);
         }
      }


      /// <summary>
      /// Same dialog pattern for loading, restricted to .dat files, which are the files
      /// SaveReportData writes.
      /// </summary>
      public void DoLoadReport()
      {
         string dir = Settings.GetInstance().ReportDir;
         dlgOpenFile.Filter = "dat files(*.dat)|*.dat";

         if (Directory.Exists(dir)) dlgOpenFile.InitialDirectory = dir;

         if (dlgOpenFile.ShowDialog() == DialogResult.OK)
         {
            DoLoadReport(dlgOpenFile.FileName);
         }
      }

      /// <summary>
      /// Points each result's test description at the live Test with the same ID and lets that Test
      /// update itself from the result. Events are muted for the whole loop and the flag is cleared
      /// on exit. A null result list throws before anything is touched.
      /// </summary>
      public void SyncTestsToResults()
      {
         mInhibitChangeEvents = true;
         if (ReportedTests == null) throw new Exception("Error reading results");
         foreach (ReportedTest reportedTest in ReportedTests)
         {
            Test test = mTestList.GetTest(reportedTest.TestDescription.TestID);
            // Called even when the lookup found no test, in which case the description is given
            // null.
            reportedTest.TestDescription.SetTest(test);
            if (test != null) 
               test.SyncToResult(reportedTest);
            if (mResultAdded != null && !mInhibitChangeEvents)
               mResultAdded(this, new ResultEventArgs(test, reportedTest));
         }
         mInhibitChangeEvents = false;

      }
      /// <summary>
      /// Runs the format converter over reportfile before loading it, so that older data layouts
      /// can be brought up to the current format. A converter failure is shown to the user but
      /// loading still goes ahead. Afterwards the stored worst-N view filter is capped at
      /// NUM_WORST_TRIALS_TO_STORE, e.g. a stored 40 becomes 25, unless settings are read-only.
      /// </summary>
      public void DoLoadReport(string applicationName, string reportfile)
      {
         try
         {
            // prime the data format switching engine
            DataFormatConverter converter = new DataFormatConverter(this);
            converter.BringDataFormatUpToDate(applicationName, reportfile);
         }
         catch (Exception e)
         {
            AppDebug.ShowException(e, "Unable to Load Results", "The application is unable to load previous test results from this project");
         }
         DoLoadReport(reportfile);
         if (!Settings.GetInstance().ReadOnly && ViewFilterWorstNTrials > NUM_WORST_TRIALS_TO_STORE)
            ViewFilterWorstNTrials = NUM_WORST_TRIALS_TO_STORE;

      }
      /// <summary>
      /// Replaces ReportedTests with the list read from reportfile, refreshes each result's static
      /// and summary info from the matching live test, and restores header values. Any exception is
      /// shown to the user and leaves whatever state was reached. In finally the flags are reset
      /// and one ResultAdded with null arguments is raised so that listeners refresh once for the
      /// whole load.
      /// </summary>
      public void DoLoadReport(string reportfile)
      {
         Utils.LoadingReport = true;
         try
         {
            mInhibitChangeEvents = true;
            // Reads a separate ComplianceReporter instance; only its test list and header groups
            // are taken over, so the runtime links of this instance are kept.
            ComplianceReporter report = (ComplianceReporter)Utils.GetObjectFromFile(typeof(ComplianceReporter), reportfile);
            if (report.ReportedTests == null) throw new Exception("Error reading results");

            ReportedTests = report.ReportedTests;

            foreach (ReportedTest reportedTest in ReportedTests)
            {
               Test test = mTestList.GetTest(reportedTest.TestDescription.TestID);

               if (test != null)
               {
                  reportedTest.CopyTestStaticInfoFrom(test);
                  // Summary info comes from the test's last compliance step, so results whose test
                  // no longer exists in the list keep only what was in the file.
                  reportedTest.CopyTestSummaryInfoFrom(test.GetLastComplianceStep());
               }
               // Runs for every result, with or without a matching test, after the copy steps
               // above.
               reportedTest.PostDeserialize();
            }
            // SyncTestsToResults clears the inhibit flag on exit, so it is set again straight
            // after to keep the header processing below silent.
            SyncTestsToResults();
            mInhibitChangeEvents = true;

            ReportHeader.ReportHeaderGroups = report.ReportHeader.ReportHeaderGroups;
            foreach (ReportHeader.ReportHeaderGroup group in report.ReportHeader.ReportHeaderGroups)
            {
               foreach (ReportHeader.ReportHeaderItem item in group.ReportHeaderItems)
               {
                  // Header names are matched exactly; both the plain and the instrument-prefixed
                  // model and serial names feed the same Config values, so files written under
                  // either naming load the same way.
                  if (item.Name == LAST_TEST_DATE)
                  {
                     // DateTime.Parse throws on text it cannot read, which sends the whole load
                     // into the catch block.
                     mLastResultTime = DateTime.Parse(item.Value);
                  }
                  else if (item.Name == MODEL_NUMBER || item.Name == INFINIIUM_MODEL_NUMBER)
                  {
                     Config.GetInstance().ModelNumber = item.Value;
                  }
                  else if (item.Name == SERIAL_NUMBER || item.Name == INFINIIUM_SERIAL_NUMBER)
                  {
                     Config.GetInstance().SerialNumber = item.Value;
                  }
                  else if (item.Name == INFINIIUM_SW_VERSION)
                  {
                     Config.GetInstance().InfiniiumSWVersion = item.Value;

                  }
               }
            }
            Config.GetInstance().GetVariable("txtEnvironment");
         }
         catch (Exception e)
         {
            AppDebug.ShowException(e, "Unable to Load Results", "The application is unable to load previous test results from this project");
         }
         finally
         {
            mInhibitChangeEvents = false;
            if (mResultAdded != null && !mInhibitChangeEvents)
               mResultAdded(null, new ResultEventArgs(null, null));
            Utils.LoadingReport = false;
         }
      }

      /// <summary>
      /// Removes from Prereqs every ID that already has a result and whose test does not have
      /// NeedsRetest set, and returns true if at least one was removed. Example: Prereqs [3, 7],
      /// results exist for 3 and 9, test 3 has NeedsRetest false, so Prereqs becomes [7] and the
      /// method returns true. IDs with a result but no test in the list stay in Prereqs; TestToRun
      /// is not read.
      /// </summary>
      public bool PruneTestPrereqs(int TestToRun, List<int> Prereqs)
      {
         bool pruned = false;
         foreach (ReportedTest result in ReportedTests)
         {
            int id = result.TestDescription.TestID;
            if (Prereqs.Contains(id))
            {
               // see if the test specifies that it always needs to be RUN
               Test test = mTestList.GetTest(id);
               if (test != null && !test.NeedsRetest)
               {
                  Prereqs.Remove(id);
                  pruned = true;
               }
            }
         }
         return pruned;
      }

      /// <summary>
      /// Splits dir on backslashes and creates each level in turn, then copies the support files
      /// into it. For C:\data\report_files the parts are C:, data and report_files, giving C:\data
      /// and then C:\data\report_files. The first part is never created itself, so it must already
      /// exist.
      /// </summary>
      private void mCreateReportDirectory(string dir)
      {
         // Create One Directory at a time
         string[] dirs = dir.Split('\\');

         string newDir = dirs[0];
         for (int i = 1; i < dirs.Length; i++)
         {
            newDir += "\\" + dirs[i];
            if (!Directory.Exists(newDir))
               Directory.CreateDirectory(newDir);
         }
         CopyDistribFiles(dir);
      }

      /// <summary>
      /// Builds a fixed-width text table of vertical scale, offset, horizontal scale and position
      /// for each displayed channel, user function and jitter trend or spectrum trace. Every cell
      /// is padded to the width of its column heading, so rows line up only in a monospaced font,
      /// which is why ReportImage draws it in Courier New. Each query reply is parsed with
      /// Double.Parse, so an unreadable reply throws.
      /// </summary>
      private string mGetScalesString(Sicl IO)
      {
         string text = "Scales -----------------------------------------------------------------\n";
         const string kSource = "Source      ";
         const string kVertical = "Vertical(V/div)  ";
         const string kOffset = "Offset(V)    ";
         const string kHor = "Horizontal(s/div)  ";
         const string kPos = "Position(s)";
         text += kSource + kVertical + kOffset + kHor + kPos + "\n";
         string family;
         family = "CHAN";

         // The channel count comes from the connected instrument's capabilities, so the loop
         // checks only channels that instrument has.
         for (int i = 0; i < Utils.GetScopeCapabilities(IO).NChans; i++)
         {
            string chan = family + (i + 1);
            string sicl = ":" + chan + ":DISP?";


            IO.ClearErrorQueue();
            int err = 0;
            if (err == 0)
            {
               // A trace counts as shown when the first character of its display query reply is 1;
               // hidden traces get no row.
               bool show = IO.Query(sicl).Substring(0, 1) == "1";

               if (show)
               {
                  sicl = ":" + chan + ":SCALE?";
                  // For channels the scale query already returns a per-division value, so it is
                  // used without dividing.
                  double vdiv = Double.Parse(IO.Query(sicl));
                  sicl = ":" + chan + ":OFFSET?";
                  double vof = Double.Parse(IO.Query(sicl));
                  // Horizontal scale and position come from the shared timebase, so every channel
                  // row shows the same time values.
                  sicl = ":TIM:SCALE?";
                  double sdiv = Double.Parse(IO.Query(sicl));
                  sicl = ":TIM:POS?";
                  double pos = Double.Parse(IO.Query(sicl));

                  string str = ("Channel " + (i + 1)).PadRight(kSource.Length)
                     + Utils.FormatSci(vdiv).PadRight(kVertical.Length)
                     + Utils.FormatSci(vof).PadRight(kOffset.Length)
                     + Utils.FormatSci(sdiv).PadRight(kHor.Length)
                     + Utils.FormatSci(pos).PadRight(kPos.Length)
                     + "\n";
                  text += str;

               }
            }
         }

         family = "FUNC";
         for (int i = 0; i < N_USER_FNS; i++)
         {
            string chan = family + (i + 1);
            string sicl = ":" + chan + ":DISP?";
            bool show = IO.Query(sicl).Substring(0, 1) == "1";

            if (show)
            {
               sicl = ":" + chan + ":VERTICAL:RANGE?";
               // Functions report a full vertical range, so it is divided by N_YDIVS; a range of
               // 0.8 V gives 0.1 V per division.
               double vdiv = Double.Parse(IO.Query(sicl)) / N_YDIVS;
               sicl = ":" + chan + ":VERTICAL:OFFSET?";
               double vof = Double.Parse(IO.Query(sicl));
               sicl = ":" + chan + ":HORIZONTAL:RANGE?";
               // The horizontal range is divided by N_XDIVS in the same way; 1e-6 s gives 1e-7 s
               // per division.
               double sdiv = Double.Parse(IO.Query(sicl)) / N_XDIVS;
               sicl = ":" + chan + ":HORIZONTAL:POSITION?";
               double pos = Double.Parse(IO.Query(sicl));

               string str = ("Function " + (i + 1)).PadRight(kSource.Length)
                  + Utils.FormatSci(vdiv).PadRight(kVertical.Length)
                  + Utils.FormatSci(vof).PadRight(kOffset.Length)
                  + Utils.FormatSci(sdiv).PadRight(kHor.Length)
                  + Utils.FormatSci(pos).PadRight(kPos.Length)
                  + "\n";
               text += str;

            }
         }

         string jitterTrend = "MEAS:JITTER:TREND";
         string jitterSicl = ":" + jitterTrend + "?";
         bool showJitterTrend = IO.Query(jitterSicl).Substring(0, 1) == "1";

         // The trend trace has only vertical settings queried; its horizontal columns read See
         // Channel, pointing the reader to the channel rows for time settings.
         if (showJitterTrend)
         {
            jitterSicl = ":" + jitterTrend + ":VERTICAL:RANGE?";
            double vdiv = Double.Parse(IO.Query(jitterSicl)) / N_YDIVS;
            jitterSicl = ":" + jitterTrend + ":VERTICAL:OFFSET?";
            double vof = Double.Parse(IO.Query(jitterSicl));
            string jitterTrendSrc = "See Channel";
            string str = ("Meas Trend").PadRight(kSource.Length)
            + Utils.FormatSci(vdiv).PadRight(kVertical.Length)
            + Utils.FormatSci(vof).PadRight(kOffset.Length)
            + jitterTrendSrc.PadRight(kHor.Length)
            + jitterTrendSrc.PadRight(kPos.Length)
            + "\n";
            text += str;
         }

         // The spectrum trace gets a full row, with both ranges converted to per-division values
         // like the function rows.
         string jitterSpectrum = "MEAS:JITTER:SPECTRUM";
         jitterSicl = ":" + jitterSpectrum + "?";
         bool showJitterSpectrum = IO.Query(jitterSicl).Substring(0, 1) == "1";

         if (showJitterSpectrum)
         {
            jitterSicl = ":" + jitterSpectrum + ":VERTICAL:RANGE?";
            double vdiv = Double.Parse(IO.Query(jitterSicl)) / N_YDIVS;
            jitterSicl = ":" + jitterSpectrum + ":VERTICAL:OFFSET?";
            double vof = Double.Parse(IO.Query(jitterSicl));
            jitterSicl = ":" + jitterSpectrum + ":HORIZONTAL:RANGE?";
            double sdiv = Double.Parse(IO.Query(jitterSicl)) / N_XDIVS;
            jitterSicl = ":" + jitterSpectrum + ":HORIZONTAL:POSITION?";
            double pos = Double.Parse(IO.Query(jitterSicl));

            string str = ("Meas Spectrum").PadRight(kSource.Length)
               + Utils.FormatSci(vdiv).PadRight(kVertical.Length)
               + Utils.FormatSci(vof).PadRight(kOffset.Length)
               + Utils.FormatSci(sdiv).PadRight(kHor.Length)
               + Utils.FormatSci(pos).PadRight(kPos.Length)
               + "\n";
            text += str;
         }
         return text;
      }

      /// <summary>
      /// Polls every nIncrement milliseconds until the file exists or the timeout, in milliseconds,
      /// runs out. With 1000 and 100 it sleeps at most ten times. It returns true when the file
      /// appeared while time was left; a timeout of zero or less returns false even if the file
      /// already exists.
      /// </summary>
      private static bool WaitForFileCreation(string strFilePathName, double nTimeout, int nIncrement)
      {
         while (!File.Exists(strFilePathName) && nTimeout > 0)
         {
            nTimeout -= nIncrement;
            Thread.Sleep(nIncrement);
         }
         return (nTimeout > 0);
      }


      /// <summary>
      /// Treats a file as finished once it can be opened for appending and closed again, retrying
      /// every nIncrement milliseconds while the timeout lasts. Opening in append mode creates the
      /// file if it does not exist, so a missing file also counts as complete.
      /// </summary>
      private static bool WaitForFileCompletion(string strFilePathName, double nTimeout, int nIncrement)
      {
         while (nTimeout > 0)
         {
            try
            {
               StreamWriter stream = new StreamWriter(strFilePathName, true);
               stream.Close();
               return true;
            }
            catch
            {
               nTimeout -= nIncrement;
               Thread.Sleep(nIncrement);
            }
         }
         return false;
      }

      /// <summary>
      /// Captures the instrument display, or draws a placeholder in QuickTest mode, adds a scales
      /// table underneath, saves it as a PNG in the report files folder and stores the relative
      /// path on cstep. Nothing is captured when capture is inhibited or when the file manager has
      /// marked this step's files for discarding. A permission error cancels all tests by throwing
      /// UserCancelledTestException; any other failure is only reported, and cstep then keeps no
      /// image path.
      /// </summary>
      public void ReportImage(ComplianceStep cstep, Test test, string id, bool CircleRedPoints)
      {
         if (InhibitScreenCapture)
         {
            return;
         }
         // A compliance result whose trial will not have its files kept marks the generated files
         // for discarding, and the check just below then skips the capture altogether.
         ReportedTest reportedTest = GetReportedTest(test.Header.ID);
         // Check for a compliance test that does not need images saved for this trial
         if (reportedTest != null && cstep.IsComplianceResult && !reportedTest.WillFilesBeSavedForThisTrial(cstep.DoubleMargin))
            AteFileManager.Instance.GeneratedFileSaveStatus.MarkToBeDiscarded();

         // Are discarding images for this compliance step?
         if (AteFileManager.Instance.GeneratedFileSaveStatus.WillBeDiscarded)
            return;

         string DataDir = Settings.GetInstance().ReportDir + Path.DirectorySeparatorChar;
         string FilesDir = Settings.REPORT_FILES_DIR;
         string fulldir = DataDir + FilesDir;

         Thread.Sleep(500);

         Graphics gfxScreenBmp = null;
         Bitmap screenBitmap = null;
         Graphics gfxDesktop = null;
         Font scalesFont = null;
         Bitmap printBitmap = null;
         MemoryStream dataMemStream = null;
         FileStream fileStream = null;

         // check to see if the report_files directory exists
         if (!Directory.Exists(fulldir))
         {
            // create the report_files directory
            mCreateReportDirectory(fulldir);
         }

         // With an empty REPORT_FILES_DIR no separator is added, so the image lands directly in
         // ReportDir and the stored path is just the file name.
         if (FilesDir != "")
            FilesDir += Path.DirectorySeparatorChar;


         // The name is built from test name and id, then has variables substituted, is made
         // path-safe and is decorated by the file manager, in that order, so that decoration
         // applies to the final cleaned name.
         string imageName = test.Header.Name + "_" + id + ".png";
         imageName = mEvaluator.SubstituteVars(imageName);
         imageName = Utils.KosherPath(imageName);

         imageName = AteFileManager.Instance.MakeDecoratedFileName(test, imageName);

         // FilesDir is now the image path relative to ReportDir, which is what the report stores,
         // while fulldir is the absolute path used for writing.
         FilesDir += imageName;
         fulldir = DataDir + FilesDir;

         try
         {
            // QuickTest mode draws a 640 by 480 black image with a faint grid and a caption
            // instead of talking to an instrument.
            if (AppDebug.QuickTest)
            {
               Color clText = Color.FromArgb(255, Color.White);        // system.draw.color
               Color clBack = Color.FromArgb(255, Color.Black);
               SolidBrush TextBrush = new SolidBrush(clText);
               SolidBrush BkBrush = new SolidBrush(clBack);

               gfxDesktop = Graphics.FromHwnd(Process.GetCurrentProcess().MainWindowHandle);
               scalesFont = new Font("Courier New", 40);

               printBitmap = new Bitmap(640, 480, PixelFormat.Format24bppRgb);

               gfxScreenBmp = Graphics.FromImage(printBitmap);
               gfxScreenBmp.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
               gfxScreenBmp.Clear(Color.Black);

               // The loop runs to N_YDIVS inclusive, so nine lines are drawn at heights i/8 of
               // 480: 0, 60, 120 up to 480.
               for (int i = 0; i <= N_YDIVS; i++)
               {
                  Pen p = new Pen(Color.FromArgb(60, Color.White), 1f);
                  int xy = (int)((i / ((double)N_YDIVS)) * printBitmap.Height);
                  gfxScreenBmp.DrawLine(p, 0, xy, printBitmap.Width, xy);
                  p.Dispose();
               }

               // Likewise eleven vertical lines at widths i/10 of 640: 0, 64, 128 up to 640.
               for (int i = 0; i <= N_XDIVS; i++)
               {
                  Pen p = new Pen(Color.FromArgb(60, Color.White), 1f);
                  int xy = (int)((i / ((double)N_XDIVS)) * printBitmap.Width);
                  gfxScreenBmp.DrawLine(p, xy, 0, xy, printBitmap.Height);
                  p.Dispose();
               }

               Rectangle r = new Rectangle(0, 0, 640, 480);
               // The caption is drawn twice, black offset by one pixel and then white, giving a
               // drop shadow; the scales table below uses the same trick.
               gfxScreenBmp.DrawString("QuickTest Graphic", scalesFont, BkBrush, r.Left + 1, r.Top + 1);
               gfxScreenBmp.DrawString("QuickTest Graphic", scalesFont, TextBrush, r.Left, r.Top);
               TextBrush.Dispose();
               BkBrush.Dispose();
            }
            else
            {
               #region Get Plot Data
               Sicl IO = IOManager.I.GetConnection();
               // The previous timeout is saved so it can be restored once the long binary read is
               // done.
               long tmo = IO.Timeout;

               IO.Timeout = 40000;

               //Check if display is in color
               string displayInfo = IO.Query(":DISP:CGRADE?");
               // A reply beginning with CG is treated as a colour-graded display, and inversion is
               // applied only when it is not.
               bool isColorDisplay = displayInfo.StartsWith("CG");

               //Commands to take snapshot of the screen and then send it to GUI 
               string backgroundColor = "NORMAL";

               //invert screenshots if Utils.InvertScreenShots is true
               if (Utils.InvertScreenShots && !isColorDisplay)
               {
                  backgroundColor = "INVERT";
               }

               //invert black and white background in case of monochrome display
               IO.Output(":DISPLAY:DATA? GIF, GRATICULE, ON, " + backgroundColor);

               int numBytes = 0;
               // Reads up to 900000 bytes of GIF data; numBytes receives the count actually read.
               byte[] graphqMemArray = IO.ReadBinary(900000, ref numBytes);
               IO.Timeout = tmo;

               // Byte 1 is an ASCII digit (subtracting 48 converts it to its numeric value) giving
               // how many length digits follow the first two bytes. The image starts after those
               // two bytes and those digits: a 6 there gives 6 and a start index of 8.
               int nyDigits = graphqMemArray[1] - 48;
               int graphqMemIndex = nyDigits + 2;


               if (numBytes == 0 && !IO.TimeoutOccurred) throw new Exception("Could not read bitmap data\n");
               // On a timeout the step gets placeholder text and the method returns without
               // saving; finally still disposes whatever was created.
               if (IO.TimeoutOccurred)
               {
                  cstep.ActualText = "Image Not Available";
                  return;
               }

               // Pack the data into a memory stream so it can be used to create an image
               dataMemStream = new MemoryStream(graphqMemArray, graphqMemIndex, numBytes, true, true);

               #endregion

               // Create an image from a stream
               screenBitmap = new Bitmap(dataMemStream, false);
               gfxDesktop = Graphics.FromHwnd(Process.GetCurrentProcess().MainWindowHandle);

               // Create a string and substitute any variables so the actual value will be represented
               scalesFont = new Font("Courier New", 9);
               // The scales text is measured with a 640-pixel wrap width, which fixes the size of
               // the grey box appended under the screenshot.
               string sr = mGetScalesString(IO);
               SizeF textSzWHScales = gfxDesktop.MeasureString(sr, scalesFont, 640);

               // Create a bitmap sized once the scales box is added to the bottom
               Rectangle rBkGrndScales = new Rectangle((int)(screenBitmap.Width / 2 - textSzWHScales.Width / 2),
                                                       screenBitmap.Height,
                                                       (int)textSzWHScales.Width,
                                                       (int)textSzWHScales.Height);

               printBitmap = new Bitmap(screenBitmap.Width, screenBitmap.Height +
                                        rBkGrndScales.Height, PixelFormat.Format24bppRgb);

               // Create a graphics object and draw the scope image in it!
               gfxScreenBmp = Graphics.FromImage(printBitmap);
               gfxScreenBmp.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
               // The canvas is cleared to white, so any area beside a box narrower than the
               // screenshot stays white.
               gfxScreenBmp.Clear(Color.White);

               gfxScreenBmp.DrawImage(screenBitmap, new Point(0, 0));

               Color clText2 = Color.FromArgb(255, Color.White);        // system.draw.color
               Color clBack2 = Color.FromArgb(255, Color.Black);
               SolidBrush TextBrush2 = new SolidBrush(clText2);
               SolidBrush BkBrush2 = new SolidBrush(clBack2);

               // Equal red, green and blue components of 102 give a medium grey behind the white
               // text and its black shadow.
               int backgroundShade = 102;
               SolidBrush BkBrushScales = new SolidBrush(Color.FromArgb(backgroundShade, backgroundShade, backgroundShade));

               gfxScreenBmp.FillRectangle(BkBrushScales, rBkGrndScales);
               gfxScreenBmp.DrawString(mGetScalesString(IO), scalesFont, BkBrush2, rBkGrndScales.Left + 1, rBkGrndScales.Top + 1);
               gfxScreenBmp.DrawString(mGetScalesString(IO), scalesFont, TextBrush2, rBkGrndScales.Left, rBkGrndScales.Top);
               TextBrush2.Dispose();
               BkBrush2.Dispose();
               BkBrushScales.Dispose();
            }


            // The drawing surface is flushed and released before the bitmap is saved, and set to
            // null so finally does not dispose it a second time.
            if (gfxScreenBmp != null)
            {
               gfxScreenBmp.Flush();
               gfxScreenBmp.Dispose();
               gfxScreenBmp = null;
            }

            if (screenBitmap != null)
            {
               screenBitmap.Dispose();
               screenBitmap = null;
            }

            AppDebug.Trace("Attempting to save image: " + fulldir + "\n");

            #region Save Image As File and FilePointer To CStep

            //write the stream to a file
            fileStream = new FileStream(fulldir, FileMode.Create, FileAccess.Write);
            printBitmap.Save(fileStream, System.Drawing.Imaging.ImageFormat.Png);

            // Only the path relative to ReportDir is stored, matching the report_files layout that
            // the saved .xml and .html files use.
            cstep.Imagefile = FilesDir;

            // Registering the image with the file manager lets mRemoveResult delete it later
            // through DeleteFilesForTestID.
            AteFileManager.Instance.RegisterFileForDeletion(test, fulldir);


            #endregion

         }
         catch (System.UnauthorizedAccessException o)
         {
            UserMsg.Tell(o.Message + "\n\nAll Tests will be cancelled.", "Permission Denied", UserMsg.EMsgType.Stat_Msg);
            throw new Test.UserCancelledTestException(cstep.Test, "");
         }
         catch (System.Exception e)
         {
            UserMsg.Tell("Error Saving Scope Image: " + fulldir + "\n" + e.Message + "\n" + e.ToString(), UserMsg.EMsgType.Error);
         }
         finally
         {
            if (printBitmap != null)
               printBitmap.Dispose();
            if (screenBitmap != null)
               screenBitmap.Dispose();
            if (gfxDesktop != null)
               gfxDesktop.Dispose();
            if (gfxScreenBmp != null)
               gfxScreenBmp.Dispose();
            if (scalesFont != null)
               scalesFont.Dispose();
            if (dataMemStream != null)
               dataMemStream.Close();
            if (fileStream != null)
               fileStream.Close();
         }
      }
      /// <summary>
      /// Returns the test ID of each stored result in list order; a test ID appears once per result
      /// carrying it.
      /// </summary>
      public List<int> GetResultsTestIDList()
      {
         List<int> testIDs = new List<int>();
         foreach (ReportedTest reportedTest in ReportedTests)
            testIDs.Add(reportedTest.TestDescription.TestID);
         return testIDs;
      }
      public ReportedTest GetReportedTest(int id)
      {
         return GetReportedTest(id, false);
      }
      /// <summary>
      /// Returns the first result with the given test ID. With visibleResultsOnly set, hidden
      /// results are passed over and the search continues, returning null if only hidden matches
      /// exist.
      /// </summary>
      public ReportedTest GetReportedTest(int id, bool visibleResultsOnly)
      {
         foreach (ReportedTest r in ReportedTests)
         {
            if (r.TestDescription.TestID == id)
            {
               if (visibleResultsOnly && !r.IsHidden)
                  return r;
               if (!visibleResultsOnly)
                  return r;

            }
         }
         return null;
      }

      /// <summary>
      /// Appends a trial item for cstep to the test's result, creating the ReportedTest on the
      /// test's first result. It then raises ResultAdded with null arguments unless events are
      /// muted, stamps mLastResultTime, and pushes the value to the file manager.
      /// </summary>
      public void AddItem(ComplianceStep cstep, Test test, bool bPassed, bool bAppendTrialResults)
      {
         ReportedTest reportedTest = GetReportedTest(test.Header.ID);

         if (reportedTest == null)
         {
            reportedTest = new ReportedTest();
            reportedTest.CopyTestStaticInfoFrom(test);
            ReportedTests.Add(reportedTest);
         }

         // Check for a compliance test that does not need images saved for this trial
         if (cstep.IsComplianceResult && !cstep.NeedImage && !reportedTest.WillFilesBeSavedForThisTrial(cstep.DoubleMargin))
            AteFileManager.Instance.GeneratedFileSaveStatus.MarkToBeDiscarded();
         ReportedTestTrialItem item = reportedTest.AddItem(cstep, test, bPassed, bAppendTrialResults, this);

         mOnResultAdded();
         mLastResultTime = DateTime.Now;

         string unitvalue;
         if (cstep.IsNumeric)
         {
            // Numeric values go to the file manager unformatted using the item's units, while text
            // results pass through as ActualText.
            unitvalue = Utils.UnformatSci(item.ActualValue, item.Units);
         }
         else
         {
            unitvalue = cstep.ActualText;
         }

         // Compliance results are filed under the fixed item IDs -1 for the value and -2 for the
         // margin; other steps use the item ID that the reported test gives their descriptor.
         if (cstep.IsComplianceResult)
         {
            AteFileManager.Instance.AddResult(reportedTest.TestDescription.TestID, -1, unitvalue);
            AteFileManager.Instance.AddResult(reportedTest.TestDescription.TestID, -2, cstep.Margin);
         }
         else
         {
            AteFileManager.Instance.AddResult(reportedTest.TestDescription.TestID, reportedTest.GetItemId(cstep.ActualDescriptor), unitvalue);
         }
      }
      /// <summary>
      /// Closes the current trial of the test's result; a test with no result yet is ignored.
      /// </summary>
      public void FinishTestTrial(Test test)
      {
         ReportedTest reportedTest = GetReportedTest(test.Header.ID);
         if (reportedTest != null)
         {
            reportedTest.FinishCurrentTrial(this);
         }
      }
      /// <summary>
      /// When the capability feature is enabled, reorders results so that tests sharing a parent in
      /// the test plan tree stay together, keeping first-seen order between groups. Each result is
      /// inserted just after the last earlier result seen from its parent's group, or appended when
      /// no earlier result shares its parent. Example: list [A(p1), B(p2)] and then C(p1) gives A a
      /// match (index 1) and B a miss after a match (index 2 minus 1), so C goes in at 1, giving
      /// [A, C, B].
      /// </summary>
      public void FinishRun()
      {
         if (TestPlanMgr.I.CapabilityEnabled)
         {
            // This method will arrange the test results in the order in which they were added to the test plan tree
            List<ReportedTest> re_sorted_resulttest_list = new List<ReportedTest>();
            foreach (var add_other_test in ReportedTests)
            {
               if (re_sorted_resulttest_list.Count == 0)
               {
                  re_sorted_resulttest_list.Add(add_other_test);
               }
               else
               {
                  // Add tests to list based on parent that it is contained in (we assume test plan tree has parent/child hirearchy for capability tests)
                  bool was_previously_added = false;
                  int desired_child_index = 0;
                  int this_test_parent_id = TestPlanMgr.I.GetParentIdForChild(add_other_test.TestDescription.TestID);
                  foreach (var check_to_end_of_list in re_sorted_resulttest_list)
                  {
                     desired_child_index++;
                     int existing_parent_id = TestPlanMgr.I.GetParentIdForChild(check_to_end_of_list.TestDescription.TestID);
                     if (this_test_parent_id == existing_parent_id)
                     {
                        was_previously_added = true;
                     }
                     else if (was_previously_added)
                     {
                        desired_child_index--;
                     }
                  }
                  re_sorted_resulttest_list.Insert(desired_child_index, add_other_test);
               }
            }
            ReportedTests = re_sorted_resulttest_list;
         }
      }

      /// <summary>
      /// Deletes every result through DeleteResult, so test states, files and file manager entries
      /// are reset too. The list is copied first because DeleteResult removes from ReportedTests,
      /// which must not change under the loop. Per-result events are muted and a single
      /// ResultDeleted with null arguments is raised at the end.
      /// </summary>
      public void ClearResults()
      {
         mInhibitChangeEvents = true;
         List<ReportedTest> ResultsToRemove = new List<ReportedTest>();
         for (int i = ReportedTests.Count - 1; i >= 0; i--)
         {
            ResultsToRemove.Add(ReportedTests[i]);
         }
         foreach (ReportedTest r in ResultsToRemove)
         {
            DeleteResult(r);
         }

         mInhibitChangeEvents = false;
         if (mResultDeleted != null && !mInhibitChangeEvents)
            mResultDeleted(null, new ResultEventArgs(null, null));
      }

      /// <summary>
      /// Walks the list backwards so that removing at index i leaves the indexes still to be
      /// visited unchanged. ResultDeleted is raised after each removal without checking the inhibit
      /// flag.
      /// </summary>
      public void ClearResult(Test t)
      {
         for (int i = ReportedTests.Count - 1; i >= 0; i--)
         {
            if (ReportedTests[i].TestDescription.TestID == t.Header.ID)
            {
               DeleteResult(ReportedTests[i]);
               if (mResultDeleted != null)
                  mResultDeleted(null, new ResultEventArgs(null, null));
            }
         }
      }

      #region Multi-Trial support

      public static int NumWorstTrialsToStore
      {
         get
         {
            return NUM_WORST_TRIALS_TO_STORE;
         }
      }
      /// <summary>
      /// The stored value is returned capped at NUM_WORST_TRIALS_TO_STORE: with the cap at 25, a
      /// stored 30 reads back as 25, while the setter keeps whatever is given.
      /// </summary>
      public static int MaxTrialsToStoreFiles
      {
         get
         {
            if (mMaxTrialsToStoreFiles > NUM_WORST_TRIALS_TO_STORE)
               return NUM_WORST_TRIALS_TO_STORE;
            return mMaxTrialsToStoreFiles;
         }
         set
         {
            mMaxTrialsToStoreFiles = value;
         }
      }
      /// <summary>
      /// Computed from the stored results, true as soon as one test has more than one trial. The
      /// setter exists because XmlSerializer writes only public read/write properties; on
      /// deserialization the setter is invoked and only runs Utils.AssertSerializingReport.
      /// </summary>
      public bool AnyTestHasMultipleTrials
      {
         get
         {
            bool FoundSomeTrials = false;
            foreach (ReportedTest reportedTest in ReportedTests)
            {
               if (reportedTest.TrialSummary.NumTrials > 1)
               {
                  FoundSomeTrials = true;
                  break;
               }
            }
            return FoundSomeTrials;
         }
         set
         {
            Utils.AssertSerializingReport();
         }
      }
      private void mRemoveResultAt(int index)
      {
         ReportedTests.RemoveAt(index);
      }
      /// <summary>
      /// Indexes at or beyond the end are ignored. The matching test, if any, is reset with
      /// Reset(true), and ResultDeleted is raised unless events are muted.
      /// </summary>
      private void RemoveResultAt(int index)
      {
         if (index < ReportedTests.Count)
         {
            ReportedTest reportedTest = ReportedTests[index];

            Test test = mTestList.GetTest(reportedTest.TestDescription.TestID);
            mRemoveResultAt(index);
            if (test != null)
               test.Reset(true);

            if (mResultDeleted != null && !mInhibitChangeEvents)
               mResultDeleted(test, new ResultEventArgs(test, reportedTest));
         }
      }
      /// <summary>
      /// Also deletes the files the file manager holds for that test ID, such as images registered
      /// by ReportImage.
      /// </summary>
      private void mRemoveResult(ReportedTest cr)
      {
         ReportedTests.Remove(cr);
         AteFileManager.Instance.DeleteFilesForTestID(cr.TestDescription.TestID);
      }

      /// <summary>
      /// Unknown IDs are ignored; otherwise the test's multi-trial state is reset and DeleteResult
      /// does the rest.
      /// </summary>
      public void DeleteResultById(int id)
      {
         ReportedTest cr = GetReportedTest(id);
         if (cr != null)
         {
            Test test = mTestList.GetTest(id);
            if (test != null)
               test.ResetMultiTrial();

            DeleteResult(cr);
         }

      }
      public void AssertNoViewFilter()
      {
      }

      /// <summary>
      /// Passing true clears the mute flag and raises one ResultChanged with null arguments, so
      /// listeners can catch up with changes made while events were off; passing false only mutes.
      /// </summary>
      public void EnableEvents(bool Enable)
      {
         mInhibitChangeEvents = !Enable;
         if (Enable)
         {
            if (mResultChanged != null)
               mResultChanged(null, new ResultEventArgs(null, null));
         }
      }

      /// <summary>
      /// Removes the result and its files, returns the test to UNTESTED with its multi-trial state
      /// reset, raises ResultDeleted unless muted, and finally drops the result from the file
      /// manager. The file manager entry is removed even when no matching test exists.
      /// </summary>
      public void DeleteResult(ReportedTest reportedTest)
      {
         mRemoveResult(reportedTest);

         Test test = mTestList.GetTest(reportedTest.TestDescription.TestID);
         if (test != null)
         {
            test.State = Test.TestState.UNTESTED;
            test.ResetMultiTrial();
         }

         if (mResultDeleted != null && !mInhibitChangeEvents)
            mResultDeleted(test, new ResultEventArgs(test, reportedTest));
         AteFileManager.Instance.RemoveResult(reportedTest.TestDescription.TestID);
      }
      #endregion
      #region Events
      private void mOnResultAdded()
      {
         mOnResultAdded(null, null);
      }

      /// <summary>
      /// Single place where ResultAdded is raised for per-result notifications, so the inhibit flag
      /// is always honoured here.
      /// </summary>
      private void mOnResultAdded(Test t, ReportedTest reportedTest)
      {
         if (mResultAdded != null && !mInhibitChangeEvents)
            mResultAdded(t, new ResultEventArgs(t, reportedTest));
      }
      public delegate void ResultChangedHandler(object sender, ResultEventArgs e);
      /// <summary>
      /// Carries the test and its result to listeners; both are null for the summary events raised
      /// after bulk loads, clears and EnableEvents.
      /// </summary>
      public class ResultEventArgs : EventArgs
      {
         public Test test;
         public ReportedTest result;
         public ResultEventArgs(Test t, ReportedTest r)
         {
            test = t;
            result = r;
         }
      };
      private ResultChangedHandler mResultAdded;
      private ResultChangedHandler mResultDeleted;
      private ResultChangedHandler mResultChanged;
      #endregion

      #region Accessors
      [XmlIgnore]
      public bool InhibitScreenCapture
      {
         // Capture is off when either this instance's flag or the global InternalSettingsMgr flag
         // is set; the setter changes only the instance flag.
         get { return mInhibitScreenCapture || InternalSettingsMgr.I.InhibitScreenCapture; }
         set { mInhibitScreenCapture = value; }
      }
      #endregion

      #region IResultNotifySink members

      /// <summary>
      /// Explicit accessors marked Synchronized lock on this instance, so subscribing and
      /// unsubscribing from several threads cannot lose a handler.
      /// </summary>
      public event ResultChangedHandler ResultAdded
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            this.mResultAdded += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            this.mResultAdded -= value;
         }
      }

      public event ResultChangedHandler ResultDeleted
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            this.mResultDeleted += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            this.mResultDeleted -= value;
         }
      }

      public event ResultChangedHandler ResultChanged
      {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add
         {
            this.mResultChanged += value;
         }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove
         {
            this.mResultChanged -= value;
         }
      }
      /// <summary>
      /// Raises ResultAdded for the result's test and then sets that test to PASS or FAIL from the
      /// trial summary.
      /// </summary>
      void IResultNotifySink.ResultAdded(ReportedTest reportedTest)
      {
         Test test = reportedTest.GetTest();
         mOnResultAdded(test, reportedTest);
         if (reportedTest.TrialSummary.Pass)
            test.State = Test.TestState.PASS;
         else
            test.State = Test.TestState.FAIL;
      }

      #endregion
      #region Asserts
      internal static void AssertSingleComplianceItem()
      {
      }
      #endregion
      #region ViewFilter Support

      /// <summary>
      /// Read from Settings on every access and parsed with int.Parse, so a non-numeric stored
      /// value throws; without a stored value the default applies.
      /// </summary>
      public static int ViewFilterWorstNTrials
      {
         get
         {
            Settings settings = Settings.GetInstance();
            if (!settings.HasSetting(ViewFilterWorstNTrialsSetting))
               return mDefaultViewFilterWorstNTrials;

            string s = settings.GetSetting(ViewFilterWorstNTrialsSetting);
            return int.Parse(s);
         }
         set
         {
            Settings settings = Settings.GetInstance();
            settings.SetSetting(ViewFilterWorstNTrialsSetting, value.ToString());
         }
      }
      /// <summary>
      /// Stored as the text that bool.ToString produces and read back with bool.Parse, which
      /// accepts that text.
      /// </summary>
      public static bool ViewFilterShowImages
      {
         get
         {
            Settings settings = Settings.GetInstance();

            if (!settings.HasSetting(ViewFilterIncludeImagesSetting))
               return mDefaultViewFilterIncludeImages;

            string s = settings.GetSetting(ViewFilterIncludeImagesSetting);
            return bool.Parse(s);
         }
         set
         {
            Settings settings = Settings.GetInstance();
            settings.SetSetting(ViewFilterIncludeImagesSetting, value.ToString());
         }
      }
      /// <summary>
      /// Stored as the enum member name and read back with Enum.Parse; a name that is not a member
      /// throws.
      /// </summary>
      public static ReportedTestTrialContainer.ResultSortingScheme TrialOrderingScheme
      {
         get
         {
            Settings settings = Settings.GetInstance();

            if (!settings.HasSetting(mTrialOrderingSchemeSetting))
               return mDefaultTrialOrderingScheme;

            string s = settings.GetSetting(mTrialOrderingSchemeSetting);
            return (ReportedTestTrialContainer.ResultSortingScheme)Enum.Parse(typeof(ReportedTestTrialContainer.ResultSortingScheme), s);
         }
         set
         {
            Settings settings = Settings.GetInstance();
            settings.SetSetting(mTrialOrderingSchemeSetting, value.ToString());
         }
      }

      /// <summary>
      /// Largest NumStoredTrials among all results, or 0 when there are none.
      /// </summary>
      public long LargestStoredTrialCount
      {
         get
         {
            long NumTrialsUsed = 0;
            foreach (ReportedTest reportedTest in ReportedTests)
            {
               if (reportedTest.TrialSummary.NumStoredTrials > NumTrialsUsed)
                  NumTrialsUsed = reportedTest.TrialSummary.NumStoredTrials;
            }
            return NumTrialsUsed;
         }
      }

      /// <summary>
      /// Sets both the default and the stored setting. A value above NumWorstTrialsToStore is
      /// reported as an out-of-range exception and Application.Exit is requested.
      /// </summary>
      public static void SetDefaultViewFilterWorstNTrials(int defaultViewFilterWorstNTrials)
      {
         if (defaultViewFilterWorstNTrials > NumWorstTrialsToStore)
         {
            ArgumentOutOfRangeException Aoor = new ArgumentOutOfRangeException("DefaultViewFilterWorstNTrials", String.Format("DefaultViewFilterWorstNTrials (currently {0}) must be <= NumWorstTrialsToStore (currently {1})", defaultViewFilterWorstNTrials, NumWorstTrialsToStore));
            AppDebug.ShowException(Aoor, "Error", String.Empty);
            Application.Exit();
         }
         mDefaultViewFilterWorstNTrials = defaultViewFilterWorstNTrials;
         ViewFilterWorstNTrials = defaultViewFilterWorstNTrials;
      }
      /// <summary>
      /// Predicts the highest stored-trial count after running trials more trials on the given
      /// tests. Example: stored counts 3 and 10 and trials 5 give 15. An empty result list returns
      /// trials itself, while IDs with no result are skipped, so if none of the IDs match, 0 is
      /// returned.
      /// </summary>
      public long MaxTrialCountAfterRun(List<int> testIdsToBeRun, long trials)
      {
         if (ReportedTests.Count == 0)
            return trials;                   // should be true after first run

         long MaxTrialNumber = 0;
         foreach (int testId in testIdsToBeRun)
         {
            foreach (ReportedTest reportedTest in ReportedTests)
            {
               if (testId == reportedTest.TestDescription.TestID)
               {
                  long NumTrialsUsedAfterRun = reportedTest.ReportedTestTrials.NumStoredTrials + trials;
                  if (NumTrialsUsedAfterRun > MaxTrialNumber)
                     MaxTrialNumber = NumTrialsUsedAfterRun;
               }
            }
         }
         return MaxTrialNumber;
      }
      /// <summary>
      /// Drops results that have no trials at all. They are collected first so the list is not
      /// changed while it is enumerated. No events, file deletion or test state changes happen
      /// here, unlike DeleteResult.
      /// </summary>
      public void ResetActiveTest()
      {
         List<ReportedTest> ResultsToRemove = new List<ReportedTest>();


         foreach (ReportedTest reportedTest in ReportedTests)
         {
            //remove only empty tests
            if (reportedTest.TrialSummary.NumTrials == 0)
            {
               ResultsToRemove.Add(reportedTest);
            }
         }

         foreach (ReportedTest resultToRemove in ResultsToRemove)
         {
            ReportedTests.Remove(resultToRemove);
         }
      }

      #endregion

      /// <summary>
      /// Asks the first result for testId to map itemId to its descriptor; an unknown test gives an
      /// empty string.
      /// </summary>
      public string GetActualDescriptor(int testId, int itemId)
      {
         foreach (ReportedTest rt in ReportedTests)
            if (rt.TestDescription.TestID == testId)
               return rt.GetActualDescriptor(itemId);
         return string.Empty;
      }

      public List<int> GetAllResultTestIds()
      {
         List<int> testIds = new List<int>();
         foreach (ReportedTest rt in ReportedTests)
            testIds.Add(rt.TestDescription.TestID);
         return testIds;
      }
   }
}
