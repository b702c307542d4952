/*
 * Pauses the test for the step descriptor's number of milliseconds, then always reports success.
 */
using System;
using System.Threading;

namespace TestStepLib.Steps {
    public class SleepStep : TestStep {
        public SleepStep() {
        }

        public override Boolean ImplementPerformStep() {
            // A descriptor that is not an integer makes Int32.Parse throw, so nothing sleeps.
            Thread.Sleep(Int32.Parse(this.StepDescriptor));
            return true;
        }

    }
}
