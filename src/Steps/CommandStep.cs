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
    /// A SCOPE Command step can send a SCPI command or a SCPI ? Query to the scope.  This step does not
    /// attempt to parse out the scope responses.  In the case of IDN? or NVRAM string? it can be useful
    /// to place a subsequent conditional step to parse the result, but this is currently not supported
    /// </summary>
    public class CommandStep : TestStep
    {
        /// <summary>
        /// When set, errors from a plain command are not checked, and the instrument error queue is
        /// cleared after sending.
        /// </summary>
        [XmlAttribute("ignoreerror")]
        public bool IgnoreError;

		[XmlAttribute("device")]
		public string Device = null;

        [XmlAttribute("timeout")]
        public long Timeout = 20000L;

		[XmlAttribute("tracelabel")]
		public string TraceLabel;
	
        /// <summary>
        /// Created once in the constructor, so the same delegate instance is passed to every
        /// CheckOutput call.
        /// </summary>
        private Sicl.ErrorCallback mErrorCallback;

        public CommandStep()
        {
            //retrieve the error message and store it in the Eval Variable
            //for the duration of the test run.
            mErrorCallback = new Sicl.ErrorCallback( SetLastSiclErr );
       }

       /// <summary>
       /// Handles the Sicl Error Callback, for instrument timeout and SICL Communitaion errors
       /// and store them in an 'Eval' Test Variable for later expression evalution.
       /// </summary>
       private void SetLastSiclErr(int err, string msg)
       {
         
            // typical msg returned by callback:
            // "64: End or identifier matched\n-> Bus error\n\n\nSCPI commands:\n<SCPI command tree>"
            
            // Extract the 'error code'
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex( "^([0-9]+).*\\n",
                                                                                               RegexOptions.None );
            // The message must start with a numeric code and contain a newline, e.g. "64: ...\n";
            // anything else throws. The value stored is the err argument, not the matched digits.
            Match m = r.Match( msg );
            
            if ( !m.Success )
                 throw new System.Exception("Cannot Parse Sicl error string: (" + msg + ")");

            //store the error code into a test-level eval variable, "LastSiclErr"
            Eval.SetVar( "LastSiclErr", err );
       }		
	

        public override bool ImplementPerformStep()
        {
            return DoScopeCmd( StepDescriptor );
        }


        public bool DoScopeCmd(string Cmd)
        {
            bool status = false;
            string cmdToSend = String.Empty;

            try
            {
                // get the SICL or VISA descriptor handle
                AgtAppUtilClass.Sicl scope = TestStepLib.IOManager.I.GetConnection(Device);

                scope.Timeout = this.Timeout;

                //Perform the Observer call

                if (Cmd.ToUpper().IndexOf(":DIG") != -1)
                {
                    // Matched case-insensitively anywhere in the raw command, before variable
                    // substitution.
                    FireStatusChanged("Attempting Scope Acquisition.  Please Wait...",
                                       "Acquiring Data...",
                                       mStatusInfo  );
                }

                else if (Cmd.ToUpper().IndexOf(":MTES:ALIGN") != -1)
                {
                    FireStatusChanged("Attempting Mask Align.  Please Wait...",
                                       "Aligning Mask...",
                                       mStatusInfo  );
                }

                // replace any variables inside the command string
                cmdToSend = Eval.SubstituteVars(Cmd);

                // have to assume that all scpi command with ? are queries
                if (cmdToSend.IndexOf("?") != -1)
                {
                   // The response is only traced; it is neither parsed nor stored.
                   string response = scope.Query( cmdToSend, this.TraceLabel );
                   
                   AppDebug.Trace("Query Returned: " + response , false);
                }

                // Ignore the 'last_sicl_err' outputs of a command
                else if (IgnoreError)
                {
                    // Plain commands get a trailing newline; queries are passed unchanged.
                    scope.Output(cmdToSend + "\n", this.TraceLabel );
                }

                // process the command normally, looking for any error outputs
                else
                {
                    scope.CheckOutput( cmdToSend +"\n", this.mErrorCallback, this.TraceLabel);
                }

                // This also runs after a query when IgnoreError is set.
                if (IgnoreError)
                    scope.ClearErrorQueue();

                AppDebug.Trace("Sent Command: " + cmdToSend);
               
                // we made it this far- so the command was sucessful
                status = true;

            }
            catch (Sicl.SiclIOTimeoutException ex)
            {
                // Exceptions are reported and swallowed, so a failed command makes the step return
                // false rather than throw.
                AppDebug.DoException(ex, "Error Sending Command to Scope (Cmd=" + cmdToSend + ")");
            }
            catch (Exception ex)
            {
                AppDebug.DoException(ex, "Error Performing Action on the scope");
            }

            return status;
        }
    }
}
