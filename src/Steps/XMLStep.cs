/*
 * Runs a step described by a StepInfo file. The description is loaded once from the application
 * directory and cached; the step then either asks the user to confirm a manual step or hands a
 * command-file step to a new CmdFileStep.
 */
using System;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    public class XmlStep : TestStep
    {
        private bool mAllowNext = true;

        public bool AllowNext
        {
            get { return mAllowNext; }
            set { mAllowNext = value; }
        }

        public StepInfo mStepInfo;

        public XmlStep()
        {}

        public override bool ImplementPerformStep()
        {
            // A missing file throws here with no catch in this method, so the error reaches the
            // caller.
            if (mStepInfo == null)
            {
                string file = Utils.GetFile(Settings.GetInstance().AppDir, StepDescriptor);
                if ((file == null) || (file == "") || (!(System.IO.File.Exists(file))))
                {
                    throw new Exception("File does not exist: " + StepDescriptor);
                }
                mStepInfo = (StepInfo)Utils.GetObjectFromFile(typeof(StepInfo), Settings.GetInstance().AppDir, StepDescriptor);
            }

            FireStatusChanged(mStepInfo.StepTitle, "Perform the required actions.", mStepInfo.StatusInfo);
            if (mStepInfo.Type == StepInfo.StepType.ManualStep)
            {
                FireNeedUserConfirmation(mAllowNext);
            }
            else if (mStepInfo.Type == StepInfo.StepType.CmdFileScope)
            {
                // The nested step shares this step's evaluator and test, and runs the file named
                // in the description.
                CmdFileStep lStep = new CmdFileStep();
                lStep.SetObjRefs(this.Eval, mTest);
                lStep.StepDescriptor = mStepInfo.Filename;
                lStep.PerformStep();
            }
            else
            {
                throw new Exception("This type of step is not supported yet!");
            }
            return true;
        }
    }
}
