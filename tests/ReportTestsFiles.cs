/*
 * Checks the files a run leaves beside its results: RawResults.txt, the copies of reported images
 * for each test and trial, and files.dat, the list of those copies kept by the AteFileManager
 * singleton. Each fact runs one config folder and one device folder through mRun, then deletes
 * results or rewrites the files and checks what is removed, kept, moved or converted. Older
 * files.dat layouts are written by hand to show that each one loads and is saved again in the
 * current layout. The constructor and Dispose clear the shared singleton and settings that the
 * facts change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TestStepLib;
using TestStepLib.Example;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>
   /// The files of the results: RawResults.txt, the generated files of each test and trial,
   /// and the list of them (files.dat) in its current and older versions.
   /// </summary>
   public class ReportTestsFiles : IDisposable
   {
      private const string X = "xsi:type=";
      private readonly string mDeviceDir = TestDirs.NewDeviceDir();
      /// <summary>
      /// The source image sits in its own folder outside the device folder, so its copies can be
      /// told apart from it.
      /// </summary>
      private readonly string mImage = Path.Combine(TestDirs.NewDir(), "eye.png");
      private string mConfigDir;

      public ReportTestsFiles()
      {
         // Any content is enough here; only copies of the file and their deletion are checked.
         File.WriteAllBytes(mImage, new byte[] { 137, 80, 78, 71 });
         // AteFileManager is a process-wide singleton, so each fact empties its list before it
         // starts.
         AteFileManager.Instance.ResultList.Clear();
      }

      public void Dispose()
      {
         // The first fact turns on saving after each test; this turns it off again for later
         // facts.
         Settings.GetInstance().AutoRecoveryDataMode = AutoRecoveryType.None;
      }

      // Test 1 measures Vpp (0.812, failing) and reports an image; test 2, when bad, has a compliance step without limits.
      private ComplianceReporter mRun(bool bad, params int[] ids)
      {
         // Only the first call builds the folder, so bad has an effect only then. A bad run's test
         // 2 has a compliance step with neither limits nor PassTest.
         if (mConfigDir == null)
            mConfigDir = TestDirs.NewConfigDir(ReportTests.TestXml(1, "Vpp", "<Step " + X + "'MeasStep' action='vpp = :MEASure:VPP? CHANnel1' />"
                  + ReportTests.LimitStep("Vpp", "vpp", "0.9", "1.1", "<Units>V</Units>")
                  + "<Step " + X + "'ReportImageStep'><DeleteOriginal>false</DeleteOriginal><Filename>" + mImage + "</Filename><Caption>Eye</Caption></Step>")
               + ReportTests.TestXml(2, "Bad", bad ? "<Step " + X + "'ComplianceStep'><ActualDescriptor>x</ActualDescriptor><ActualValue>1</ActualValue></Step>" : ""),
               ":MEASure:VPP? CHANnel1\t0.812\n");
         // ids are passed to Program.Run as a list; the run at 425 passes none.
         return Program.Run(mConfigDir, mDeviceDir, new List<int>(ids));
      }

      /// <summary>Reads the results file when the example prints test 1's line.</summary>
      private class RawResultsAtTest1Line : StringWriter
      {
         /// <summary>
         /// Stays null if no line starting with "1 " is printed or the file does not exist yet.
         /// </summary>
         public string[] Lines;
         private readonly string mFile;

         public RawResultsAtTest1Line(string file)
         {
            mFile = file;
         }

         /// <summary>
         /// Takes a snapshot of the file at the moment test 1's line is printed; the printed text
         /// is not kept.
         /// </summary>
         public override void WriteLine(string value)
         {
            if (value.StartsWith("1 ") && File.Exists(mFile))
               Lines = File.ReadAllLines(mFile);
         }
      }

      private string mScratch(string file)
      {
         return Path.Combine(mDeviceDir, "ScratchPad", file);
      }

      [Fact]
      public void RawResultsAreSavedAfterEachTestWhenAskedAndRemovedWithTheResult()
      {
         // Makes the run write RawResults.txt after each test, not only at the end.
         Settings.GetInstance().AutoRecoveryDataMode = AutoRecoveryType.After_Each_Test;
         // when the run prints test 1's line, before test 2, test 1's results are saved already
         TextWriter console = Console.Out;
         RawResultsAtTest1Line atTest1 = new RawResultsAtTest1Line(mScratch("RawResults.txt"));
         Console.SetOut(atTest1);
         try
         {
            mRun(true);
         }
         finally
         {
            Console.SetOut(console);
         }
         // Test 1's three lines carry 0.812 and the margin -44.0, and they exist before test 2 has
         // run.
         Assert.Equal(new[] { "1,-1,0.812", "1,-2,-44.0", "1,0," }, atTest1.Lines);

         Settings.GetInstance().AutoRecoveryDataMode = AutoRecoveryType.None;
         // A line for another test, to show that deleting test 1's result leaves it alone.
         File.AppendAllText(mScratch("RawResults.txt"), "2,-1,1\n");
         ComplianceReporter reporter = mRun(false, 1);
         // Reference 0 is the Vpp compliance item and reference 1 is the image step.
         string image = mScratch(reporter.GetReportedTest(1).TrialResults[0].TrialReferences[1].ImageFile);
         Assert.True(File.Exists(image));

         reporter.DeleteResultById(1);
         // Only test 1's lines are removed. Its copied image goes too, but the source stays
         // because DeleteOriginal is false.
         Assert.Equal(new[] { "2,-1,1" }, File.ReadAllLines(mScratch("RawResults.txt")));
         Assert.False(File.Exists(image));
         Assert.True(File.Exists(mImage));
      }

      [Fact]
      public void FilesListIsSavedAndLoadedWithTheTrialOfEachFile()
      {
         mRun(false, 1);
         ComplianceReporter reporter = mRun(false, 1);
         // Copies are named test ID, trial counted from 1, then the source name: 1_1_eye.png and
         // 1_2_eye.png.
         string[] images = { mScratch(Path.Combine("report_files", "1_1_eye.png")), mScratch(Path.Combine("report_files", "1_2_eye.png")) };
         Assert.True(File.Exists(images[0]) && File.Exists(images[1]));

         AteFileManager.Instance.Save(mScratch(""));
         // The second copy's trial is saved as 1 because trials count from 0 in files.dat.
         Assert.Matches("<Trial>1</Trial>\\s*<FileName>" + images[1] + "</FileName>", File.ReadAllText(mScratch("files.dat")));
         // Calls a private method through reflection; it counts two trials in the saved list.
         Assert.Equal(2, typeof(AteFileManager).GetMethod("MaxNumTrialsInFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(AteFileManager.Instance, new object[] { mScratch("") }));
         Assert.True(AteFileManager.Instance.Load(mScratch("")));

         reporter.DeleteResultById(1);
         Assert.False(File.Exists(images[0]) || File.Exists(images[1]));
      }

      [Fact]
      public void OlderFilesListsAreLoadedAndSavedInTheCurrentVersion()
      {
         mRun(false, 2);
         string dir = mScratch("");
         string[] versions =
         {
            // 1: full (Windows) path names
            "<Version>1</Version><TestFilesAssociations><TestFilesAssociation><TestID>4</TestID><PathFileNames><string>c:\\dev\\ScratchPad\\report_files\\4_1_a.png</string>"
               + "</PathFileNames></TestFilesAssociation></TestFilesAssociations>",
            "<mPersistenceVersion>1a</mPersistenceVersion><mTestFilesAssociations><TestFilesAssociation><mTestID>4</mTestID>"
               + "<mSerializedPathFileNames><string>4_1_a.png</string></mSerializedPathFileNames></TestFilesAssociation></mTestFilesAssociations>",
            "<Version>2</Version><TestFilesAssociations><TestFilesAssociation><TestID>4</TestID><FileNames><string>4_1_a.png</string>"
               + "</FileNames></TestFilesAssociation></TestFilesAssociations>",
         };
         // Each layout is written over files.dat and loaded; the load saves it back in version 3.
         foreach (string version in versions)
         {
            File.WriteAllText(Path.Combine(dir, "files.dat"), "<AteFileManager>" + version + "</AteFileManager>");

            Assert.True(AteFileManager.Instance.Load(dir));

            // Each layout becomes a trial-0 entry that holds only the file name. Version 1's full
            // path is cut down to 4_1_a.png.
            Assert.Matches("<Version>3</Version>[\\s\\S]*<TestID>4</TestID>\\s*<TrialFileNames>\\s*<TrialFile>\\s*<Trial>0</Trial>\\s*<FileName>4_1_a.png</FileName>\\s*</TrialFile>\\s*</TrialFileNames>",
               File.ReadAllText(Path.Combine(dir, "files.dat")));
         }
      }

      [Fact]
      public void FilesOfTheOldestVersionAreMovedIntoTheReportFilesFolder()
      {
         mRun(false, 2);
         string dir = mScratch("");
         // In the oldest layout the copy sits in ScratchPad with a "report_files_" prefix and is
         // named in a comment in report.dat.
         File.WriteAllText(mScratch("report_files_4_1_a.png"), "image");
         File.WriteAllText(mScratch("report.dat"), File.ReadAllText(mScratch("report.dat")).Replace("</ComplianceReporter>", "<!-- report_files_4_1_a.png --></ComplianceReporter>"));

         Assert.True(AteFileManager.Instance.Load(dir));

         // Loading moves the file into report_files, rewrites the comment with the platform's path
         // separator and lists the file as trial 0.
         Assert.Equal("image", File.ReadAllText(mScratch(Path.Combine("report_files", "4_1_a.png"))));
         Assert.False(File.Exists(mScratch("report_files_4_1_a.png")));
         Assert.Contains("<!-- report_files" + Path.DirectorySeparatorChar + "4_1_a.png -->", File.ReadAllText(mScratch("report.dat")));
         Assert.Matches("<TestID>4</TestID>\\s*<TrialFileNames>\\s*<TrialFile>\\s*<Trial>0</Trial>\\s*<FileName>4_1_a.png</FileName>", File.ReadAllText(mScratch("files.dat")));
      }
   }
}
