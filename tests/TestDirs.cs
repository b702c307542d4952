using System;
using System.IO;
using Xunit;

// The library keeps its settings, variables and connections in singletons: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TestStepLib.Tests
{
   /// <summary>Fresh folders for a test's files, laid out as the example program reads them.</summary>
   public static class TestDirs
   {
      public static string NewDir()
      {
         // A fresh GUID-named folder per call keeps tests from seeing each other's files.
         string dir = Path.Combine(Path.GetTempPath(), "TestStepLibTests", Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      public static string NewDeviceDir()
      {
         return NewDir();
      }

      /// <summary>
      /// A test-config folder: app/config/tests.xml holding the given Test elements, scope.txt with the
      /// scope's responses (QUERY&lt;TAB&gt;ANSWER lines) and the report stylesheet.
      /// </summary>
      public static string NewConfigDir(string testElements, string scopeResponses)
      {
         string dir = NewDir();
         Directory.CreateDirectory(Path.Combine(dir, "app", "config"));
         // The root declares the xsi namespace so the xsi:type attributes on the given Step
         // elements resolve.
         File.WriteAllText(Path.Combine(dir, "app", "config", "tests.xml"),
            "<TestList xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Tests>" + testElements + "</Tests></TestList>");
         File.WriteAllText(Path.Combine(dir, "scope.txt"), scopeResponses);
         Directory.CreateDirectory(Path.Combine(dir, "reportdistrib"));
         // This relative path is resolved against the current directory, so tests must run where
         // the sample folder is reachable.
         File.Copy(Path.Combine("sample", "reportdistrib", "report.xsl"), Path.Combine(dir, "reportdistrib", "report.xsl"));
         return dir;
      }
   }
}
