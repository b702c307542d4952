// Stand-in for the vendor's instrument I/O library (AgtAppUtilClass.Sicl) together with the
// oscilloscope behind it. The address names a responses file: one "QUERY<TAB>ANSWER" a line; an
// answer "@file" is that file (relative to the responses file's folder); a query on several lines
// gets those answers in turn, the last one staying. A command ":HEAD:ER value" is remembered and
// answers ":HEAD:ER?"; a line "COMMAND<TAB>VALUE" gives the value the scope takes for that command
// instead. Headers match in any case, long or short form. "*OPC?" answers 1 and ":SYST:ERR?" 0
// (reading an error clears it); any other query times out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AgtAppUtilClass
{
   public class Sicl
   {
      public delegate void ErrorCallback(int err, string msg);

      /// <summary>An I/O error; ActionHistory lists the last I/O actions.</summary>
      public class SiclIOException : Exception
      {
         public string ActionHistory;

         public SiclIOException(string message, string actionHistory) : base(message)
         {
            ActionHistory = actionHistory;
         }
      }

      public class SiclIOTimeoutException : SiclIOException
      {
         public SiclIOTimeoutException(string message, string actionHistory) : base(message, actionHistory)
         {
         }
      }

      private const string kErrHeader = ":SYST:ERR";
      private const int kHistoryLength = 20;

      private readonly Dictionary<string, List<string>> mResponses = new Dictionary<string, List<string>>();
      private readonly Dictionary<string, string> mValues = new Dictionary<string, string>();
      private readonly List<string> mHistory = new List<string>();
      private readonly string mResponsesDir = "";
      private List<string> mPending;   // answers waiting to be read; a null item = no answer

      /// <summary>I/O timeout in ms.</summary>
      public long Timeout { get; set; } = 10000;
      public bool TimeoutOccurred { get; private set; }
      /// <summary>Whether a device clear that times out throws (this stand-in's never does).</summary>
      public bool FailOnIclearTimeout { get; set; } = true;
      /// <summary>Frame (firmware family) of the scope: 0 legacy, 1 TRex.</summary>
      public int FrameVersion { get; set; }

      public Sicl(string address)
      {
         if (address == null || !File.Exists(address))
            return;
         mResponsesDir = Path.GetDirectoryName(Path.GetFullPath(address));
         foreach (string line in File.ReadAllLines(address))
         {
            int tab = line.IndexOf('\t');
            if (tab <= 0)
               continue;
            string key = mKey(line.Substring(0, tab));
            if (!mResponses.ContainsKey(key))
               mResponses[key] = new List<string>();
            mResponses[key].Add(line.Substring(tab + 1));
         }
      }

      public void Output(string cmd)
      {
         Output(cmd, null);
      }

      /// <summary>Sends a message (commands separated by ';'); its queries' answers wait to be read.</summary>
      public void Output(string cmd, string label)
      {
         mTrace(label, ">> " + cmd.Trim());
         mPending = null;
         string path = ":";
         foreach (string part in cmd.Split(';'))
         {
            string text = part.Trim();
            if (text.Length == 0)
               continue;
            int space = text.IndexOfAny(new[] { ' ', '\t' });
            string header = space < 0 ? text : text.Substring(0, space);
            string args = space < 0 ? "" : text.Substring(space + 1).Trim();
            if (!header.StartsWith(":") && !header.StartsWith("*"))
               header = path + header;
            header = mNormalise(header);
            if (!header.StartsWith("*"))
               path = header.Substring(0, header.LastIndexOf(':') + 1);

            if (header.EndsWith("?"))
            {
               if (mPending == null)
                  mPending = new List<string>();
               mPending.Add(mAnswer(header, args));
            }
            else if (header == "*CLS")
               mValues[kErrHeader] = "0";
            else if (args.Length > 0 && mResponses.ContainsKey(mKey(header + " " + args)))
               mValues[header] = mNextResponse(mKey(header + " " + args));
            else if (args.Length > 0)
               mValues[header] = args.ToUpper() == "ON" ? "1" : args.ToUpper() == "OFF" ? "0" : args;
         }
      }

      public string Query(string query)
      {
         return Query(query, null);
      }

      public string Query(string query, string label)
      {
         Output(query, label);
         return Encoding.UTF8.GetString(mRead(label, false));
      }

      public bool QueryBool(string query)
      {
         string answer = Query(query).Trim().ToUpper();
         if (answer == "ON" || answer == "TRUE")
            return true;
         if (answer == "OFF" || answer == "FALSE")
            return false;
         return double.Parse(answer) != 0;
      }

      public double QueryDouble(string query)
      {
         return double.Parse(Query(query));
      }

      /// <summary>
      /// Reads the waiting answer as an IEEE block "#&lt;n&gt;&lt;len&gt;&lt;bytes&gt;" into a buffer of max
      /// bytes; numBytes = the length of the data in the block. On a timeout, TimeoutOccurred is set.
      /// </summary>
      public byte[] ReadBinary(int max, ref int numBytes)
      {
         byte[] buffer = new byte[max];
         byte[] data = mRead(null, true);
         numBytes = 0;
         if (data == null)
            return buffer;
         byte[] header = Encoding.ASCII.GetBytes("#" + data.Length.ToString().Length + data.Length);
         byte[] block = new byte[header.Length + data.Length];
         header.CopyTo(block, 0);
         data.CopyTo(block, header.Length);
         Array.Copy(block, buffer, Math.Min(max, block.Length));
         numBytes = Math.Max(0, Math.Min(data.Length, max - header.Length));
         return buffer;
      }

      public void CheckOutput(string cmd)
      {
         CheckOutput(cmd, null, null);
      }

      /// <summary>Sends cmd, then reads the scope's error; an error goes to callback, else is thrown.</summary>
      public void CheckOutput(string cmd, ErrorCallback callback, string label)
      {
         Output(cmd, label);
         string error = Query(kErrHeader + "?", label);
         int comma = error.IndexOf(',');
         int code = int.Parse(comma < 0 ? error : error.Substring(0, comma));
         if (code == 0)
            return;
         string msg = code + ": " + (comma < 0 ? "" : error.Substring(comma + 1).Trim('"', ' '))
            + "\n\nSCPI commands:\n" + cmd.Trim();
         if (callback != null)
            callback(code, msg);
         else
            throw new SiclIOException(msg, mHistoryText());
      }

      public void ClearErrorQueue()
      {
         Output("*CLS");
      }

      /// <summary>Device clear: drops any answer waiting to be read.</summary>
      public void DeviceClear()
      {
         mTrace(null, "device clear");
         mPending = null;
         TimeoutOccurred = false;
      }

      /// <summary>Sends each line of a command file (queries are read back, commands error-checked).</summary>
      public void RunCmdFile(string path, ErrorCallback callback)
      {
         if (path == null || !File.Exists(path))
            throw new SiclIOException("Command file not found: " + path, mHistoryText());
         foreach (string line in File.ReadAllLines(path))
         {
            if (line.Trim().Length == 0)
               continue;
            if (line.Contains("?"))
               Query(line);
            else
               CheckOutput(line, callback, null);
         }
      }

      // The answer to one query (normalised header, arguments), or null: no answer.
      private string mAnswer(string header, string args)
      {
         string key = header.TrimEnd('?');
         string answer = null;
         if (args.Length == 0 && mValues.ContainsKey(key))
            answer = mValues[key];
         else if (mResponses.ContainsKey(mKey(header + " " + args)))
            answer = mNextResponse(mKey(header + " " + args));
         else if (mResponses.ContainsKey(header))
            answer = mNextResponse(header);
         else if (header == "*OPC?")
            answer = "1";
         else if (key == kErrHeader)
            answer = "0";
         if (key == kErrHeader)
            mValues[kErrHeader] = "0";   // reading the error takes it off the queue
         return answer;
      }

      // The next of the responses under key: each in turn, the last one staying.
      private string mNextResponse(string key)
      {
         List<string> answers = mResponses[key];
         string answer = answers[0];
         if (answers.Count > 1)
            answers.RemoveAt(0);
         return answer;
      }

      // Reads the waiting answers (an "@file" answer: that file's bytes); null on a timeout.
      private byte[] mRead(string label, bool binary)
      {
         List<string> pending = mPending;
         mPending = null;
         TimeoutOccurred = pending == null || pending.Contains(null);
         if (TimeoutOccurred)
         {
            mTrace(label, "<< timeout");
            if (binary)
               return null;
            throw new SiclIOTimeoutException("Timeout (" + Timeout + " ms) waiting for an answer", mHistoryText());
         }
         List<byte> bytes = new List<byte>();
         for (int i = 0; i < pending.Count; i++)
         {
            if (i > 0)
               bytes.Add((byte)';');
            if (pending[i].StartsWith("@"))
               bytes.AddRange(File.ReadAllBytes(Path.Combine(mResponsesDir, pending[i].Substring(1))));
            else
               bytes.AddRange(Encoding.UTF8.GetBytes(pending[i]));
         }
         mTrace(label, "<< " + (binary ? bytes.Count + " bytes" : Encoding.UTF8.GetString(bytes.ToArray())));
         return bytes.ToArray();
      }

      // A query as a responses-file key: normalised header, then its arguments in upper case.
      private static string mKey(string query)
      {
         string text = query.Trim();
         int space = text.IndexOfAny(new[] { ' ', '\t' });
         if (space < 0)
            return mNormalise(text);
         string args = text.Substring(space + 1).Trim().ToUpper();
         return mNormalise(text.Substring(0, space)) + (args.Length > 0 ? " " + args : "");
      }

      // Upper case, each keyword in its SCPI short form (first four letters, three if the fourth is
      // a vowel; a numeric suffix kept): ":Timebase:POSition?" -> ":TIM:POS?", "CHANNEL1" -> "CHAN1".
      private static string mNormalise(string header)
      {
         string[] words = header.ToUpper().Split(':');
         for (int i = 0; i < words.Length; i++)
         {
            string word = words[i];
            string end = word.EndsWith("?") ? "?" : "";
            word = word.TrimEnd('?');
            string digits = "";
            while (word.Length > 0 && char.IsDigit(word[word.Length - 1]))
            {
               digits = word[word.Length - 1] + digits;
               word = word.Substring(0, word.Length - 1);
            }
            if (word.Length > 4 && !word.StartsWith("*"))
               word = word.Substring(0, "AEIOU".IndexOf(word[3]) >= 0 ? 3 : 4);
            words[i] = word + digits + end;
         }
         return string.Join(":", words);
      }

      private void mTrace(string label, string text)
      {
         mHistory.Add((label == null ? "" : label + ": ") + text);
         if (mHistory.Count > kHistoryLength)
            mHistory.RemoveAt(0);
      }

      private string mHistoryText()
      {
         return string.Join("\n", mHistory);
      }
   }
}
