using System;

namespace TestStepLib
{
   /// <summary>
   /// Settings for the library's own diagnostics, read from the settings table
   /// (TraceTestStepFlow: trace level, 3 traces each step; InhibitScreenCapture: "True" takes no screenshots).
   /// </summary>
   public class InternalSettingsMgr
   {
      private static InternalSettingsMgr sInstance = new InternalSettingsMgr();

      public static InternalSettingsMgr I
      {
         get { return sInstance; }
      }

      public int TraceTestStepFlow
      {
         get
         {
            string level = Settings.GetInstance().GetSetting("TraceTestStepFlow");
            return level == string.Empty ? 0 : int.Parse(level);
         }
      }

      public bool InhibitScreenCapture
      {
         get { return Settings.GetInstance().GetSetting("InhibitScreenCapture") == bool.TrueString; }
      }
   }
}
