/*
 * Builds a delimited text table over several runs of this step and then reports it as an aligned
 * table. INITIALIZE_HEADER stores the descriptor, the delimiter and the header row in static
 * fields that every instance shares. ADD_ROW appends rows to that shared text. REPORT splits the
 * text into columns, pads each column to its widest cell, and publishes the result through a
 * ComplianceStep. INITIALIZE_HEADER must run first, because REPORT reads the delimiter it stored.
 */
using System;
using System.Windows.Forms;

namespace TestStepLib.Steps
{
    public class AccumulateResultTableStep : TestStep
    {
        public enum OpType { INITIALIZE_HEADER, ADD_ROW, REPORT };
        public OpType Operation;
        public string ActualDescriptor;
        public string Value;
        public string ColumnDelimiter = ",";
        /// <summary>
        /// Size of the per-column width array in REPORT, so it is the upper bound on columns per
        /// line.
        /// </summary>
        private const int MAX_COLS = 128;

        /// <summary>
        /// Static, so a header set by one step instance is seen by later ADD_ROW and REPORT
        /// instances.
        /// </summary>
        private static string sActualDescriptor = "";
        private static string sColumnDelimiter = "";
        private static string sResults; // Use delimiter between columns, and newlines between rows

        public override bool ImplementPerformStep()
        {
            bool retVal = false;
            try
            {
                string sActualDescriptorLoc = "", sValue = "", sColumnDelimiterLoc = "";

                TranslateParam(ActualDescriptor, ref sActualDescriptorLoc); //allow lvar usage
                TranslateParam(Value, ref sValue); //allow lvar usage
                TranslateParam(ColumnDelimiter, ref sColumnDelimiterLoc); //allow lvar usage

                // Exactly one character is required because REPORT splits on the first character
                // only; an empty or multi-character delimiter fails the step.
                if (sColumnDelimiterLoc.Length != 1)
                    throw new Exception("Invalid Delimiter: " + sColumnDelimiterLoc);

                switch (Operation)
                {
                    case OpType.INITIALIZE_HEADER:
                        sActualDescriptor = sActualDescriptorLoc;
                        sColumnDelimiter = sColumnDelimiterLoc;
                        // Assigning rather than appending discards any table left from an earlier
                        // sequence.
                        sResults = sValue + "\n"; //append newline to header
                        break;
                    case OpType.ADD_ROW:
                        sResults += sValue  + "\n"; //Add newline to resulting DVMs
                        break;
                    case OpType.REPORT:
                        {
                            // Create ComplianceStep as a way to insert the statement
                            //  into the window.
                            ComplianceStep cs = new ComplianceStep();
                            cs.ActualDescriptor = sActualDescriptor;
                            cs.code = true;
                            string ret = "";
                            // If INITIALIZE_HEADER never ran, the stored delimiter is empty, so
                            // this indexing throws and the step returns false.
                            char[] spliton = {sColumnDelimiter[0]};
                            char[] splitlines = {'\n'}; //split on newlines
                            // Every row ends with a newline, so the last element is an empty line.
                            string[] lines = sResults.Split(splitlines);
                            int[] maxColWidths = new int[MAX_COLS]; // Can't be more than constant MAX_COLS columns
                            // First pass finds the widest cell per column; for rows "a,bbb" and
                            // "cc,d" the widths are 2 and 3.
                            foreach(string line in lines)
                            {
                                string[] strArray = line.Split(spliton);
                                for (int i=0; i < strArray.Length; i++)
                                {
                                    if (strArray[i].Length > maxColWidths[i])
                                        maxColWidths[i] = strArray[i].Length;
                                }
                            }
                            foreach(string line in lines)
                            {
                                string[] strArray = line.Split(spliton);
                                // Pack with spaces so output is formatted into tables
                                for (int i = 0; i < strArray.Length; i++)
                                {
                                    // The extra two spaces stand in for the delimiter, so "a"
                                    // becomes "a   " and "bbb" becomes "bbb  ".
                                    ret += strArray[i].PadRight(maxColWidths[i] + 2); // account for delimiter
                                }
                                ret += "\n";
                            }
                            cs.ActualText = ret;
                            FireNewResult(this, new TestStep.ReportResultArgs(this.mTest, cs, true));
                        }
                        break;
                    default:
                        throw new Exception("Action type not supported: " + ActualDescriptor);
                }
                // Reached only if nothing threw; any exception is logged by AppDebug and the
                // method returns false.
                retVal = true;
            }
            catch (Exception ex)
            {
                AppDebug.DoException(ex, "Error (AccumulateResultTableStep): ");
            }

            return retVal;
        }
    }
}
