// Stand-ins for small parts of the vendor's utility library: remote-mode flag, assertions, and the
// scope analysis helper that zooms to the worst value of the current measurement.
using System;

namespace AgtAppUtilClass
{
   public static class RemoteAppUtils
   {
      /// <summary>True when the application is run by a remote client (never, here, unless set).</summary>
      public static bool IsRemote { get; set; }
   }

   public static class Debugger
   {
      /// <summary>Reports a failed check (with the stack) on the error console; does not stop.</summary>
      public static void Assert(bool condition)
      {
         if (!condition)
            Console.Error.WriteLine("Assertion failed\n" + Environment.StackTrace);
      }
   }

   public static class AnalysisFunctions
   {
      /// <summary>The scope to work on.</summary>
      public static Sicl IO;

      /// <summary>Centres the timebase on the worst ("MIN" or "MAX") point of the measurement trend.</summary>
      public static void ShowWorstInContext(string zoom)
      {
         IO.Output(":WAVeform:SOURce MTRend;:WAVeform:FORMat ASCii");
         string[] values = IO.Query(":WAVeform:DATA?").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         int worst = 0;
         for (int i = 1; i < values.Length; i++)
         {
            double v = double.Parse(values[i]);
            double w = double.Parse(values[worst]);
            if (zoom == "MIN" ? v < w : v > w)
               worst = i;
         }
         double time = IO.QueryDouble(":WAVeform:XORigin?") + worst * IO.QueryDouble(":WAVeform:XINCrement?");
         IO.Output(":TIMebase:REFerence CENTer;:TIMebase:POSition " + time);
      }

      /// <summary>As ShowWorstInContext(zoom), the timebase nUI unit intervals (of ui s) wide.</summary>
      public static void ShowWorstInContext(string zoom, double ui, double nUI)
      {
         ShowWorstInContext(zoom);
         IO.Output(":TIMebase:RANGe " + ui * nUI);
      }
   }
}
