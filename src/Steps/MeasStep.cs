using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Step that queries the scope and assigns the result to a variable.
    /// </summary>
    public class MeasStep : TestStep
    {
        private const double mInvalidValue = 9.99999E+37;

        public int WaitInterval = 1000;
        public bool WaitForValid = false;
        public int MaxAttempts = 0;

        public override bool ImplementPerformStep()
        {
            return DoScopeQuery(StepDescriptor);
        }

        // Assigns returned query to a storage variable
        // e.g. "foo = scope:bar:baz? 23" (same as normal query, but assigns result to variable "foo" for later use)
        public bool DoScopeQuery(string Cmd)
        {
            bool success = false;
            try
            {
                // Splits "name = query". The name allows only letters, digits and underscore, and
                // everything after the first '=' is the query.
                Regex r = new Regex(@"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$", RegexOptions.None);
                Match m = r.Match(Cmd);
                if (!m.Success)
                {
                    throw new Exception("invalid query assignment expression: \n" + Cmd);
                }

                string variable = m.Groups[1].Value;
                string query;
                query = Eval.SubstituteVars(m.Groups[2].Value);

                Sicl io = IOManager.I.GetConnection();

                // this is sometimes needed for scope commands
                // (e.g. when a setup change needs to be followed up on)
                io.Query("*OPC?\n");

                string response = io.Query(query);

                // Read till we have a valid value.
                if (response == null)
                {
                    throw new Exception("timeout issuing query: " + query);
                }
                else if (WaitForValid)
                {
                    int attempts = 1;
                    // A non-numeric response throws here; the catch below logs it and the step
                    // returns false.
                    double d = double.Parse(response, CultureInfo.InvariantCulture);
                    // With MaxAttempts of 1 or less the query is never repeated, so an invalid
                    // first reading is kept. The comparison with mInvalidValue is exact equality.
                    while ((d == mInvalidValue) && (attempts < MaxAttempts))
                    {
                        Thread.Sleep(WaitInterval);
                        d = io.QueryDouble(query);
                        attempts++;
                    }
                    // "R" round-trips, so the parses below get back the same double.
                    response = d.ToString("R", CultureInfo.InvariantCulture);
                }

                AppDebug.Trace(", Assigning " + variable + "= " + query + " (" + double.Parse(response, CultureInfo.InvariantCulture) + ")");
                Eval.SetVar(variable, float.Parse(response, CultureInfo.InvariantCulture));
                success = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");
            }
            return success;
        }
    }
}
