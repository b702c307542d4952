using System;
using System.Collections;
using System.Xml.Serialization;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for TestStepContainer.
	/// </summary>
	public abstract class TestStepContainer : TestStep
	{
		private StepList mStepList;

		protected StepList mActiveStepList;  //usually equal to mStepList, but for loop often equal to a temp steplist.
		[XmlArray("Steps"), XmlArrayItem("Step",typeof(TestStep))]
        public ArrayList Steps;   // Used for binding in debug window.

        protected bool mNeedToReGenerateSubsteps = true;
        protected bool mGettingLastSubStep = false;

        public abstract ArrayList AllSteps { get;  }
        
        // OVERRIDES for child namespace propagation
        public override string Namespace
        {
            get
            {
                // The getter reads the field directly; the setter stores through the base, then
                // copies the same value to every step in AllSteps.
                return mNamespace;
            }
            set
            {
                base.Namespace = value;
                foreach(TestStep step in AllSteps)
                {
                    step.Namespace = value;
                }
            }
        }
        public sealed override TestStepLib.Steps.TestStep GetLastSubstep()
        {
            // Since container steps are built on the fly, make sure we have
            // the latest version.
            TestStep t = null;
            // This flag is true only while this call runs, so ComputeSubsteps overrides can tell
            // they are serving GetLastSubstep.
            mGettingLastSubStep = true;
            StepList prevActiveStepList = mActiveStepList;
            this.ComputeSubsteps();
            if (mActiveStepList != prevActiveStepList)
            {
                foreach (TestStep step in this.AllSteps)
                {
                    step.SetObjRefs(this.Evaluator, this.Test);
                }
            }
            // This override of SetObjRefs also passes the refs to every step in AllSteps.
            this.SetObjRefs(this.Evaluator, this.Test);

            // With no active list, the container itself counts as its last substep.
            if (mActiveStepList != null)
                t = mActiveStepList.GetLastSubstep();               
            else
                t = this;
            mGettingLastSubStep = false;
            return t;
        }

        public sealed override void SetObjRefs(Evaluator e, Test t)
        {
            base.SetObjRefs(e, t);

            foreach (TestStep step in this.AllSteps)
            {
                step.SetObjRefs(e, t);
            }
        }

        public TestStepContainer()
		{

		}
    
		public TestStepContainer(ArrayList steps)
		{
			mStepList=new StepList(steps);
		}

		public StepList StepList
		{
			get{return mStepList;}
            set{mStepList = value;}
		}

        /// <summary>
        /// Inheritors should override to generate the sub steps to appear in debugger.
        /// The base class simply points the mActive StepList at the mStepList (not necessarily the right thing for derived classes to do).
        /// </summary>
        virtual public void ComputeSubsteps()
        {
            mActiveStepList = mStepList;
        }

        /// <summary>
        ///  This provides a return that follows the active list.
        /// </summary>
        public override TestStepLib.Steps.TestStep GetCurrentSubstep()
        {
            if (mActiveStepList == null)
                return null;
            else
                return mActiveStepList.GetCurrentSubstep();
        }

        public override TestStepLib.Steps.TestStep CanRetrySubstep()
        {
            // This requires an active list with a current step. A child's retry target takes
            // precedence over this container's AllowRetry.
            TestStep s = mActiveStepList.GetCurrentStep().CanRetrySubstep(); // Ask child.
            if (s != null)
                return s;

            // In this case our criteria for self is basically "to allow retry flag is set".
            if (this.AllowRetry)
            {
                return this;
            }
            else
                return null;
        }


        /// <summary>
        /// Careful here...
        /// </summary>
        public sealed override TestStepLib.Steps.TestStep GetNextSubstep(ref bool LastStep)
        {
            TestStep t = null;

            // Only ResetStep sets this flag, and nothing in this class clears it.
            if (mNeedToReGenerateSubsteps)
            {
                StepList prevActiveStepList = mActiveStepList;
                this.ComputeSubsteps();
                if (mActiveStepList != prevActiveStepList)
                {
                    foreach (TestStep step in this.AllSteps)
                    {
                        step.SetObjRefs(this.Evaluator, this.Test);
                    }
                }
            }

            this.SetObjRefs(this.Evaluator, this.Test);
            
            // With no active list, the container ends at once, returning null with LastStep true.
            if (mActiveStepList == null)
            {
                LastStep = true;
                base.Complete = true;
                t = null;
            }
            else
            {
                TestStep ts = mActiveStepList.GetNextSubstep(ref LastStep);
                if (ts == null)
                {
                    // When the active list is used up, MarkLastStep decides. If it leaves LastStep
                    // false, this method runs again, so an override must change state or it
                    // repeats without end.
                    MarkLastStep(ref LastStep);
                    if (LastStep == false)
                    {
                        // Go to next active step.
                        t = this.GetNextSubstep(ref LastStep);
                    }
                }
                else
                    t = ts;
            }

            return t;
        }

        /// <summary>
        /// Called from base.GetNext to let inheritors
        /// offer something on top of the step list tecniques.
        /// </summary>
        virtual public void MarkLastStep(ref bool LastStep)
        {
            LastStep = true;
            base.Complete = true;
        }
        /// <summary>
        /// Resets the step lists, then calls the base.
        /// </summary>
        override public void ResetStep()
        {
            mNeedToReGenerateSubsteps = true;
            // The parameterless constructor leaves mStepList null, so after XML loading the list
            // is built here from Steps.
            if (mStepList == null)
                mStepList = new StepList(this.Steps);
            
            if(mStepList!=null)
				mStepList.Reset();

			// A separate active list, such as a loop's temporary one, is reset on its own; when it
			// is mStepList, it was already reset above.
			if(mActiveStepList!=null && mActiveStepList!=mStepList)
				mActiveStepList.Reset();
        
            base.ResetStep();
        }

        sealed override public bool ImplementPerformStep()
        {
            // A container is never performed itself; its children are reached through
            // GetNextSubstep.
            throw (new Exception("cannot call performstep on an aggregate"));
        }
        sealed override public StepInfo GetInfo()
        {
            throw (new Exception("cannot call GetInfo on an aggregate"));
        }
        sealed override public void Report()
        {
            throw (new Exception("cannot call Report on an aggregate"));
        }
        sealed override public bool ImplementShouldPerformStep()
        {
            throw (new Exception("cannot call ShouldPerformStep on an aggregate"));
        }
		
	}
}
