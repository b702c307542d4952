/*
 * Checks how CustomTypes finds application plug-ins. One test compiles a plug-in from source into
 * the config folder's app subfolder at run time, runs a test list that uses its step through
 * Program.Run, and reads the discovered types back from CustomTypes' static members. The other two
 * tests load from a config folder without an app subfolder and from an empty app folder under the
 * program's own folder. CustomTypes and Settings are shared by the whole process, so the test
 * config folder and the debug switch are restored in finally blocks.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using TestStepLib;
using TestStepLib.Example;
using Xunit;

namespace TestStepLib.Tests
{
   public class SetupTestsPlugins
   {
      /// <summary>An application's plug-in: a custom step, a device description, a control and an event sink.</summary>
      private const string PLUGIN = @"
using TestStepLib;
using TestStepLib.Steps;
namespace S6App
{
   [ATEApplication] public class S6Application { }
   public class TripleStep : TestStep
   {
      public string Variable;
      public override bool ImplementPerformStep() { Eval.SetVar(Variable, Eval.GetVar(Variable) * 3); return true; }
   }
   public class S6Device : CustomDeviceDescription
   {
      protected override TestFilter mOnNeedStartupFilter() { return null; }
   }
   public class S6Panel : CustomAppControl { }
   public class S6Sink : TestStepLib.Objects.AppEventSink { }
}";

      [Fact]
      public void PluginStepRunsInATestListAndItsTypesAreFound()
      {
         // Worked run: x = 0.2, tripled to about 0.6, lies inside the 0.5 to 0.7 limits, so test 1
         // passes only if the plug-in's TripleStep was found and run.
         string configDir = TestDirs.NewConfigDir("<Test><Header><ID>1</ID><Name>Tripled</Name></Header><Steps>" +
            "<Step xsi:type=\"ComputeStep\"><Expression>x = 0.2</Expression></Step>" +
            "<Step xsi:type=\"TripleStep\"><Variable>x</Variable></Step>" +
            "<Step xsi:type=\"ComplianceStep\"><ActualDescriptor>x</ActualDescriptor><ActualValue>x</ActualValue>" +
            "<PassLimits><Min>0.5</Min><Max>0.7</Max></PassLimits></Step></Steps></Test>", "");
         CompilerParameters options = new CompilerParameters(new[] {
            typeof(TestStepLib.Steps.TestStep).Assembly.Location, typeof(Control).Assembly.Location, "System.Xml.dll", "System.dll" },
            Path.Combine(configDir, "app", "S6Plugin.dll"));
         CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options, PLUGIN);
         // A compile error leaves no DLL, so the test stops here instead of failing later on an
         // unknown step type.
         Assert.Empty(built.Errors);
         // The run must still succeed with a file in the app folder that is not the plug-in.
         File.WriteAllBytes(Path.Combine(configDir, "app", "native.dll"), new byte[] { 0x4D, 0x5A, 0, 0 });   // a native DLL beside the plug-in

         ComplianceReporter reporter = Program.Run(configDir, TestDirs.NewDeviceDir(), new List<int>());

         Assert.True(reporter.GetReportedTest(1).TrialSummary.Pass);
         Assert.Equal("S6App", CustomTypes.AppNamespace);
         Assert.Equal("S6Device", CustomTypes.CustomDeviceDescriptionType.Name);
         Assert.Contains(CustomTypes.CustomControls, t => t.Name == "S6Panel");
         Assert.Contains(CustomTypes.AppEventSinks, s => s.GetType().Name == "S6Sink");
         Assert.Contains(CustomTypes.TypeArray, t => t.Name == "TripleStep");
      }

      [Fact]
      public void MissingAppFolderIsReportedAndTheLibraryStepsRemain()
      {
         Settings settings = Settings.GetInstance();
         string oldConfigDir = settings.GetTestConfigDir();
         string configDir = TestDirs.NewDir();
         settings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, configDir);
         AppDebug.SetDebug(true);
         try
         {
            // With no app folder, loading writes a message to the debug window, keeps library step
            // types such as ComputeStep, and leaves AppEventSinks null rather than empty.
            CustomTypes.LoadSatelliteAssemblies();

            Assert.Contains("No custom assembly directory found at " + Path.Combine(configDir, "app"), AppDebug.GetDebugOutput().Controls[0].Text);
            Assert.Contains(typeof(TestStepLib.Steps.ComputeStep), CustomTypes.TypeArray);
            Assert.Null(CustomTypes.AppEventSinks);
         }
         finally
         {
            AppDebug.SetDebug(false);
            settings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, oldConfigDir);
         }
      }

      [Fact]
      public void RemoteInterfaceWithoutAnApplicationPluginUnderTheProgramFolderIsLeftAlone()
      {
         Settings settings = Settings.GetInstance();
         string oldConfigDir = settings.GetTestConfigDir();
         // A uniquely named folder beside the assembly holding CustomTypes, removed together with
         // its app subfolder in finally.
         string configDir = Path.Combine(Path.GetDirectoryName(typeof(CustomTypes).Assembly.Location), "S6Config" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(Path.Combine(configDir, "app"));
         settings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, configDir);
         // as in a program that has loaded no application plug-in yet
         typeof(CustomTypes).GetField("msCustomStepsAssembly", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
         try
         {
            CustomTypes.LoadSatelliteAssemblies();
            // An app folder holding no assembly must leave CustomStepsAssembly null even after the
            // remote interface is configured.
            CustomTypes.ConfigureAppRemoteInterface();

            Assert.Null(CustomTypes.CustomStepsAssembly);
         }
         finally
         {
            settings.SetSetting(Settings.TEST_CONFIG_DIR_SETTING, oldConfigDir);
            Directory.Delete(configDir, true);
         }
      }
   }
}
