/*
 * Tests the Settings and Config singletons: change events and cancelling, connection changes, a
 * read-only setting, saving and loading, the Globals.js export, derived folder paths, config
 * variables and the recent-test queue. Both objects are shared by the whole process, so each test
 * removes its handlers and restores folders and limits in finally blocks, and uses S6-prefixed
 * names of its own. Config variables show up in Settings under their name with a _cfg_ prefix,
 * which ties the two classes together in the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TestStepLib;
using Xunit;

namespace TestStepLib.Tests
{
   public class SetupTestsSettings
   {
      /// <summary>
      /// This is the singleton itself, so changes made here are seen by other tests.
      /// </summary>
      private Settings mSettings = Settings.GetInstance();

      [Fact]
      public void SetSettingRaisesChangingAndChangedAndAChangingHandlerMayCancel()
      {
         List<string> changed = new List<string>();
         Settings.SettingChangedHandler changing = delegate(object s, Settings.SettingChangingEventArgs e) { e.Cancel = e.NewValue == "refused"; };
         Settings.SettingChangedHandler onChanged = delegate(object s, Settings.SettingChangingEventArgs e) { changed.Add(e.Setting + "=" + e.NewValue); };
         mSettings.SettingChanging += changing;
         mSettings.SettingChanged += onChanged;
         try
         {
            Assert.True(mSettings.SetSetting("S6Speed", "fast"));
            // A cancelled change returns false, keeps fast, and raises no SettingChanged, as the
            // recorded list shows.
            Assert.False(mSettings.SetSetting("S6Speed", "refused"));
            Assert.Equal("fast", mSettings.GetSetting("S6Speed"));
            Assert.Equal(new[] { "S6Speed=fast" }, changed);

            // forced: the changing handlers are not asked
            Assert.True(mSettings.SetSetting("S6Speed", "refused", true));
            Assert.Equal("refused", mSettings.GetSetting("S6Speed"));
         }
         finally
         {
            mSettings.SettingChanging -= changing;
            mSettings.SettingChanged -= onChanged;
         }
      }

      [Fact]
      public void ConnectionChangeIsAskedOnlyWhenTheConnectionDiffersAndMayBeCancelled()
      {
         List<string> asked = new List<string>();
         Settings.SettingChangedHandler handler = delegate(object s, Settings.SettingChangingEventArgs e)
         {
            asked.Add(e.NewValue);
            e.Cancel = e.NewValue == "PROBE_B";
         };
         // Set before subscribing, so the handler only hears the later assignments.
         mSettings.CurrentConnnection = "PROBE_A";
         mSettings.ConnectionChanged += handler;
         try
         {
            // Assigning the current connection again asks nobody, which is why PROBE_A is missing
            // from the asked list.
            mSettings.CurrentConnnection = "PROBE_A";
            mSettings.CurrentConnnection = "PROBE_B";
            // The handler cancelled PROBE_B, so the connection stays PROBE_A.
            Assert.Equal("PROBE_A", mSettings.CurrentConnnection);
            mSettings.CurrentConnnection = "PROBE_C";
            Assert.Equal("PROBE_C", mSettings.CurrentConnnection);
            Assert.Equal(new[] { "PROBE_B", "PROBE_C" }, asked);
         }
         finally
         {
            mSettings.ConnectionChanged -= handler;
         }
      }

      [Fact]
      public void ReadOnlySettingIsReadButCannotBeSet()
      {
         // MaxMemForFunctions is answered from a constant as text, refused by SetSetting with
         // ArgumentException, and not reported by HasSetting.
         Assert.Equal(PublicAteConstants.MaxMemForFunctions.ToString(), mSettings.GetSetting("MaxMemForFunctions"));
         Assert.Throws<ArgumentException>(() => mSettings.SetSetting("MaxMemForFunctions", "1"));
         Assert.False(mSettings.HasSetting("MaxMemForFunctions"));
      }

      [Fact]
      public void LoadSettingsBringsBackOnlyConfigVariables()
      {
         string file = Path.Combine(TestDirs.NewDir(), "settings.xml");
         mSettings.SetSetting("_cfg_S6Lanes", "4");
         mSettings.SetSetting("S6Window", "large");
         mSettings.SaveSettings(file);
         mSettings.SetSetting("_cfg_S6Lanes", "1");
         mSettings.SetSetting("S6Window", "small");

         // Only the _cfg_ setting returns to the saved 4; S6Window keeps small.
         mSettings.LoadSettings(file);

         Assert.Equal("4", mSettings.GetSetting("_cfg_S6Lanes"));
         Assert.Equal("small", mSettings.GetSetting("S6Window"));
      }

      [Fact]
      public void EachSettingChangeRewritesGlobalsJsInTheConnectivityHelpFolder()
      {
         string configDir = TestDirs.NewDir();
         Directory.CreateDirectory(Path.Combine(configDir, "help"));
         string oldConfigDir = mSettings.GetTestConfigDir();
         // The help folder is taken relative to the test config folder, so both are set before the
         // change that rewrites Globals.js.
         mSettings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, configDir);
         try
         {
            mSettings.ConnectivityHelpDir = "help";
            mSettings.SetSetting("_cfg_S6Fixture", "say \"A\"\nthen B");

            string js = File.ReadAllText(Path.Combine(configDir, "help", "Globals.js"));
            Assert.StartsWith("var VariableLookup = new Object();", js);
            // The quotes come out as backslash-quote and the newline as the escape text \r\n, so
            // the value stays one JavaScript string literal.
            Assert.Contains("VariableLookup['_cfg_S6Fixture']= \"say \\\"A\\\"\\r\\nthen B\";", js);
         }
         finally
         {
            mSettings.ConnectivityHelpDir = "";
            mSettings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, oldConfigDir);
         }
      }

      [Fact]
      public void FoldersFollowTheTestConfigAndDeviceFolders()
      {
         string oldConfigDir = mSettings.GetTestConfigDir();
         string oldDeviceDir = mSettings.DeviceBaseDir;
         try
         {
            mSettings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, "/c");
            mSettings.DeviceBaseDir = "/d";
            mSettings.UpdatePathSettings();

            // Worked paths: config root /c gives /c/app with config and cmd below it; device root
            // /d gives /d/ScratchPad holding report_files and report.html.
            Assert.Equal(Path.Combine("/c", "app"), mSettings.GetSetting(Settings.APP_DIR_SETTING));
            Assert.Equal(Path.Combine("/c", "app", "config"), mSettings.ConfigDir);
            Assert.Equal(Path.Combine("/c", "app", "cmd"), mSettings.CmdDir);
            Assert.Equal(Path.Combine("/d", "ScratchPad"), mSettings.GetSetting("ReportDir"));
            Assert.Equal(Path.Combine("/d", "ScratchPad", "report_files"), mSettings.GetSetting("ReportFilesDir"));
            Assert.Equal(Path.Combine("/d", "ScratchPad", "report.html"), mSettings.GetReportFile());
         }
         finally
         {
            mSettings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, oldConfigDir);
            mSettings.DeviceBaseDir = oldDeviceDir;
            // UpdatePathSettings is called again after the roots are restored, so the derived
            // folders follow them too.
            mSettings.UpdatePathSettings();
         }
      }

      [Fact]
      public void ConfigVariablesAreCfgSettingsAndAChangeIsAnnounced()
      {
         Config config = Config.GetInstance();
         int changes = 0;
         EventHandler handler = delegate { changes++; };
         config.ConfigChanged += handler;
         try
         {
            // SetVariable takes the bare name and stores _cfg_S6Lane; setting the prefixed name to
            // the same value raises no further ConfigChanged, so the count stays 1.
            Assert.True(config.SetVariable("S6Lane", "2"));
            config.SetVariable("_cfg_S6Lane", "2");
            Assert.Equal("2", mSettings.GetSetting("_cfg_S6Lane"));
            Assert.Equal("2", config.GetVariable("S6Lane"));
            Assert.Equal(1, changes);

            bool on = false;
            config.SetVariable("S6Lane", "1.0");
            // The bool overload reads numeric text as a flag: 1.0 gives true, 0.0 false.
            config.GetVariable("S6Lane", ref on);
            Assert.True(on);
            config.SetVariable("S6Lane", "0.0");
            config.GetVariable("S6Lane", ref on);
            Assert.False(on);
         }
         finally
         {
            config.ConfigChanged -= handler;
         }
      }

      [Fact]
      public void RefusedConfigChangeIsNotAnnounced()
      {
         Config config = Config.GetInstance();
         int changes = 0;
         EventHandler handler = delegate { changes++; };
         Settings.SettingChangedHandler refuse = delegate(object s, Settings.SettingChangingEventArgs e) { e.Cancel = true; };
         config.ConfigChanged += handler;
         mSettings.SettingChanging += refuse;
         try
         {
            // A SettingChanging handler that cancels makes SetVariable return false, leaves no
            // variable and announces nothing.
            Assert.False(config.SetVariable("S6Refused", "1"));
            Assert.False(config.VariableExists("S6Refused"));
            Assert.Equal(0, changes);
         }
         finally
         {
            config.ConfigChanged -= handler;
            mSettings.SettingChanging -= refuse;
         }
      }

      [Fact]
      public void TestHistoryKeepsTheRecentTests()
      {
         int oldMax = Config.MaxQueue;
         // RecentTests is static, so it is cleared first to count only this test's entries.
         Config.RecentTests.Clear();
         Config.MaxQueue = 2;
         try
         {
            for (int id = 1; id <= 5; id++)
            {
               Test test = new Test();
               test.Header.ID = id;
               test.Header.Name = "T" + id;
               Config.GetInstance().AddTestHistory(test);
            }
            // Five tests with a limit of two keep T4 and T5; Peek gives the older of the two, T4.
            Assert.Equal(2, Config.RecentTests.Count);
            Assert.Contains("ID: 4, Name: T4", Config.RecentTests.Peek().ToString());
         }
         finally
         {
            Config.MaxQueue = oldMax;
         }
      }
   }
}
