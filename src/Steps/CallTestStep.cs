using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;




namespace TestStepLib.Steps
{
    public class CallTestStep : TestStep
	{	
        public CallTestStep()
        {
        }
        
        /// <summary>
        /// Called by the Test to actually process the caller's test request
        /// </summary>
        public override bool ImplementPerformStep()
        {
            // Does no work of its own and always reports success.
            bool status = true;


            return status;
        }
	
	}
}
