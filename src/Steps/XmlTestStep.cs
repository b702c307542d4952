using System;
using System.Collections;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Runs the steps of the test tagged TestTag in the test file Filename (in the config
   /// folder), taken through XmlTestCache, as part of this test (its evaluator and test).
   /// </summary>
   public class XmlTestStep : TestStepContainer
   {
      public string TestTag;
      public string Filename;

      private ArrayList mTestSteps = new ArrayList();

      public XmlTestStep()
         : base()
      {
      }

      override public ArrayList AllSteps
      {
         get { return mTestSteps; }
      }

      override public void ComputeSubsteps()
      // overrides TestStep
      {
         if (mNeedToReGenerateSubsteps)
         {
            string tag = Eval.SubstituteVars(TestTag);
            string file = Eval.SubstituteVars(Filename);
            Test test = XmlTestCache.Instance.GetTest(tag, file);
            if (test == null)
            {
               throw new Exception("test " + tag + " not found in " + file);
            }
            mTestSteps = (test.Steps != null) ? test.Steps : new ArrayList();
            mActiveStepList = new StepList(mTestSteps);
            mActiveStepList.Reset();
            mNeedToReGenerateSubsteps = false;
         }
      }
   }
}
