/*
 * Static debugging and error-reporting helpers shared by the whole application through static
 * flags and one optional trace window. SetDebug creates or drops the DebugOutput window, and each
 * Trace overload writes to it only while it exists. ShowException either breaks into the debugger,
 * hands the exception to the remote handler, or writes a diagnostic exception.log into the report
 * directory and then shows an error message. DoException wraps an exception in a new one and
 * always throws, with more detail when the verbose or debug flag is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace TestStepLib
{
	public class AppDebug
	{
		/// <summary>
		/// Values rise from DEVELOPMENT = 0, and ShowDeveloperStuff treats the last two as
		/// customer-facing builds.
		/// </summary>
		public enum ProductReleaseStatus { DEVELOPMENT = 0, PRE_ALPHA, ALPHA, BETA, RELEASE_CANDIDATE, RELEASED };

		/// <summary>
		/// Starts true, so GetExceptionMsg adds exception details unless SetVerbose(false) is
		/// called.
		/// </summary>
		static private bool sVerbose = true;
		static private bool sDebug = false;
		static private bool sKeepOnTop = true;
		static private bool sBreak = false;
		static private bool msQuickTest = false;
		static private bool mSingleStep = false;
		static private bool mScopePresent = true;
		public static bool Exiting = false;
		static private ProductReleaseStatus mReleaseStatus = ProductReleaseStatus.BETA;
		/// <summary>
		/// Null until SetDebug(true) runs; while it is null, Trace discards its text and
		/// ShowDebugOutput does nothing.
		/// </summary>
		public static DebugOutput mDebugOutputWindow;

		public AppDebug()
		{
		}

		public static void Break()
		{
		}

		public static bool GetDebug()
		{
			return sDebug;
		}

		public static bool GetVerbose()
		{
			return sVerbose;
		}

		public static bool KeepOnTop
		{
			set
			{
				sKeepOnTop = value;
			}
			get
			{
				return sKeepOnTop;
			}
		}

		public static bool QuickTest
		{
			get
			{
				return msQuickTest;
			}
		}

		public static void ShowDebugOutput()
		{
			if (mDebugOutputWindow != null)
			{
				mDebugOutputWindow.Show();
			}
		}

		public static DebugOutput GetDebugOutput()
		{
			return mDebugOutputWindow;
		}
		/// <summary>
		/// Raises the shared Debug.IndentLevel for this one trace and lowers it again, so later
		/// traces keep the old level; for example, RelativeIndent 2 at level 1 traces at 3 and
		/// returns to 1.
		/// </summary>
		public static void TraceRelative(int RelativeIndent, string str)
		{
			System.Diagnostics.Debug.IndentLevel += RelativeIndent;
			Trace(str);
			System.Diagnostics.Debug.IndentLevel -= RelativeIndent;
		}
		public static void Trace(string str, bool DumpStackTrace)
		{
			Trace(str);
			if (DumpStackTrace == true)
			{
				System.Diagnostics.Debug.IndentLevel++;
				// The trace is captured here, so it starts inside this method and shows the caller
				// chain that led to it.
				System.Diagnostics.StackTrace stack = new System.Diagnostics.StackTrace();
				Trace("\r\nStackTrace: " + stack.ToString() + "\r\n");
				System.Diagnostics.Debug.IndentLevel--;
			}
		}

		public static void Trace(string str)
		{
			if (mDebugOutputWindow != null)
				mDebugOutputWindow.AddText(str);
		}

		/// <summary>
		/// Each SetDebug(true) call replaces the window reference with a new DebugOutput, and false
		/// drops it, which turns tracing off.
		/// </summary>
		public static void SetDebug(bool debug)
		{
			sDebug = debug;
			if (debug)
			{
				mDebugOutputWindow = new DebugOutput();
			}
			else
			{
				mDebugOutputWindow = null;
			}
		}

		public static void SetVerbose(bool verbose)
		{
			sVerbose = verbose;
		}

		static public bool SingleStep
		{
			set
			{
				mSingleStep = value;
			}
			get
			{
				return mSingleStep;
			}
		}
		static public bool ScopePresent
		{
			set
			{
				mScopePresent = value;
			}
			get
			{
				return mScopePresent;
			}
		}
		/// <summary>
		/// Takes exactly one of three paths: a debugger break, the remote handler, or writing the
		/// local log and showing a message.
		/// </summary>
		public static void ShowException(Exception e, string title, string msg)
		{
			if (sBreak)
			{
				System.Diagnostics.Debugger.Break();
			}
			else if (AgtAppUtilClass.RemoteAppUtils.IsRemote)
			{
				// The remote handler may return null, in which case nothing is thrown and no
				// message is shown.
				Exception remoteException = RemoteTestUtils.HandleRemoteException(e);
				if (remoteException != null)
					throw remoteException;
			}
			else
			{
				string msgT = GetExceptionDetails(e, msg);
				// Any earlier log is deleted, so the file only ever holds the most recent
				// exception.
				string logLoc = Path.Combine(Settings.GetInstance().ReportDir, "exception.log");
				if (File.Exists(logLoc))
					File.Delete(logLoc);
				FileStream outFile = null;
				StreamWriter streamWriter = null;
				try
				{
					outFile = File.Create(logLoc);
					streamWriter = new StreamWriter(outFile);
					streamWriter.WriteLine("Exception Log: " + DateTime.Now);

					// Each header line is written only when its value is non-null, so missing
					// configuration shortens the header.
					if (Config.GetInstance().LongAppName != null)
						streamWriter.WriteLine("Application: " + Config.GetInstance().LongAppName);
					if (Config.GetInstance().AppVersion != null)
						streamWriter.WriteLine("Application Version: " + Config.GetInstance().AppVersion);
					if (Settings.GetInstance().ReportDir != null)
						streamWriter.WriteLine("Report Directory: " + Settings.GetInstance().ReportDir);
					if (Settings.GetInstance().CurrentConnnection != null)
						streamWriter.WriteLine("Current Connection: " + Settings.GetInstance().CurrentConnnection);
					if (Settings.GetInstance().GetTestConfigDir() != null)
						streamWriter.WriteLine("Test Config Dir: " + Settings.GetInstance().GetTestConfigDir());
					if (Config.GetInstance().InfiniiumSWVersion != null)
						streamWriter.WriteLine("Infiniium SW Version: " + Config.GetInstance().InfiniiumSWVersion);
					if (Config.GetInstance().ModelNumber != null)
						streamWriter.WriteLine("Model Number: " + Config.GetInstance().ModelNumber);
					if (Config.GetInstance().IdnString != null)
						streamWriter.WriteLine("IDN: " + Config.GetInstance().IdnString);
					if (Config.GetInstance().OptString != null)
						streamWriter.WriteLine("OPT: " + Config.GetInstance().OptString);
					if (Config.GetInstance().SerialNumber != null)
						streamWriter.WriteLine("Serial Number: " + Config.GetInstance().SerialNumber + "\n\n");

					streamWriter.Write(msgT);

					// Settings are dumped as "Name = Value" lines after the exception details.
					Settings.Setting[] s = Settings.GetInstance().GetSettings();
					if ((s != null) && (s.Length > 0))
						streamWriter.WriteLine("\n\nSettings:\n");
					foreach (Settings.Setting setting in s)
					{
						streamWriter.WriteLine("{0} = {1}", setting.Name, setting.Value);
					}

					// Lists the name and version of each assembly loaded in the current AppDomain.
					Assembly[] list = AppDomain.CurrentDomain.GetAssemblies();
					streamWriter.WriteLine("\n\nAssemblies Loaded:\n");
					foreach (Assembly assembly in list)
					{
						streamWriter.WriteLine("Name: " + assembly.GetName().Name);
						streamWriter.WriteLine("Version: " + assembly.GetName().Version);
					}
				}
				catch
				{
				}
				finally
				{
					// The writer is closed before the stream so its buffered text is flushed
					// first. Errors while writing are caught above, so the user message below is
					// still shown.
					if (streamWriter != null)
						streamWriter.Close();
					if (outFile != null)
						outFile.Close();
				}

				// With title "Load" and an empty msg, the result is "Exception: Load\r\n\r\n"
				// followed by e.Message. With msg "x", the result is "Exception:
				// Load\r\nx\r\n\r\n" followed by e.Message.
				string str = "Exception: " + title + (String.IsNullOrEmpty(msg) ? String.Empty : "\r\n") + msg + "\r\n\r\n" +
					e.Message;
				AgtAppUtilClass.UserMsg.Tell(str, AgtAppUtilClass.UserMsg.EMsgType.MT_ERROR);
			}
		}

		static public ProductReleaseStatus ReleaseStatus
		{
			set
			{
				mReleaseStatus = value;
			}
			get
			{
				return mReleaseStatus;
			}
		}

		static public bool ShowDeveloperStuff
		{
			get
			{
				// True for DEVELOPMENT through BETA, so it is true for the default BETA status.
				return ((ReleaseStatus != ProductReleaseStatus.RELEASED) && (ReleaseStatus != ProductReleaseStatus.RELEASE_CANDIDATE));
			}
		}


		/// <summary>
		/// Returns an empty string for a null exception. Otherwise it returns e.ToString(), plus
		/// the ActionHistory of a SiclIOException found either as e itself or as its innermost base
		/// exception.
		/// </summary>
		private static string GetExceptionDetails(Exception e, string msg)
		{
			string s = "";
			if (e != null)
			{
				s = "\r\n\r\nDetails: " + e.ToString();

				// Add Sicl actionHistory
				if (e as AgtAppUtilClass.Sicl.SiclIOException != null)
				{
					s += ((AgtAppUtilClass.Sicl.SiclIOException)e).ActionHistory;
				}
				else if (e.GetBaseException() as AgtAppUtilClass.Sicl.SiclIOException != null)
				{
					s += ((AgtAppUtilClass.Sicl.SiclIOException)e.GetBaseException()).ActionHistory;
				}
			}
			return s;
		}

		/// <summary>
		/// Without the verbose or debug flag, the result is just msg. With either flag, the error
		/// message and the full details are appended.
		/// </summary>
		private static string GetExceptionMsg(Exception e, string msg)
		{	
			string msgT = msg;
			if (e != null)
			{
				if (sVerbose || sDebug)
				{
					msgT += "\r\n\r\nError: " + e.Message;
					msgT += GetExceptionDetails(e, msg);
				}
			}
			return msgT;
		}

		/// <summary>
		/// Always throws and keeps e as the InnerException, so code after a call to it in a catch
		/// block does not run.
		/// </summary>
		public static void DoException(Exception e, string msg)
		{
			throw new Exception(GetExceptionMsg(e,msg), e);
		}
	}
}
