using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using AgtAppUtilClass;



namespace TestStepLib.Steps
{
    /// <summary>
    /// A SetConfig step is used to set or change a persistent eval Variable.
    /// Open and Close tags combine to be an Assignment operation.
    /// </summary>
    public class SetConfigStep : TestStep 
    {
        /// <summary>
        /// Accepts "name = value": the name is letters, digits and underscores, and the value is
        /// the rest of the line, possibly empty. "Gain = 2" gives Gain and "2".
        /// </summary>
        Regex reAssignment = new Regex(@"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$", RegexOptions.Compiled);

       public SetConfigStep( )
       {
       }

        public override bool ImplementPerformStep()
        {
            bool status = false;

            try
            {
                // The whole descriptor is substituted before matching, and the value is
                // substituted again below, so a value that expands to another variable reference
                // is resolved once more.
                string step = Eval.SubstituteVars(StepDescriptor);
                Match m = reAssignment.Match(step);

                if (!m.Success)
                    throw new System.Exception("invalid SetVariable expression\n");

                // extract the Variable name to be assigned
                String tVariableName = m.Groups[1].Value;

                //extract the value to be assigned to the Variable name
                //perform variable substitutions and eval's on the RHS.
                String tVariableValue = Eval.SubstituteVars(m.Groups[2].Value);

                // test to see if this is a 'magic' string, and execute the config accordingly   
                Config.GetInstance().SetVariable(tVariableName, tVariableValue);


                status = true;
            }
            catch (Exception ex)
            {
                // Errors are reported and the step returns false instead of throwing.
                AppDebug.DoException(ex, "Error Setting Configuration");
            }

            return status;
        }
    }
}
