/*
 * Repeats the contained steps a number of times given by an expression in RepCount, counting
 * finished passes in Count.
 */
namespace TestStepLib.Steps
{
    public class RepeatStep : TestStepContainer
    {
        private int Count;
        /// <summary>
        ///  May be either an expression or a number or a variable
        /// </summary>
        public string RepCount = "1";

        public RepeatStep()
            : base()
        {
        }

        override public System.Collections.ArrayList AllSteps
        {
            get { return Steps; }
        }
        public override void ComputeSubsteps()
        // overrides TestStep
        {
            base.ComputeSubsteps();

        }
        public override void ResetStep()
        {
            base.ResetStep();
            // Only a full reset clears the pass counter. PartiallyResetStep resets the children
            // but keeps Count, so the loop can go on.
            Count = 0;
        }
        public void PartiallyResetStep()
        {
            base.ResetStep();
        }
        public override void MarkLastStep(ref bool LastStep)
        // overrides TestStep
        {
            Count++;
            // RepCount is evaluated again on every pass. With "3", passes 1 and 2 reset the
            // children and pass 3 completes the container.
            int repCount = Eval.StringToInt(RepCount);
            double percent = Count*1.0/repCount;

            // Progress moves only when it grows by more than 0.1. Starting from 0 with three
            // passes, it goes 0.33, 0.67, 1.0.
            if (percent >PercentComplete+.1)
                PercentComplete = percent;

            if (Count >= repCount)
            {
                base.MarkLastStep(ref LastStep);
            }
            else
            {
                LastStep = false;
                Complete = false;
                PartiallyResetStep();
            }
        }
    }
}
