// Stand-in for the vendor's utility class (AgtAppUtilClass.Utils): XML files, file look-up,
// engineering-notation numbers, and a few scope helpers.
using System;
using System.IO;
using System.Xml.Serialization;

namespace AgtAppUtilClass
{
   /// <summary>What the scope has (see Utils.GetScopeCapabilities).</summary>
   public class ScopeCapabilities
   {
      public int NChans;
   }

   public static class Utils
   {
      /// <summary>The application's folder (a relative file is also looked for here).</summary>
      public static string AppDir;
      public static bool SavingReport;
      public static bool LoadingReport;
      public static bool InvertScreenShots;

      private const string kPrefixes = "fpnum kMGT";   // 1e-15 .. 1e12, ' ' = none

      public static void SendObjectToFile(object obj, Type type, string file)
      {
         using (StreamWriter writer = new StreamWriter(file))
            new XmlSerializer(type).Serialize(writer, obj);
      }

      public static object GetObjectFromFile(Type type, string file)
      {
         return GetObjectFromFile(type, null, file, new Type[0]);
      }

      public static object GetObjectFromFile(Type type, string dir, string file)
      {
         return GetObjectFromFile(type, dir, file, new Type[0]);
      }

      public static object GetObjectFromFile(Type type, string dir, string file, Type[] extraTypes)
      {
         string path = dir == null ? file : Path.Combine(dir, file);
         using (StreamReader reader = new StreamReader(path))
            return new XmlSerializer(type, extraTypes).Deserialize(reader);
      }

      /// <summary>Full path of file (as given, else in AppDir), or null when it does not exist.</summary>
      public static string GetFile(string file)
      {
         if (File.Exists(file))
            return Path.GetFullPath(file);
         return AppDir == null ? null : GetFile(AppDir, file);
      }

      /// <summary>Full path of file in dir, or null when it does not exist.</summary>
      public static string GetFile(string dir, string file)
      {
         string path = Path.Combine(dir, file);
         return File.Exists(path) ? Path.GetFullPath(path) : null;
      }

      public static string FormatSci(double x)
      {
         return FormatSci(x, 3);
      }

      /// <summary>
      /// Engineering notation with an SI prefix and at most digits decimals: 1.5e-9 -> "1.5 n",
      /// 2 -> "2 " (the caller appends the units).
      /// </summary>
      public static string FormatSci(double x, int digits)
      {
         if (double.IsNaN(x) || double.IsInfinity(x))
            return x.ToString();
         int exp = x == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(x)) / 3) * 3;
         exp = Math.Max(-15, Math.Min(12, exp));
         double mantissa = Math.Round(x / Math.Pow(10, exp), Math.Max(0, digits));
         if (Math.Abs(mantissa) >= 1000 && exp < 12)
         {
            exp += 3;
            mantissa = Math.Round(x / Math.Pow(10, exp), Math.Max(0, digits));
         }
         string prefix = kPrefixes[exp / 3 + 5].ToString().Trim();
         return mantissa.ToString("0." + new string('#', Math.Max(0, digits))) + " " + prefix;
      }

      /// <summary>A FormatSci text followed by units ("1.5 ns", "s") back to a plain number.</summary>
      public static string UnformatSci(string text, string units)
      {
         string s = text.Trim();
         if (!string.IsNullOrEmpty(units) && s.EndsWith(units))
            s = s.Substring(0, s.Length - units.Length).TrimEnd();
         int index = s.Length == 0 ? -1 : kPrefixes.IndexOf(s[s.Length - 1] == 'µ' ? 'u' : s[s.Length - 1]);
         if (index >= 0)
            s = s.Substring(0, s.Length - 1).TrimEnd() + "E" + (index - 5) * 3;
         return double.Parse(s).ToString("R");
      }

      /// <summary>Decimals for FormatSci from a precision level (a resolution: "0.001" -> 3; none: 3).</summary>
      public static int GetPrecisionDigits(string level)
      {
         if (string.IsNullOrEmpty(level))
            return 3;
         return Math.Max(0, -(int)Math.Floor(Math.Log10(double.Parse(level)) + 1e-9));
      }

      /// <summary>name with each character that a file name may not hold replaced by '_'.</summary>
      public static string KosherPath(string name)
      {
         char[] chars = name.ToCharArray();
         for (int i = 0; i < chars.Length; i++)
         {
            if ("\\/:*?\"<>|".IndexOf(chars[i]) >= 0 || Array.IndexOf(Path.GetInvalidFileNameChars(), chars[i]) >= 0)
               chars[i] = '_';
         }
         return new string(chars);
      }

      public static string CopyString(string s)
      {
         return s == null ? null : new string(s.ToCharArray());
      }

      /// <summary>"true"/"false" or a number (non-zero = true) into value.</summary>
      public static void ParseMathBool(string text, ref bool value)
      {
         bool b;
         if (bool.TryParse(text.Trim(), out b))
            value = b;
         else
            value = double.Parse(text) != 0;
      }

      public static void Beep(int frequency, int durationMs)
      {
         Console.Beep(frequency, durationMs);
      }

      /// <summary>Turns the scope's markers off.</summary>
      public static void RemoveMarkers(Sicl io)
      {
         io.Output(":MARKer:MODE OFF");
      }

      /// <summary>Asks the scope what it is: the channel count is the last digit of its model (*IDN?).</summary>
      public static ScopeCapabilities GetScopeCapabilities(Sicl io)
      {
         string[] idn = io.Query("*IDN?").Split(',');
         string model = idn.Length > 1 ? idn[1] : idn[0];
         ScopeCapabilities caps = new ScopeCapabilities();
         caps.NChans = 4;
         for (int i = model.Length - 1; i >= 0; i--)
         {
            if (char.IsDigit(model[i]))
            {
               caps.NChans = model[i] - '0';
               break;
            }
         }
         return caps;
      }

      /// <summary>Checks that a report is being saved or loaded (setters only the serializer may use).</summary>
      public static void AssertSerializingReport()
      {
         Debugger.Assert(SavingReport || LoadingReport);
      }
   }
}
