/*
 * Runs the contained steps again and again for as long as Condition evaluates to exactly 1. The
 * condition is checked before the first pass to choose the active step list, and again after each
 * pass to decide whether to reset the children and continue. The Forward methods re-raise events
 * from child steps as events of this container.
 */
using System;
using System.Collections;
using System.Windows.Forms;
namespace TestStepLib.Steps
{
	public class WhileStep : TestStepContainer
    {
        public string Condition;
        public string DefaultVar;

        public WhileStep()
            : base()
        {
        }

        override public System.Collections.ArrayList AllSteps
        {
            get { return Steps; }
        }
        override public void MarkLastStep(ref bool LastStep)
        // overrides TestStep
        {
            bool bContinue = Eval.Evaluate(Condition) == 1;
            if (bContinue)
            {
                LastStep = false;
                Complete = false;
                // Only the children are reset here. Complete is cleared so the container is
                // scheduled to run again.
                PartiallyResetStep();
            }
            else
            {
                base.MarkLastStep(ref LastStep);
            }
        }
        public void PartiallyResetStep()
        {
            base.ResetStep();
        }
        override public void ComputeSubsteps()
        // overrides TestStep
        {
            bool bContinue = Eval.Evaluate(Condition) == 1;
            bool bCondChanged = true;
            if (bCondChanged)
            {
                // The regenerate flag is set on every call, so the substeps are rebuilt each time.
                mNeedToReGenerateSubsteps = true;

            }
            if (bContinue)
            {
                mActiveStepList = StepList;
            }
            else
            {
                // A null active list means no child runs when the condition fails at the start.
                mActiveStepList = null;
            }
        }
        public void ForwardNeedConfirmation(Object sender, EventArgs e)
        {
            FireNeedUserConfirmation();
        }
        public void ForwardStatusChanged(object sender, TestStep.StatusEventArgs e)
        {
            FireStatusChanged(e.title, e.status, e.instructions);
        }
        public void ForwardNewResult(object sender, ReportResultArgs e)
        {
            FireNewResult(sender, e);
        }
    }
}
