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
         string device = TestDirs.NewDeviceDir();
         ComplianceReporter reporter = Program.Run("sample", device, new List<int>());

         ReportedTest rise = reporter.GetReportedTest(1);
         ReportedTest amplitude = reporter.GetReportedTest(2);
         Assert.True(rise.TrialSummary.Pass);
         Assert.False(amplitude.TrialSummary.Pass);
         string scratch = Path.Combine(device, "ScratchPad");
         Assert.Contains("2,0,812", File.ReadAllLines(Path.Combine(scratch, "RawResults.txt")));
         Assert.Contains("812 mV", File.ReadAllText(Path.Combine(scratch, "report.html"), System.Text.Encoding.Unicode));
      }
   }
}
