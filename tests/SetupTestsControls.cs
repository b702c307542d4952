/*
 * Checks a device description made of persistent controls that keep their values in the Config
 * singleton under their control names. SetupTestsDevice adds a probe combo and two lane check
 * boxes; each fact makes one, sometimes shows it on a form, and checks how values are loaded,
 * saved, cleared and turned into test plan terms. It also checks the probe value in the report
 * header, the filter event at refresh, the choices file for typed values, cancelled changes and
 * connection resets. Each instance adds a counter to every control name, so facts never share
 * Config variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using TestStepLib;
using TestStepLib.Example;
using TestStepLib.Objects;
using TestStepLib.TestPlan;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>An application's device description: a probe combo and two lane check boxes (test plan values of Lane).</summary>
   public class SetupTestsDevice : CustomDeviceDescription
   {
      /// <summary>
      /// Probe has no TestPlanConfigVar, so only the lane boxes become test plan terms.
      /// </summary>
      public PersistentCfgCombo Probe = new PersistentCfgCombo();
      public PersistentCheckBox Lane1 = new PersistentCheckBox();
      public PersistentCheckBox Lane2 = new PersistentCheckBox();
      public TestFilter StartupFilter = new TestFilter();
      /// <summary>
      /// Every TestFilterChanged event raised by the description, in order.
      /// </summary>
      public List<TestFilterEventArgs> Filters = new List<TestFilterEventArgs>();

      public SetupTestsDevice(string n)
      {
         // Adding n makes the Config variable name differ for each test instance.
         Probe.Name = "S6Probe" + n;
         Probe.ReportFieldName = "Probe";
         Probe.Choices = new[] { "N5444A", "N2750A" };
         Probe.DefaultChoiceIndex = 0;
         // A change of probe that is not cancelled calls the registered reset connection handlers.
         Probe.ResetConnectionOnChange = true;
         Lane1.Name = "S6Lane1" + n;
         Lane1.Text = "Lane 1";
         // Both boxes share the test plan variable Lane, which gives terms of the form
         // "Lane=<control name>".
         Lane1.TestPlanConfigVar = "Lane";
         Lane2.Name = "S6Lane2" + n;
         Lane2.Text = "Lane 2";
         Lane2.TestPlanConfigVar = "Lane";
         Lane2.Top = 30;
         // The lane boxes sit inside a panel, so they are not direct children of the description.
         Panel lanes = new Panel();
         lanes.Top = 30;
         lanes.Height = 60;
         lanes.Controls.Add(Lane1);
         lanes.Controls.Add(Lane2);
         Controls.Add(Probe);
         Controls.Add(lanes);
         TestFilterChanged += delegate(object sender, TestFilterEventArgs e) { Filters.Add(e); };
      }

      /// <summary>
      /// The tests may set StartupFilter to null to show refresh asking for no filter.
      /// </summary>
      protected override TestFilter mOnNeedStartupFilter()
      {
         return StartupFilter;
      }
   }

   public class SetupTestsControls
   {
      /// <summary>
      /// Incremented by each instance, giving names C1, C2 and so on.
      /// </summary>
      private static int sCount;
      private Config mConfig = Config.GetInstance();
      private string n = "C" + (++sCount);

      public SetupTestsControls()
      {
         // A new test config folder for each instance, so choices files start absent.
         Settings.GetInstance().SetSetting(Settings.TEST_CONFIG_DIR_SETTING, TestDirs.NewDir());
      }

      /// <summary>
      /// Shows the control on a form and processes pending messages so its setup finishes before
      /// the asserts; the caller disposes the form.
      /// </summary>
      private static Form mShow(Control c)
      {
         Form form = new Form();
         form.Controls.Add(c);
         form.Show();
         Application.DoEvents();
         return form;
      }

      [Fact]
      public void WindowShowsPersistedSetupAndTheReportHeaderTakesIt()
      {
         string configDir = TestDirs.NewConfigDir("<Test><Header><ID>1</ID><Name>Idle</Name></Header><Steps>" +
            "<Step xsi:type=\"ComputeStep\"><Expression>x = 1</Expression></Step></Steps></Test>", "");
         ComplianceReporter reporter = Program.Run(configDir, TestDirs.NewDeviceDir(), new List<int>());
         // Check boxes store "1.0" for checked and "0.0" for unchecked.
         mConfig.SetVariable("S6Probe" + n, "N2750A");
         mConfig.SetVariable("S6Lane1" + n, "1.0");

         SetupTestsDevice device = new SetupTestsDevice(n);
         using (Form form = mShow(device))
         {
            Assert.Equal("N2750A", device.Probe.Text);
            Assert.True(device.Lane1.Checked);
            // Lane2 had no stored value; showing the control writes its unchecked value.
            Assert.Equal("0.0", mConfig.GetVariable("S6Lane2" + n));
            Assert.Same(device.StartupFilter, device.Filters[0].Filter);

            device.Probe.Text = "MyProbe";
            device.Lane2.Checked = true;
            // Copies the current control values into Config.
            device.SaveAllSettings();
            Assert.Equal("MyProbe", mConfig.GetVariable("S6Probe" + n));
            Assert.Equal("1.0", mConfig.GetVariable("S6Lane2" + n));

            // The report header takes the probe value under its ReportFieldName, "Probe", in the
            // Device Description group.
            reporter.SetDeviceDescription(device);
            reporter.DoSaveReport(Settings.GetInstance().GetReportFile());
            string xml = File.ReadAllText(Path.Combine(Settings.GetInstance().ReportDir, "report.xml"));
            Assert.Matches("<GroupName>Device Description</GroupName>\\s*<ReportHeaderItems>\\s*<ReportHeaderItem>\\s*<Name>Probe</Name>\\s*<Value>MyProbe</Value>", xml);
         }
      }

      [Fact]
      public void RefreshWithoutStartupFilterAsksNotToApplyOne()
      {
         SetupTestsDevice device = new SetupTestsDevice(n);
         device.StartupFilter = null;

         device.RefreshControlsFromSettings();

         // With no startup filter, the first event asks for no filter to be applied.
         Assert.False(device.Filters[0].ApplyFilter);
      }

      [Fact]
      public void ValueNotInTheListIsSavedToTheChoicesFileAndDeleteRemovesIt()
      {
         // A value outside Choices is kept in "<control name>.choices.txt" in the test config
         // folder.
         string choices = Path.Combine(Settings.GetInstance().GetTestConfigDir(), "S6Probe" + n + ".choices.txt");
         mConfig.SetVariable("S6Probe" + n, "N7010A");
         SetupTestsDevice device = new SetupTestsDevice(n);
         device.RefreshControlsFromSettings();
         Assert.Equal(new[] { "N7010A" }, File.ReadAllLines(choices));

         DeletingCombo probe = new DeletingCombo();
         probe.Name = "S6Probe" + n;
         probe.Choices = new[] { "N5444A" };
         using (Form form = mShow(probe))
         {
            probe.LoadComboBox();
            // The combo shows its one built-in choice plus N7010A from the choices file.
            Assert.Equal(2, probe.Items.Count);
            probe.Text = "N7010A";
            probe.DroppedDown = true;
            // Delete on that extra value while the list is open removes it from the items and
            // removes the file, which is now empty.
            probe.PressDelete();
         }
         Assert.False(File.Exists(choices));
         Assert.Equal(new object[] { "N5444A" }, new ArrayList(probe.Items).ToArray());
      }

      [Fact]
      public void ChoiceChangedHandlerMayCancelAChangeElseTheConnectionIsReset()
      {
         mConfig.SetVariable("S6Probe" + n, "N5444A");
         SetupTestsDevice device = new SetupTestsDevice(n);
         int resets = 0;
         bool refuse = true;
         // Counts the resets caused by probe changes that are not cancelled.
         device.RegisterResetConnectionHandler(delegate { resets++; });
         device.Probe.ChoiceChanged += delegate(object sender, CancelEventArgs e) { e.Cancel = refuse; };
         using (Form form = mShow(device))
         {
            // The handler cancels the change, so the text, the Config value and the reset count
            // stay unchanged.
            device.Probe.SelectedIndex = 1;
            Assert.Equal("N5444A", device.Probe.Text);
            Assert.Equal("N5444A", mConfig.GetVariable("S6Probe" + n));
            Assert.Equal(0, resets);

            refuse = false;
            // Without a cancel, the new choice is saved and the connection is reset once.
            device.Probe.SelectedIndex = 1;
            Assert.Equal("N2750A", mConfig.GetVariable("S6Probe" + n));
            Assert.Equal(1, resets);
         }
      }

      [Fact]
      public void ClearAllValuesGoesBackToTheDefaultChoiceAndUnchecked()
      {
         mConfig.SetVariable("S6Probe" + n, "N2750A");
         mConfig.SetVariable("S6Lane1" + n, "1.0");
         SetupTestsDevice device = new SetupTestsDevice(n);
         device.RefreshControlsFromSettings();

         // Probe goes back to DefaultChoiceIndex 0, N5444A, and both lane boxes are cleared.
         device.ClearAllValues();

         Assert.Equal("N5444A", mConfig.GetVariable("S6Probe" + n));
         Assert.Equal("0.0", mConfig.GetVariable("S6Lane1" + n));
      }

      [Fact]
      public void TestPlanSettingsAreTheLaneCheckBoxes()
      {
         SetupTestsDevice device = new SetupTestsDevice(n);
         device.Lane1.Checked = true;
         device.Lane2.Enabled = false;

         // All lane boxes are listed, only checked ones count as selected, and only enabled ones
         // count as enabled, so Lane2 is dropped from both of those.
         Assert.Equal(new[] { "Lane=S6Lane1" + n, "Lane=S6Lane2" + n }, mTerms(device.TestPlanSettings));
         Assert.Equal(new[] { "Lane=S6Lane1" + n }, mTerms(device.SelectedTestPlanSettings));
         Assert.Equal(new[] { "Lane=S6Lane1" + n }, mTerms(device.EnabledTestPlanSettings));
      }

      [Fact]
      public void RemoteChoiceListSaysWhetherTypedTextIsAccepted()
      {
         PersistentCfgCombo combo = new PersistentCfgCombo();
         combo.Choices = new[] { "A", "B" };
         // An editable combo puts a marker before its choices to show it accepts typed text; a
         // DropDownList combo sends the choices alone.
         Assert.Equal(new[] { AteConstants.STR_ACCEPTS_USER_DEFINED_TEXT, "A", "B" }, combo.RemoteChoiceList);
         combo.DropDownStyle = ComboBoxStyle.DropDownList;
         Assert.Equal(new[] { "A", "B" }, combo.RemoteChoiceList);
      }

      private static string[] mTerms(IEnumerable<PermutationTerm> terms)
      {
         List<string> list = new List<string>();
         foreach (PermutationTerm t in terms)
            list.Add(t.ToString());
         return list.ToArray();
      }

      /// <summary>The user pressing Delete in the combo.</summary>
      private class DeletingCombo : PersistentCfgCombo
      {
         /// <summary>
         /// Exposes the protected key handlers so a fact can press Delete without real input.
         /// </summary>
         public void PressDelete()
         {
            OnKeyDown(new KeyEventArgs(Keys.Delete));
            OnKeyUp(new KeyEventArgs(Keys.Delete));
         }
      }
   }
}
