/*
 * An in-memory table of named string settings, with typed readers, path properties built from a
 * few of those settings, and a few flags kept in the Windows registry. Every write goes through
 * SetSetting. It rejects read-only names, makes line endings CRLF, lets SettingChanging handlers
 * veto the change, stores the value, raises SettingChanged, and rewrites Globals.js when
 * ConnectivityHelpDir is set. LoadSettings and SaveSettings exchange the table with a file as a
 * Setting array through Utils. The static instance is replaced by each constructor call, and
 * GetInstance returns the most recent one.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions; // for string.split(regex)
using System.Windows.Forms; // for SystemInformation
using Microsoft.Win32;
using AgtAppUtilClass;
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib
{
	#region Settings class
	public class Settings
	{
        /// <summary>
        /// A name/value pair used only as the file form of one table entry in LoadSettings and
        /// SaveSettings.
        /// </summary>
        public class Setting
        {
            public string Name;
            public string Value;
        }

		#region Constants and settings table
        public const string REPORT_FILES_DIR = "report_files";
        public const string TEST_CONFIG_DIR_SETTING = "TestConfigDir";
        public const string APP_DIR_SETTING = "AppDir";
        public const string SELECTED_TESTS_SETTING = "SelectedTests";
        private const string SCRATCH_PAD = "ScratchPad";
		private const string APP_SUBDIR = "app";
		private const string CMD_SUBDIR = "cmd";
		private const string CONFIG_SUBDIR = "config";

		/// <summary>
		/// Maps setting name to string value. SetSetting is the only method here that writes to it,
		/// so change notification and the Globals.js rewrite happen on every write.
		/// </summary>
		private Hashtable SettingTable = new Hashtable();
		
		private const string HideMainWhileTestingSetting = "HideMainWhileTesting";
		private const string ConnectionSetting = "CurrentConnection";

		private const string mReportDirSetting = "ReportDir";
		private const string mReportFilesDirSetting = "ReportFilesDir";
		private const string mDeviceNameSetting = "DeviceName";

        public const string REPETITIVE_RUN_ENABLED_CONFIG = "RepetitiveRunEnabled";
        public const string REPETITIVE_RUN_COUNT_CONFIG = "RepetitiveRunCount";

		public static string WarnAtSetting = "WarnAtPercent";
		public static string CriticalAtSetting = "CriticalAtPercent";
		public static string MarginHighlightingSetting = "MarginReporting";

		#region things that should be replaced with settings
		// Project will eventually know this, it's mostly here because we haven't
		// implemented the project yet:
		private string mDefaultDeviceBaseDir = @"c:\testdata\Unknown App";
		#endregion // things that should be replaced with settings

		#region other things that should die
		// We sometimes use this as a hack to display a UI element we don't want the user to
		// change on the report page: . . .
		private string mUserFileDir = string.Empty;
		private string mUserCsvFileName = string.Empty;
		private string mUserProjectBaseDir = "";
		private string mUserProjectDir = "";
		private string mUserProjectName = "";
		private bool mStoreAllTrials = true;
        #endregion

        #endregion // constants and settings table

        #region things not directly related to maintaining registry settings - make this a Program?
        /// <summary>
        /// The field initializer runs the constructor once when the type is first used, and every
        /// later constructor call replaces it with the new instance.
        /// </summary>
        private static Settings sCurrentSettings = new Settings();

        public Settings()
		{
			sCurrentSettings = this;
			// Have to do initialize other stuff before setting these 2, because
			// the set accessor creates a SettingChangingEventArgs object, which requires
			// a ChangeActor to be set:
			this.CurrentConnnection = "UNKNOWN";

			this.HideMainWhileTesting = true;
		}
		#endregion // other things not directly related to maintaining registry settings        

        #region loading and saving settings
        public void LoadSettings(string filename)
        {
            // Only entries whose name starts with "_cfg_" are applied, each through SetSetting, so
            // every applied entry fires the change events and rewrites Globals.js. Entries with
            // other names in the file are ignored.
            Setting[] loaded = (Setting[])Utils.GetObjectFromFile(typeof(Setting[]), filename);
            foreach (Setting s in loaded)
            {
                if (s.Name.StartsWith("_cfg_"))
                    SetSetting(s.Name, s.Value);
            }
        }

        public void SaveSettings(string filename)
        {
            // Writes the whole table, whatever the prefix, so a saved file can hold names that
            // LoadSettings will not read back.
            Setting[] all = GetSettings();
            Utils.SendObjectToFile(all, typeof(Setting[]), filename);
        }

        public Setting[] GetSettings()
        {
            // Hashtable key order is not defined, so the array order can change from call to call.
            ArrayList list = new ArrayList();
            foreach (string name in SettingTable.Keys)
            {
                Setting s = new Setting();
                s.Name = name;
                s.Value = (string)SettingTable[name];
                list.Add(s);
            }
            return (Setting[])list.ToArray(typeof(Setting));
        }

        public void UpdatePathSettings()
        {
            // Stores the derived app directory both in the table and in Utils.AppDir. Call it
            // again after TestConfigDir changes, because neither copy tracks that change.
            SetSetting(APP_DIR_SETTING, AppDir);
            Utils.AppDir = AppDir;
        }
        #endregion

        #region getters/setters for registry keys

        public bool HideMainWhileTesting
		{
			// The getter returns true without reading the table, and the setter only records the
			// value.
			get { return true; }
			set { this.SetSetting(HideMainWhileTestingSetting, value.ToString()); }
		}

        public string CurrentConnnection
		{
			get { return this.GetSetting(ConnectionSetting); }
			set {
				// ConnectionChanged handlers can cancel by setting Cancel. If they allow the
				// change, SetSetting then also raises SettingChanging, which can veto it again.
				string oldVal = this.GetSetting(ConnectionSetting);
				if( value != oldVal )
				{
					SettingChangingEventArgs eArgs = new SettingChangingEventArgs(ConnectionSetting, value);
					if (this.ConnectionChanged != null)
						this.ConnectionChanged(this,eArgs);
                    if (!eArgs.Cancel)
                        this.SetSetting(ConnectionSetting, value);
				}
			}
		}
		#endregion // getters/setters for registry keys.

        #region delegates for setting change events
        public delegate void SettingChangedHandler(object sender, SettingChangingEventArgs e);

        public event SettingChangedHandler ConnectionChanged;
        public event SettingChangedHandler SettingChanging;
        public event SettingChangedHandler SettingChanged;

        public class SettingChangingEventArgs
        {
            public string Setting;
            public string NewValue;
            public bool Cancel;
            public SettingChangingEventArgs(string Stg, string Val)
            {
                this.Setting = Stg;
                this.NewValue = Val;
            }
        }
        #endregion

        #region setter/getters
		public static Settings GetInstance()
		{
			return sCurrentSettings;
		}

		private Microsoft.Win32.RegistryKey OpenCreateKey(string KeyName)
		{
			// Opens the key for writing under HKEY_LOCAL_MACHINE first. Only if that returns null
			// does it create or open the key under HKEY_CURRENT_USER, so the returned key may come
			// from either hive.
			Microsoft.Win32.RegistryKey childsubKey =
				Registry.LocalMachine.OpenSubKey(KeyName, true);
			if(childsubKey==null)
				childsubKey=Registry.CurrentUser.CreateSubKey(KeyName);
			return childsubKey;
		}

        public void SetAutoAdvance(bool autoadvance)
        {
            Microsoft.Win32.RegistryKey hkcuAgilentKey;
            hkcuAgilentKey = OpenCreateKey("SOFTWARE\\Agilent\\Infiniium Apps\\SATA");
			// RegistryKey.SetValue stores a bool as the string "True" or "False", which is why
			// GetAutoAdvance can cast the value back to string and bool.Parse it.
			hkcuAgilentKey.SetValue("AutoAdvance", autoadvance);
            hkcuAgilentKey.Close();
        }

        public bool GetAutoAdvance()
        {
            // Defaults to true when the value is absent. For example, a stored "False" makes the
            // method return false.
            string tmp = "True";
            string autoAdvanceKey = "SOFTWARE\\Agilent\\Infiniium Apps\\SATA";
			Microsoft.Win32.RegistryKey hkcuAutoAdvance = OpenCreateKey(autoAdvanceKey);
			if (hkcuAutoAdvance!=null)
			{
				if (hkcuAutoAdvance.GetValue("AutoAdvance") != null)
					tmp = (string)hkcuAutoAdvance.GetValue("AutoAdvance");
				hkcuAutoAdvance.Close();
			}
            return bool.Parse(tmp);
        }
        public bool GetAutoReport()
        {
            return true;
        }
        public bool GetBoolSetting(string SettingName, bool DefaultValue)
        {
            // bool.Parse ignores case but accepts only "True" or "False", so any other stored text
            // throws FormatException. A missing setting is first stored with the default value.
            return bool.Parse(GetOrDefaultSetting(SettingName, DefaultValue.ToString()));
        }
        public bool GetBoolSetting(string SettingName)
        {
            return GetBoolSetting(SettingName, true);
        }
        public double GetDoubleSetting(string SettingName)
        {
            // Parsing uses the current culture. A missing name is stored as "0.0", which gives 0.
            return double.Parse(GetOrDefaultSetting(SettingName, "0.0"));
        }
        public decimal GetDecimalSetting(string SettingName)
        {
            string val = GetOrDefaultSetting(SettingName, "0");
            return decimal.Parse(val);
        }
        public bool SettingExists(string SettingName)
        {
            return SettingTable.ContainsKey(SettingName);
        }
        /// <summary>
        /// A missing name is written to the table as a side effect. That write raises the change
        /// events, can be vetoed by a handler, and rewrites Globals.js. The default is returned
        /// even if a handler cancelled the write.
        /// </summary>
        public string GetOrDefaultSetting(string SettingName, string DefaultValue)
        {
            if (SettingTable.ContainsKey(SettingName))
                return (string)SettingTable[SettingName];

            SetSetting(SettingName, DefaultValue);
            return DefaultValue;
        }
        public string GetSetting(string SettingName)
        {
            // SetSetting throws for read-only names, so they never reach the table. The four
            // read-only names always fall through to the computed branch, and any other missing
            // name gives an empty string.
            if (SettingTable.ContainsKey(SettingName))
				return (string)SettingTable[SettingName];
			else if(mIsReadOnlySetting(SettingName))
				return mGetReadOnlySetting(SettingName);
			else
				return string.Empty;
        }
        public string UserSettingName(string SettingName)
        {
            // For example, "_cfg_Foo" gives "Foo", and a name without the prefix comes back
            // unchanged.
            if (SettingName.StartsWith("_cfg_"))
                return SettingName.Substring(5);
            return SettingName;
        }
        public bool SetSetting(string SettingName, string NewVal)
        {
			return SetSetting(SettingName,NewVal,false);
        }

        public bool SetSetting(string SettingName, string NewVal, bool force)
		{
			if(mIsReadOnlySetting(SettingName))
				throw new ArgumentException("Illegal request: read-only value '"+SettingName+"' cannot be set.");

			// NewVal must not be null, since Replace is called on it. Worked example: "a\r\nb"
			// first becomes "a\r\r\nb", and the second replace brings it back to "a\r\nb".
			NewVal = NewVal.Replace("\n", "\r\n"); // convert any lf's to crlf's
			// note that it's not perfect: if user provides crlf, we'll output 2 crlf's. But this was easy:
			NewVal = NewVal.Replace("\r\r", "\r");  // oops, double 0d char can happen when first replace happens twice.

            string oldVal = (string)SettingTable[SettingName];
            bool success = true;

			// force only skips the SettingChanging veto. SettingChanged and the Globals.js rewrite
			// still run. Both also run when the new value equals the old one.
			if (oldVal != NewVal && this.SettingChanging != null && !force)
			{
				SettingChangingEventArgs eArgs = new SettingChangingEventArgs(SettingName, NewVal);
				this.SettingChanging(this, eArgs);
				success = !eArgs.Cancel;
			}

            if (success)
            {
                if (SettingTable.ContainsKey(SettingName))
                    SettingTable[SettingName] = NewVal;
                else
                    SettingTable.Add(SettingName, NewVal);

                if (this.SettingChanged != null)
                {
                    SettingChangingEventArgs changedArgs = new SettingChangingEventArgs(SettingName, NewVal);
                    this.SettingChanged(this, changedArgs);
                }

                mUpdateDynamicVariables();
            }

			return success;

        }

		public string ConnectivityHelpDir
		{
			get
			{
				// A missing setting gives an empty string here, so this returns null. A relative
				// value is combined with TestConfigDir, and Path.Combine returns an absolute value
				// unchanged.
				string dir = GetSetting("ConnectivityHelpDir");
				if (dir != null && dir != "")
				{
					string cd = GetTestConfigDir();
					return Path.Combine(cd, dir);
				}
				else
					return null;
			}
			set { SetSetting("ConnectivityHelpDir", value); }
		}

		public string GetGlobalVarJSFile()
		{
            string dir = ConnectivityHelpDir; 
            if (dir == null) return null;
            return Path.Combine(dir, "Globals.js");
		}

		private void mUpdateDynamicVariables()
		{
			// currently, connectivity tests are the only tests that use the Globals.js mechanism.
			// Instead of polluting generic settings code with app-specific Globals.js code,
			// we check for the presence of the js file first.
			string jsfile = Settings.GetInstance().GetGlobalVarJSFile();
			if(jsfile != null)
			{
				// The StreamWriter is created outside the try block. A failure to open the file
				// throws out of SetSetting after the table has already been updated. Each call
				// overwrites the whole file.
				StreamWriter sw = new StreamWriter(jsfile);
				sw.WriteLine("var VariableLookup = new Object();"); // initialize the global variable
				try
				{
					foreach (string setting in SettingTable.Keys)
					{
						// Emits one line per entry, for example VariableLookup['DeviceName']=
						// "X";. Only the value is escaped, not the key.
						sw.WriteLine("VariableLookup['"+setting+"']= \""+mEscapeString((string)SettingTable[setting])+"\";");
					}
				}
				catch (Exception)
				{
					// if an exception occurs--forget it.  Probably nothing changed, or there's an error somewhere.
				}
				finally
				{
					sw.Close();
				}
			}
		}

		public string mEscapeString(string input)
		{
			// Backslashes are doubled first so the escapes added later are not doubled again.
			// Worked example: C:\a "b" becomes C:\\a \"b\". A CRLF pair is handled before a lone
			// LF, so it becomes a single literal \r\n.
			string escaped = input.Replace("\\","\\\\");
			escaped = escaped.Replace("\r\n", @"\r\n"); // we don't want any control characters
			escaped = escaped.Replace("\"" ,"\\\""); // don't want to throw off js strings!
			return escaped.Replace("\n", @"\n"); // that would throw off the line counts.
		}

        public string GetScopeAddress()
        {
            return GetSetting("ScopeAddress");
        }

		public string GetReportFile()
		{
			return Path.Combine(ReportDir,"report.html");
		}

		public string ReportDir
		{
			// For example, DeviceBaseDir "c:\data\X" gives "c:\data\X\ScratchPad". The report page
			// is then "c:\data\X\ScratchPad\report.html", and its files go in
			// "c:\data\X\ScratchPad\report_files".
			get { return Path.Combine(DeviceBaseDir, SCRATCH_PAD); }
		}
		public string ReportFilesDir
		{
			get { return Path.Combine(ReportDir, REPORT_FILES_DIR); }
		}

		public string LongAppName
		{
			get { return GetSetting("LongAppName"); }
			set { SetSetting("LongAppName", value); }
		}

		public string DeviceName
		{
			get { return GetSetting(Settings.mDeviceNameSetting); }
			set { SetSetting(Settings.mDeviceNameSetting,value); }
		}

        public string DefaultDeviceBaseDir
		{
			get { return mDefaultDeviceBaseDir; }
			set { mDefaultDeviceBaseDir = value; }
		}

		public string DeviceBaseDir
		{
			get { return GetSetting("DeviceBaseDir"); }
			set 
			{ 
			    // strip off any trailing backslashes
				string tmp = value;
				// Removes only one trailing backslash, so "c:\data\" becomes "c:\data". A null
				// value throws here.
				if (tmp.EndsWith("\\"))
					tmp = tmp.Substring(0, tmp.Length - 1);
				// DeviceBaseDir must be stored first, because ReportDir and ReportFilesDir are
				// computed from it when they are copied into the table.
				SetSetting("DeviceBaseDir", tmp);
				SetSetting(mReportDirSetting, this.ReportDir);
				SetSetting(mReportFilesDirSetting, this.ReportFilesDir);
			}
		}

		public string UserFileDir
		{
			get { return mUserFileDir; }
			set { mUserFileDir = value; }
		}

		public string UserCsvFileName
		{
			get { return mUserCsvFileName; }
			set { mUserCsvFileName = value; }
		}

		public string UserProjectBaseDir
		{
			get { return mUserProjectBaseDir; }
			set { mUserProjectBaseDir = value; }
		}

		public string UserProjectDir
		{
			get { return mUserProjectDir;}
			set { mUserProjectDir = value; }
		}

		public string UserProjectName
		{
			get { return mUserProjectName; }
			// Unlike the other User* properties, which only keep a field, this also writes the
			// value into the settings table.
			set { mUserProjectName = value; SetSetting("UserProjectName",value); }
		}

		public string UserProjectPathName
		{
			get { return Path.Combine(UserProjectDir , Utils.KosherPath(UserProjectName)+".proj"); }
		}

		public bool UserNamedProject
		{
			// True as soon as UserProjectBaseDir is anything but the empty string.
			get { return (UserProjectBaseDir != ""); }
		}

		public string DataFormatTransformDir
		{
			get { return GetInstance().GetSetting("FrameworkDir"); }
		}

		public bool HasSetting( string setting )
		{
			return SettingTable.ContainsKey(setting);
		}

		public string GetTestConfigDir()
		{
			string cd = GetSetting(Settings.TEST_CONFIG_DIR_SETTING);
			return cd;
		}
        #endregion

		#region Dir struct stuff (move somewhere)
		public string AppDir
		{
			// If TestConfigDir is empty, Path.Combine gives the relative path "app". CmdDir and
			// ConfigDir then become "app\cmd" and "app\config".
			get { return Path.Combine(this.GetTestConfigDir(), APP_SUBDIR); }
		}

		public string CmdDir
		{
			get { return Path.Combine(this.AppDir, CMD_SUBDIR); }
		}

		public string ConfigDir
		{
			get { return Path.Combine(this.AppDir, CONFIG_SUBDIR); }
		}
        
		#endregion

		#region App Framework Step Library defunct public propeties
		public decimal MarginWarningLevel
		{
			// Unlike GetDecimalSetting, no default is stored. An absent setting reads as an empty
			// string, and decimal.Parse throws FormatException.
			get { return decimal.Parse(GetSetting(Settings.WarnAtSetting)); }
			set { SetSetting(Settings.WarnAtSetting, value.ToString()); }
		}

		public decimal MarginCriticalLevel
		{
			get { return decimal.Parse(GetSetting(Settings.CriticalAtSetting)); }
			set { SetSetting(Settings.CriticalAtSetting, value.ToString()); }
		}

		public bool MarginHighlightingEnabled
		{
			// bool.Parse of an absent setting's empty string throws FormatException, because no
			// default is supplied.
			get { return bool.Parse(GetSetting(Settings.MarginHighlightingSetting)); }
			set { SetSetting(Settings.MarginHighlightingSetting,value.ToString()); }
		}

		public bool ReadOnly
		{
			get { return mReadOnly; }
			set { mReadOnly = value; }
		}
        private bool mReadOnly = false;

		public AutoRecoveryType AutoRecoveryDataMode
		{
			get { return mAutoRecoveryDataMode; }
			set { mAutoRecoveryDataMode = value; }
		}

		private AutoRecoveryType mAutoRecoveryDataMode;

		public bool StoreAllTrials
		{
			get { return mStoreAllTrials; }
			set { mStoreAllTrials = value;}
		}

		#endregion // App Framework Step Library defunct public propeties

		#region other app framework cruft
		private static bool mIsReadOnlySetting(string setting)
		{
			// These four names can be read through GetSetting but never written: SetSetting throws
			// ArgumentException for them.
			if (setting == "RTFrameVersion")
				return true;
			else if (setting == "MaxMemForFunctions")
				return true;
			else if (setting == "RTFrameVersion_Legacy")
				return true;
			else if (setting == "RTFrameVersion_TRex")
				return true;
			else
				return false;
		}

		private static string mGetReadOnlySetting(string setting)
		{
			// Values are computed on each read instead of being taken from the table. The two
			// variant names return fixed strings.
			if (setting == "RTFrameVersion")
			{
				return IOManager.I.Scope.FrameVersion.ToString();
			}
			else if (setting == "MaxMemForFunctions")
			{
				return PublicAteConstants.MaxMemForFunctions.ToString();
			}
			else if (setting == "RTFrameVersion_Legacy")
			{
				return "0";
			}
			else if (setting == "RTFrameVersion_TRex")
			{
				return "1";
			}
			else
				return string.Empty;
		}
		#endregion // other app framework cruft
	}
  #endregion
}
