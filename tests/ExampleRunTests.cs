/*
 * Runs the sample configuration end to end through Program.Run, with a test numbered 3 inserted
 * before the sample's tests, and checks the verdicts the reporter keeps for tests 1 and 2 as well
 * as the files written to the device folder's ScratchPad.
 */
using System.Collections.Generic;
using System.IO;
using TestStepLib;
using TestStepLib.Example;
using Xunit;

namespace TestStepLib.Tests
{
   public class ExampleRunTests
   {
      [Fact]
      public void SampleRunComputesResultsAndWritesReport()
      {
         // the sample's tests after a test whose compliance step has neither PassTest nor limits
         string config = TestDirs.NewConfigDir("", File.ReadAllText(Path.Combine("sample", "scope.txt")));
         File.WriteAllText(Path.Combine(config, "app", "config", "tests.xml"), File.ReadAllText(Path.Combine("sample", "app", "config", "tests.xml"))
            .Replace("<Tests>", "<Tests>" + ReportTests.TestXml(3, "Bad", "<Step xsi:type='ComplianceStep'><ActualDescriptor>x</ActualDescriptor><ActualValue>1</ActualValue></Step>")));
         string device = TestDirs.NewDeviceDir();
         ComplianceReporter reporter = Program.Run(config, device, new List<int>());

         ReportedTest rise = reporter.GetReportedTest(1);
         ReportedTest amplitude = reporter.GetReportedTest(2);
         Assert.True(rise.TrialSummary.Pass);
         Assert.False(amplitude.TrialSummary.Pass);
         string scratch = Path.Combine(device, "ScratchPad");
         // Assert.Contains over the array of lines needs one whole line equal to "2,0,812", not
         // just that text inside a longer line.
         Assert.Contains("2,0,812", File.ReadAllLines(Path.Combine(scratch, "RawResults.txt")));
         // The report is read as UTF-16 (Encoding.Unicode), and here Assert.Contains matches "812
         // mV" anywhere in the text.
         Assert.Contains("812 mV", File.ReadAllText(Path.Combine(scratch, "report.html"), System.Text.Encoding.Unicode));
         // the error ended its test only
         Assert.Null(reporter.GetReportedTest(3));
         Assert.Contains("No PassTest and no pass limits", File.ReadAllText(Path.Combine(scratch, "exception.log")));
      }
   }
}
