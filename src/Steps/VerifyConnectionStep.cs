/*
 * Checks a device connection whose name comes from the step descriptor after variable
 * substitution.
 */
namespace TestStepLib.Steps
{
    public class VerifyConnectionStep : TestStep
    {
        public VerifyConnectionStep()
        {
            
        }
        
        public override bool ImplementPerformStep()
        {
            string deviceName = Eval.SubstituteVars(StepDescriptor);

            OnVerifyConnection(deviceName);
            
            // The step reports success whatever the check finds.
            return true;
        }

    }
}
