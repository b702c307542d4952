using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace TestStepLib
{
    /// <summary>
    /// config class used for informal configuration info with no access to
    /// scope state or files.  Converted to C# on 11/6/2014.
    /// </summary>
    public class Config
    {
        private const string IdnStringSetting   = "IdnString";
        private const string OptStringSetting   = "OptString";
        private const string SWVersion          = "InfiniiumSWVersion";
        private const string ModelNumberSetting = "ModelNumber";
        private const string SerialNumberSetting= "SerialNumber";
        private const string LongAppNameSetting = "LongAppName";
        private const string AppVersionSetting  = "AppVersion";

        #region Members...

        private Settings mSettings;
        /// <summary>
        /// This is built during type initialization, before MaxQueue and RecentTests are assigned.
        /// The constructor and InitializeProjectVariables must not touch those static fields,
        /// because at that point they are still 0 and null.
        /// </summary>
        private static Config mInst = new Config();

        public static int MaxQueue = 500;

        public static Queue RecentTests = new Queue();


        /// <summary>
        /// Entries stay private to Config, so code reading RecentTests sees them only through
        /// ToString, e.g. "[time], ID: 7, Name: T1".
        /// </summary>
        private class TestHistoryItem
        {
            public int ID;
            public string Name = string.Empty;
            private DateTime Time;

            public TestHistoryItem(int id, string name, DateTime time)
            {
                ID = id;
                Name = name;
                Time = time;
            }

            public override string ToString()
            {
                return string.Format("[{0}], ID: {1}, Name: {2}", Time, ID, Name);
            }
        }


        /// <summary>
        /// The fields are readonly, so changing one field means assigning a whole new value through
        /// CurrentScopeInfo.
        /// </summary>
        public struct CurrentScopeInfoStrings
        {
            public readonly string InfiniiumSwVersion;
            public readonly string ModelNumber;
            public readonly string SerialNumber;
            public CurrentScopeInfoStrings(string infiniiumSwVersion, string modelNumber, string serialNumber)
            {
                InfiniiumSwVersion = infiniiumSwVersion;
                ModelNumber = modelNumber;
                SerialNumber = serialNumber;
            }
        }

        private CurrentScopeInfoStrings mCurrentScopeInfoStrings;

        #endregion

        public Config()
        {
            mSettings = Settings.GetInstance();
            InitializeProjectVariables();
        }

        /// <summary>
        /// Initialize all pristine project's variables here.
        /// </summary>
        public void InitializeProjectVariables()
        {
            // Every construction resets these keys to sentinel values, overwriting whatever the
            // settings store held. Each successful write raises ConfigChanged, though no handler
            // can be subscribed yet while the constructor runs.
            SetVariable("LastConnectionType", "UNINITIALIZED");
            SetVariable("LastConnection", "UNINITIALIZED");
            SetVariable("ConnectionType", "UNKNOWN");

            SetVariable("LastProbeType", "UNINITIALIZED");
            SetVariable("LastProbePoint", "UNINITIALIZED");
            SetVariable("ProbeType", "UNKNOWN");

            SetVariable("LinkTestLoad", "LOAD1");
        }
        public string IdnString
        {
            get { return GetVariable(IdnStringSetting); }
            set { SetVariable(IdnStringSetting, value); }
        }

        public string OptString
        {
            get { return GetVariable(OptStringSetting); }
            set { SetVariable(OptStringSetting, value); }
        }

        /// <summary>
        /// Held only in this instance's memory, unlike the string properties, which read and write
        /// through the settings store.
        /// </summary>
        public CurrentScopeInfoStrings CurrentScopeInfo
        {
            get { return mCurrentScopeInfoStrings; }
            set { mCurrentScopeInfoStrings = value; }
        }

        public string InfiniiumSWVersion
        {
            get { return GetVariable(SWVersion); }
            set { SetVariable(SWVersion, value);  }
        }
        public string ModelNumber
        {
            get { return GetVariable(ModelNumberSetting); }
            set
            {
                SetVariable(ModelNumberSetting, value);                
            }
        }

        public string SerialNumber
        {
            get { return GetVariable(SerialNumberSetting); }
            set
            {
                SetVariable(SerialNumberSetting, value);
            }
        }

        public string LongAppName
        {
            get { return GetVariable(LongAppNameSetting); }
            set { SetVariable(LongAppNameSetting, value); }
        }

        public string TestHistory
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Keeps RecentTests at no more than MaxQueue entries, shared by all instances. With
        /// MaxQueue 500, the 501st call drops the oldest entry first. Only one entry is dropped per
        /// call, so lowering MaxQueue below the current count keeps the queue at its current size
        /// rather than shrinking it.
        /// </summary>
        public void AddTestHistory(Test t)
        {
            if (RecentTests.Count >= MaxQueue)
                RecentTests.Dequeue();
            RecentTests.Enqueue(new TestHistoryItem(t.Header.ID, t.Header.Name, DateTime.Now));
        }

        public string AppVersion
        {
            get { return GetVariable(AppVersionSetting); }
            set { SetVariable(AppVersionSetting, value); }
        }

        #region Change Testing Helpers...

        public event EventHandler ConfigChanged;
        public void Changed()
        {
            if (ConfigChanged != null)
                ConfigChanged(this, new EventArgs());
        }

        #endregion
        
        public bool SetVariable(string var, string Value)
        {
            return SetVariable(var, Value, false);
        }

        /// <summary>
        /// force is passed straight through to SetSetting and only applies when the value differs
        /// or is empty.
        /// </summary>
        public bool SetVariable(string var, string Value, bool force)
        {
            bool retVal = true;

            // Every key is stored under a "_cfg_" prefix, checked case-insensitively so it is
            // never doubled. "ModelNumber" becomes "_cfg_ModelNumber", while "_CFG_ModelNumber" is
            // kept as written.
            if (!var.ToLower().StartsWith("_cfg_"))
                var = "_cfg_" + var;

            string setting = mSettings.GetSetting(var);
            // The write is skipped when the stored value already equals Value, so ConfigChanged
            // fires only on real changes. An empty Value is always written, even over an empty
            // setting. When nothing is written the method returns true.
            if (setting != Value || Value == "")
            {
                retVal = Settings.GetInstance().SetSetting(var, Value, force);
                if (retVal == true)
                    Changed();
            }
            return retVal;
        }

        public void SaveVariables(string filename)
        {
        }

        public void LoadVariables(string filename)
        {
        }

        /// <summary>
        /// Uses the same key prefixing as SetVariable, so callers may pass names with or without
        /// "_cfg_".
        /// </summary>
        public bool VariableExists(string var)
        {
            if (!var.ToLower().StartsWith("_cfg_"))
                var = "_cfg_" + var;

            return mSettings.SettingExists(var);
        }

        /// <summary>
        /// Result is left untouched when the setting is empty, so the caller's initial value acts
        /// as the default. Only the exact text "0.0" reads as false; any other non-empty text,
        /// including "0" or "False", reads as true.
        /// </summary>
        public void GetVariable(string var, ref bool Result)
        {
            string val = GetVariable(var);
            if (val != "")
            {
                if (val == "0.0")
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
            }
        }

        public string GetVariable(string var)
        {
            if (!var.ToLower().StartsWith("_cfg_"))
                var = "_cfg_" + var;

            return mSettings.GetSetting(var);
        }

        /// <summary>
        /// All callers share the one instance created at type initialization. Any instance built
        /// with the public constructor resets the project variables again.
        /// </summary>
        public static Config GetInstance()
        {
            return mInst;
        }
    }


    /// <summary>
    /// Passed to Validating handlers; the combo reads NewValue and ErrorMessage back only when a
    /// handler sets Handled.
    /// </summary>
    public class ControlValidationInfo
    {
        public ControlValidationInfo(string entryValue)
        {
            this.EntryValue = entryValue;
        }


        /// <summary>
        /// [READONLY] the value entered by the user
        /// </summary> 
        public string EntryValue;


        /// <summary>
        /// Returns a value indicating if the 
        /// entered value has been changed.
        /// </summary>
        public bool ValueChanged
        {
            // Any non-null NewValue, even an empty string, counts as a change.
            get { return this.NewValue != null; }
        }

        public bool HasError
        {
            // Any non-null ErrorMessage, even an empty string, counts as an error.
            get { return this.ErrorMessage != null; }
        }

        public bool Success = true;

        /// <summary>
        /// Indicates the value the control should
        /// modify itself to have, e.g. a list Choice
        /// will be changed from eg. Enumerates 2ms to
        /// UptoValue 800
        /// </summary>
        public string NewValue;

        public string ErrorMessage;

    }

    /// <summary>
    /// Serialized with XmlSerializer: Type becomes an attribute, while Header and Rows become
    /// nested "Column" and "Row" elements.
    /// </summary>
    public class TrialSummaryTable
    {
        #region Data Members

        [XmlAttribute("Type")]
        public SummaryTableType Type;

        public string Name;

        [XmlArray("Header")]
        [XmlArrayItem("Column", typeof(Column))]
        public List<Column> Header = new List<Column>();

        [XmlArray("Rows")]
        [XmlArrayItem("Row", typeof(Row))]
        public List<Row> Rows = new List<Row>();

        #endregion

        #region Inner Classes

        public class Column
        {
    
            /// <summary>
            /// XmlSerializer needs this parameterless constructor.
            /// </summary>
            public Column() { }
            public string Name;
            public enum TableMarkupType { NONE, FAIL, PASS, WARNING, EMPHASIZE };
            [XmlAttribute("MarkupType")]
            public TableMarkupType MarkupType;
            private bool mComputeSummaryStats;
            /// <summary>
            /// Get-only with a private backing field, so XmlSerializer writes nothing for it and a
            /// deserialized Column always reads false.
            /// </summary>
            public bool ComputeSummaryStats
            {
                get { return mComputeSummaryStats; }
            }


            public Column(string name)
            {
                this.Name = name;
            }

            public Column(string name, bool ComputeSummaryStats)
            {
                this.Name = name;
                mComputeSummaryStats = ComputeSummaryStats;
            }

        }

        public class Row
        {
            public enum TableRowType { SUMMARY_ROW, HEADER_ROW, DATA_ROW }
            [XmlArrayItem("Column", typeof(Column))]
            [XmlArray("Columns")]
            public List<Column> Columns = new List<Column>();
            [XmlAttribute("Type")]
            public TableRowType Type = TableRowType.DATA_ROW;

            private string mName = string.Empty;

            public Row() { }
            /// <summary>
            /// Get-only, so the row label is not serialized; stat rows still carry it in their
            /// first cell.
            /// </summary>
            public string Name
            {
                get { return mName; }
            }

            public Row(string s)
            {
                mName = s;
            }

        }

        public enum SummaryTableType { TRIAL_SUMMARY, IMAGE_SUMMARY };

        #endregion

        #region Static Utilities


        /// <summary>
        /// Returns an empty list when the image view filter is off. Each row holds the trial name
        /// with its caption, then the image file.
        /// </summary>
        public static IEnumerable<TrialSummaryTable> CreateTrialImageSummaryTables(ReportedTest reportedTest)
        {
            // The image summary view is filtered by the image summary filter:
            if (!ComplianceReporter.ViewFilterShowImages)
                return new List<TrialSummaryTable>();

            TrialSummaryTable table = new TrialSummaryTable();
            table.Name = reportedTest.TestDescription.TestName;

            List<TrialSummaryTable> tables = new List<TrialSummaryTable>();

            // Associate each image name with its table to create for quick access:
            Hashtable imageNamesToTables = new Hashtable();

            // Create a table for each unique image description encountered:
            IEnumerable<ReportedTestTrial> displayTrials = reportedTest.ReportedTestTrials.GetStoredTrialResults(ComplianceReporter.ViewFilterWorstNTrials);
            // displayTrials is enumerated twice and must yield the same trials on both passes.
            // Items whose description was not seen in the first pass are dropped by the null check
            // in the second.
            foreach (ReportedTestTrial trial in displayTrials)
            {
                foreach (ReportedTestTrialItem item in trial.ReportedTestTrialImageItems)
                {
                    // Hashtable rejects a null key, so a null ReportImageDescription throws here.
                    // Tables come out in first-seen order, one per distinct description.
                    if (!imageNamesToTables.Contains(item.ReportImageDescription))
                    {
                        TrialSummaryTable imageTable = null;

                        // add table
                        imageTable = new TrialSummaryTable();
                        imageTable.Name = item.ReportImageDescription;

                        // add column
                        imageTable.Header.Add(new Column(item.ReportImageDescription));

                        // set table type
                        imageTable.Type = SummaryTableType.IMAGE_SUMMARY;

                        // associate image description to table and add to list
                        // (using image description because the tables will eventually have column names with the image name):
                        imageNamesToTables.Add(item.ReportImageDescription, imageTable);
                        tables.Add(imageTable);
                    }
                }
            }

            // Fill the images for each table/image-description:
            foreach (ReportedTestTrial trial in displayTrials)
            {
                foreach (ReportedTestTrialItem item in trial.ReportedTestTrialImageItems)
                {
                    TrialSummaryTable t = imageNamesToTables[item.ReportImageDescription] as TrialSummaryTable;
                    if (t != null)
                    {
                        // add row
                        Row r = new Row();

                        // populate columns
                        r.Columns.Add(new Column(trial.TrialName + ": " + Evaluator.Instance.SubstituteVars(item.ImageCaption)));
                        r.Columns.Add(new Column(item.ImageFile));

                        // add row to table
                        t.Rows.Add(r);
                    }
                }
            }

            return tables;
        }


        /// <summary>
        /// Header order is ".", "Result", "Actual Value", "Margin", then one column per distinct
        /// ResultStat name, then one per distinct non-statistic descriptor of the worst trial.
        /// Trial rows fill cells in the same order.
        /// </summary>
        public static TrialSummaryTable CreateTrialSummaryTable(ReportedTest reportedTest)
        {
            // Create the table:
            TrialSummaryTable table = new TrialSummaryTable();
            table.Name = reportedTest.TestDescription.TestName; 

                        
            // This another instance where we need some generalized way 
            // to filter the data for publishing.
            // The list is constructed with "OverallResult" first and
            // MarginStats second.


            // Populate trial summary table columns with 
            // names employed by the Pass/Fail Report::
            //
            // NOTE: This is an unfortunate place to have this knowledge
            // embedded.  What we really need is some way to filter and
            // parse the data from the structure.           
            //

            // Use a list to keep track of added names
            List<string> names = new List<string>();

            // Add persistent summary columns headings:
            table.Header.Add(new Column(".", false));
            // ComputeSummaryStats is false for "." and "Result" and true for the numeric columns.
            table.Header.Add(new Column("Result", false));
            table.Header.Add(new Column("Actual Value", true));
            table.Header.Add(new Column("Margin", true));

            // Add recurrent summary columns headings:

            //  1. from the result descriptors:

            // Add the items to the columns that changed:
            // As determined from the UserOutput
            foreach (ResultStat rs in reportedTest.ReportedTestTrials.ResultsStatList)
            {
                // Check that name isn't a duplicate before adding:
                if (!names.Contains(rs.NameWithUnits))
                {
                    // Duplicate NameWithUnits values share a single header column.
                    table.Header.Add(new Column(rs.NameWithUnits, true));
                    names.Add(rs.NameWithUnits);
                }
            }

            //  2. for non-numeric summary descriptors:
            if (reportedTest.TrialSummary.NumTrials > 0)
            {
                // Non-statistic headers come from the worst trial only; descriptors present only
                // in other trials get no header.
                ReportedTestTrial trial = reportedTest.ReportedTestTrials.GetWorstStoredTrialResult();

                if (trial != null)
                {
                    // Only need to add the header once, so examine the worst trial:
                    foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
                    {
                        if (item.IsSummaryNonStatisticReference)
                        {
                            // Check that name isn't a duplicate before adding:
                            if (!names.Contains(item.SummaryActualDescriptor))
                            {
                                table.Header.Add(new Column(item.SummaryActualDescriptor, false));
                                names.Add(item.SummaryActualDescriptor);
                            }
                        }
                    }
                }
            }
            // Populate trial summary table rows:

            // Loop for each test trial:
            List<Row> rows = new List<Row>();
            // The worst trial is matched by reference below, so GetStoredTrialResults must return
            // the same objects for the " (Worst)" tag to appear.
            ReportedTestTrial firstFailTrial = reportedTest.ReportedTestTrials.GetWorstStoredTrialResult();
            IEnumerable<ReportedTestTrial> displayTrials = reportedTest.ReportedTestTrials.GetStoredTrialResults(ComplianceReporter.ViewFilterWorstNTrials);
            foreach (ReportedTestTrial trial in displayTrials)
            {
                // Create a row for this test trial:
                Row row = new Row();

                // Populate trial summary table columns 
                // as in the Pass/Fail Report with the rule
                // for markup to highlight rule violations:
                bool isFirstFailTrial = object.ReferenceEquals(firstFailTrial, trial);

                // identifier for test making up this row
                row.Columns.Add(new Column(string.Format("{0}{1}",
                    trial.TrialName,
                    isFirstFailTrial ? " (Worst)" : "")));

                // trial result
                row.Columns.Add(new Column(trial.SummaryPassed ? "PASS" : "FAIL"));

                // actual value
                row.Columns.Add(new Column(trial.SummaryActualValue));

                // margin as percentage string
                Column column = new Column(trial.SummaryMarginAsPercentString);
                // WARN maps to WARNING; PASS and any other status keep the default NONE markup.
                switch (trial.SummaryMarginStatus)
                {
                    case ReportedTestTrialComplianceItem.eMarginStatus.FAIL:
                        column.MarkupType = Column.TableMarkupType.FAIL;
                        break;
                    case ReportedTestTrialComplianceItem.eMarginStatus.WARN:
                        column.MarkupType = Column.TableMarkupType.WARNING;
                        break;
                    case ReportedTestTrialComplianceItem.eMarginStatus.PASS:
                        break;
                }
                row.Columns.Add(column);

                //  1. from the result descriptors:
                foreach (ReportedTestTrialItem resultItem in trial.ReportedTestTrialItems)
                {
                    if (resultItem.IsSummaryStatisticReference)
                    {
                        row.Columns.Add(new Column(resultItem.ActualValue));
                    }
                }
                //  2. for non-numeric summary descriptors:
                foreach (ReportedTestTrialItem descriptorItem in trial.ReportedTestTrialItems)
                {
                    if (descriptorItem.IsSummaryNonStatisticReference)
                    {
                        row.Columns.Add(new Column(descriptorItem.ActualValue));
                    }
                }

                // Add row to collection:
                rows.Add(row);
            }

            // Now create stat-based rows:

            // list of stats:
            List<ResultStat> stats = new List<ResultStat>(reportedTest.ReportedTestTrials.ResultsStatList);
            // Inserting MarginStats and then ActualValueStats at index 0 leaves ActualValueStats
            // first, matching the header order. With ResultsStatList [A, B] the list becomes
            // [ActualValueStats, MarginStats, A, B], and the Avg row reads "Avg", "", actual avg,
            // margin avg, A avg, B avg.
            stats.Insert(0, reportedTest.ReportedTestTrials.MarginStats);
            stats.Insert(0, reportedTest.ReportedTestTrials.ActualValueStats);

            // create rows:
            Row aveStatRow = new Row("Avg");
            Row stdStatRow = new Row("StdDev");
            Row rangeStatRow = new Row("Range");
            Row minStatRow = new Row("Min");
            Row maxStatRow = new Row("Max");
            Row sumStatRow = new Row("Sum");

            // add rows to a collection:
            List<Row> statRows = new List<Row>();
            statRows.Add(aveStatRow);
            statRows.Add(stdStatRow);
            statRows.Add(rangeStatRow);
            statRows.Add(minStatRow);
            statRows.Add(maxStatRow);
            statRows.Add(sumStatRow);
            
            // init stat rows with formatted stat values:
            foreach (Row statRow in statRows)
            {
                // Marked as SUMMARY_ROW so they can be told apart from trial rows; they are added
                // to the table ahead of the trial rows.
                statRow.Type = Row.TableRowType.SUMMARY_ROW;
                // The label and the blank cell sit under the "." and "Result" headers, so stat
                // values start under "Actual Value".
                statRow.Columns.Add(new Column(statRow.Name));
                statRow.Columns.Add(new Column(""));
            }

            foreach (ResultStat stat in stats)
            {
                // add column to averages
                aveStatRow.Columns.Add(new Column(stat.AverageFormatted));

                // add column to std devs
                stdStatRow.Columns.Add(new Column(stat.StdDevFormatted));

                // add column to ranges
                rangeStatRow.Columns.Add(new Column(stat.RangeFormatted));

                // add column to mins
                minStatRow.Columns.Add(new Column(stat.MinFormatted));

                // add column to maxes
                maxStatRow.Columns.Add(new Column(stat.MaxFormatted));

                // add column to sums
                sumStatRow.Columns.Add(new Column(stat.SumFormatted));
            }

            // Add stat rows to table:
            table.Rows.AddRange(statRows);

            // Populate rows:
            table.Rows.AddRange(rows);

            return table;
        }

        #endregion
    }
}
