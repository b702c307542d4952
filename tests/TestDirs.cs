using System;
using System.IO;

namespace TestStepLib.Tests
{
   /// <summary>Fresh folders for a test's files.</summary>
   public static class TestDirs
   {
      public static string NewDeviceDir()
      {
         string dir = Path.Combine(Path.GetTempPath(), "TestStepLibTests", Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }
   }
}
