/*
 * Exercises error and diagnostic handling: the report viewer's page history, exception logging and
 * the message shown to the user, the debug trace window, and how exceptions become what a remote
 * client receives. Each test changes process-wide state (the device folder, Console.Out, the debug
 * switch, RemoteAppUtils.IsRemote) and puts it back afterwards, mostly in finally blocks, so later
 * tests start from the defaults.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AgtAppUtilClass;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib;
using Xunit;

namespace TestStepLib.Tests
{
   public class SetupTestsErrors
   {
      /// <summary>Mono's WebBrowser has no engine here: this one reports the pages it reaches.</summary>
      private class EngineBrowser : WebBrowser
      {
         /// <summary>
         /// Raises Navigated as if the browser had loaded url, which is how the test moves
         /// WebReport's history; url must parse as an absolute Uri.
         /// </summary>
         public void Arrive(string url)
         {
            OnNavigated(new WebBrowserNavigatedEventArgs(new Uri(url)));
         }
      }

      [Fact]
      public void ReportViewerKeepsTheHistoryOfPagesReachedFromTheReport()
      {
         using (Form form = new Form())
         {
            EngineBrowser browser = new EngineBrowser();
            form.Controls.Add(browser);
            form.Show();
            WebReport report = new WebReport(browser, new Evaluator());
            string reportFile = Path.Combine(TestDirs.NewDir(), "report.html");
            report.SetReport(reportFile);

            report.NavigateToReport();
            Application.DoEvents();
            browser.Arrive(reportFile);
            // One arrival gives nothing to go back to; the next one, a link inside the report,
            // does.
            Assert.False(report.CanGoBack());
            browser.Arrive("file:///tmp/report_files/eye.png");   // a link in the report
            Assert.True(report.CanGoBack());

            report.NavigateBack();
            Application.DoEvents();
            // Going back and then arriving at the report again moves the position rather than
            // adding an entry, so the link page is now ahead: forward is possible and back is not.
            browser.Arrive(reportFile);
            Assert.False(report.CanGoBack());
            Assert.True(report.CanGoForward());
            report.NavigateForward();
            Assert.False(report.CanGoForward());

            // more pages than the history holds: the newest are not kept, and the report opens again
            for (int i = 0; i < 600; i++)
               browser.Arrive("file:///tmp/page" + i + ".html");
            // After the 600 arrivals, reopening the report must leave the back history empty
            // again.
            report.NavigateToReport();
            Assert.False(report.CanGoBack());
         }
      }

      [Fact]
      public void ShowExceptionWritesTheLogInTheReportFolderAndTellsTheUser()
      {
         Settings settings = Settings.GetInstance();
         string oldDeviceDir = settings.DeviceBaseDir;
         // ReportDir follows DeviceBaseDir, so a fresh device folder gives this test its own
         // exception.log; the folder must exist before ShowException writes into it.
         settings.DeviceBaseDir = TestDirs.NewDeviceDir();
         Directory.CreateDirectory(settings.ReportDir);
         settings.SetSetting("_cfg_S6Logged", "yes");
         TextWriter oldOut = Console.Out;
         StringWriter told = new StringWriter();
         Console.SetOut(told);
         try
         {
            AppDebug.ShowException(new Sicl.SiclIOException("scope gone", "*IDN? -> timeout"), "Run", "while measuring");
         }
         finally
         {
            Console.SetOut(oldOut);
         }
         // Read before DeviceBaseDir is restored, since ReportDir would then point elsewhere.
         string log = File.ReadAllText(Path.Combine(settings.ReportDir, "exception.log"));
         settings.DeviceBaseDir = oldDeviceDir;

         // The user sees the caption, the context line, a blank line and the message, joined with
         // CRLF; the SiclIOException's second string is checked in the log.
         Assert.Contains("Exception: Run\r\nwhile measuring\r\n\r\nscope gone", told.ToString());
         Assert.StartsWith("Exception Log: ", log);
         Assert.Contains("Details: AgtAppUtilClass.Sicl+SiclIOException: scope gone", log);
         Assert.Contains("*IDN? -> timeout", log);
         Assert.Contains("_cfg_S6Logged = yes", log);
      }

      [Fact]
      public void DoExceptionThrowsTheMessageWithTheError()
      {
         InvalidOperationException cause = new InvalidOperationException("no trigger");

         // DoException throws a new plain Exception rather than rethrowing: the cause becomes its
         // InnerException, and its message is the given text, a blank line, then Error: and the
         // cause's message.
         Exception e = Assert.Throws<Exception>(() => AppDebug.DoException(cause, "Error measuring"));

         Assert.Same(cause, e.InnerException);
         Assert.StartsWith("Error measuring\r\n\r\nError: no trigger", e.Message);
      }

      [Fact]
      public void DebugOutputWindowShowsTheTraceWhileDebugIsOn()
      {
         AppDebug.SetDebug(true);
         try
         {
            AppDebug.Trace("step 1 done");
            AppDebug.ShowDebugOutput();
            Application.DoEvents();

            Assert.True(AppDebug.GetDebugOutput().Visible);
            Assert.Contains("step 1 done", AppDebug.GetDebugOutput().Controls[0].Text);
            AppDebug.GetDebugOutput().Close();
         }
         finally
         {
            AppDebug.SetDebug(false);
         }
         Assert.Null(AppDebug.GetDebugOutput());
      }

      [Fact]
      public void RemoteClientGetsTheInnermostRemoteErrorOrACancellation()
      {
         Assert.Null(RemoteTestUtils.HandleRemoteException(new Exception("local")));
         RemoteAppUtils.IsRemote = true;
         try
         {
            RemoteException inner = new RemoteException("scope busy");
            // The RemoteException two levels down the InnerException chain is returned itself, not
            // a copy.
            Assert.Same(inner, RemoteTestUtils.HandleRemoteException(new Exception("outer", new Exception("middle", inner))));
            Assert.IsType<TestCancelledException>(RemoteTestUtils.HandleRemoteException(new Test.UserCancelledTestException(new Test(), "stopped")));
            // With no RemoteException in the chain, a new one carries the outermost message,
            // outer, not the inner bad limit.
            Exception other = RemoteTestUtils.HandleRemoteException(new Exception("outer", new Exception("bad limit")));
            Assert.IsType<RemoteException>(other);
            Assert.Equal("outer", other.Message);

            // In remote mode ShowException throws a RemoteException instead of showing the error,
            // and a null context is accepted.
            Assert.Throws<RemoteException>(() => AppDebug.ShowException(new Exception("run failed"), "Run", null));
         }
         finally
         {
            RemoteAppUtils.IsRemote = false;
         }
      }
   }
}
