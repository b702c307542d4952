/*
 * Holds one serializable test, made of its header and its steps, and links those steps to the
 * program running them. Reset hands each step this test and its evaluator and rewinds the step
 * list, readying a new run. Steps report through the Fire and Forward methods, which pass events
 * on to any subscribed handler and do nothing when none is attached. A cancel flag, set directly
 * or through a confirmation handler, is checked by the running step. The pass/fail state and the
 * trial count sit alongside it, and SyncToResult can set them from a loaded report.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.Serialization;
using TestStepLib.Steps;

namespace TestStepLib
{
   /// <summary>
   /// One test of a test list: its header and its steps. The program that runs the test walks
   /// StepList and handles the events the steps raise through the test (results, images,
   /// status, user confirmation, connection prompts, existing results, wizard form).
   /// </summary>
   public class Test
   {
      public enum TestState { UNTESTED, PASS, FAIL }

      public class TestHeader
      {
         public int ID;
         public string Name;
         public string Tag;
      }

      public class UserCancelledTestException : Exception
      {
         public Test Test;
         public UserCancelledTestException(Test test, string msg) : base(msg)
         {
            Test = test;
         }
      }

      public class AbortTestException : Exception
      {
         public Test Test;
         public AbortTestException(Test test, string msg) : base(msg)
         {
            Test = test;
         }
      }

      public class UserConfirmationEventArgs : EventArgs
      {
         public bool AllowNextButton;
         /// <summary>Set by the handler when the user cancels the test.</summary>
         public bool Cancel = false;
         public UserConfirmationEventArgs(bool allowNextButton)
         {
            AllowNextButton = allowNextButton;
         }
      }
      public delegate void UserConfirmationHandler(object sender, UserConfirmationEventArgs e);

      public TestHeader Header = new TestHeader();
      /// <summary>True when the test must run again even though it has results.</summary>
      public bool NeedsRetest = false;
      [XmlArray("Steps"), XmlArrayItem("Step", typeof(TestStep))]
      public ArrayList Steps = new ArrayList();

      /// <summary>
      /// Built lazily from Steps by the StepList property. XmlSerializer skips private fields, so
      /// this is never saved.
      /// </summary>
      private StepList mStepList;
      /// <summary>
      /// Stays null unless assigned, in which case the Evaluator property falls back to the shared
      /// Evaluator.Instance.
      /// </summary>
      private Evaluator mEvaluator;
      private TestState mState = TestState.UNTESTED;
      /// <summary>
      /// Set only by CancelTest, directly or through FireNeedUserConfirmation, and cleared only by
      /// Reset.
      /// </summary>
      private bool mCancelled = false;
      private bool mInMultiTrial = false;
      private int mCurrentTrialNum = 0;

      public event TestStep.ReportResultHandler NewResult;
      public event TestStep.ReportImageHandler NewImage;
      public event TestStep.StatusHandler StatusChanged;
      public event UserConfirmationHandler NeedUserConfirmation;
      public event TestStep.VerifyConnectionHandler VerifyConnection;
      public event TestStep.GetExistingResultHandler ExistingResult;
      public event TestStep.GetWizardFormHandler WizardForm;

      [XmlIgnore]
      public StepList StepList
      {
         get
         {
            // Created on first access from the Steps list, so Steps must already be filled, for
            // example by deserialization. Assigning a new list to Steps afterwards is not picked
            // up, because this field is never rebuilt.
            if (mStepList == null)
               mStepList = new StepList(Steps);
            return mStepList;
         }
      }

      [XmlIgnore]
      public Evaluator Evaluator
      {
         get { return mEvaluator != null ? mEvaluator : Evaluator.Instance; }
         set { mEvaluator = value; }
      }

      [XmlIgnore]
      public TestState State
      {
         get { return mState; }
         set { mState = value; }
      }

      [XmlIgnore]
      public bool InMultiTrial
      {
         get { return mInMultiTrial; }
         set { mInMultiTrial = value; }
      }

      /// <summary>Number of trials of this test already finished.</summary>
      [XmlIgnore]
      public int CurrentTrialNum
      {
         get { return mCurrentTrialNum; }
         set { mCurrentTrialNum = value; }
      }

      public void ResetMultiTrial()
      {
         mInMultiTrial = false;
         mCurrentTrialNum = 0;
      }

      /// <summary>
      /// Readies the steps for a new run of the test; resetState also forgets its state and trials.
      /// </summary>
      public void Reset(bool resetState)
      {
         mCancelled = false;
         // Each step is linked to this test and its evaluator before the list is rewound.
         foreach (TestStep step in Steps)
            step.SetObjRefs(Evaluator, this);
         StepList.Reset();
         // Without resetState, the pass/fail state and the finished trial count carry over into
         // the new run.
         if (resetState)
         {
            mState = TestState.UNTESTED;
            ResetMultiTrial();
         }
      }

      public bool IsCancelled()
      {
         return mCancelled;
      }

      /// <summary>
      /// Marks the test cancelled: the running step throws UserCancelledTestException when it checks.
      /// </summary>
      public void CancelTest()
      {
         mCancelled = true;
      }

      public ComplianceStep GetLastComplianceStep()
      {
         return mGetLastComplianceStep(Steps);
      }

      private static ComplianceStep mGetLastComplianceStep(ArrayList steps)
      {
         ComplianceStep last = null;
         // Depth-first walk in list order where a later find overwrites an earlier one, so the
         // last compliance step in document order wins. For [A, container{B}], where A and B are
         // compliance steps, B is returned. A container holding none returns null and keeps the
         // earlier find. An XmlTestStep's AllSteps is empty until its substeps are computed.
         foreach (TestStep step in steps)
         {
            ComplianceStep found = step is TestStepContainer
               ? mGetLastComplianceStep(((TestStepContainer)step).AllSteps)
               : step as ComplianceStep;
            if (found != null)
               last = found;
         }
         return last;
      }

      /// <summary>
      /// Takes the state and the trial count of a result loaded from a report.
      /// </summary>
      public void SyncToResult(ReportedTest result)
      {
         // A report with 0 trials makes the test UNTESTED; otherwise the summary's Pass flag
         // decides. For example, 3 trials with Pass false give FAIL and a trial count of 3.
         mCurrentTrialNum = (int)result.TrialSummary.NumTrials;
         if (mCurrentTrialNum == 0)
            mState = TestState.UNTESTED;
         else
            mState = result.TrialSummary.Pass ? TestState.PASS : TestState.FAIL;
      }

      public ReportedTest GetExistingResult()
      {
         TestStep.GetExistingResultEventArgs args = new TestStep.GetExistingResultEventArgs();
         // With no handler attached, the args come back untouched, so the result is whatever a new
         // GetExistingResultEventArgs holds.
         if (ExistingResult != null)
            ExistingResult(this, args);
         return args.Result;
      }

      public Form GetWizardForm()
      {
         TestStep.GetWizardFormArgs args = new TestStep.GetWizardFormArgs();
         // As with existing results, an unhandled request returns the args' initial WizardForm
         // value.
         if (WizardForm != null)
            WizardForm(this, args);
         return args.WizardForm;
      }

      public void FireNewResult(object sender, TestStep.ReportResultArgs e)
      {
         if (NewResult != null)
            NewResult(sender, e);
      }

      public void ForwardReportNewImage(object sender, TestStep.ReportImageArgs e)
      {
         if (NewImage != null)
            NewImage(sender, e);
      }

      public void ForwardStatusChange(object sender, TestStep.StatusEventArgs e)
      {
         if (StatusChanged != null)
            StatusChanged(sender, e);
      }

      public void FireStatusChanged(TestStep step, string title, string status, string instructions, bool crunching)
      {
         // The step is both the sender and the subject of the status event.
         ForwardStatusChange(step, new TestStep.StatusEventArgs(step, title, status, instructions, crunching));
      }

      public void FireNeedUserConfirmation(object sender, UserConfirmationEventArgs e)
      {
         if (NeedUserConfirmation != null)
            NeedUserConfirmation(sender, e);
         // Cancel starts false and only a handler can set it, so with no handler attached the test
         // keeps running.
         if (e.Cancel)
            CancelTest();
      }

      public void ForwardVerifyConnection(object sender, TestStep.VerifyConnectionEventArgs e)
      {
         if (VerifyConnection != null)
            VerifyConnection(sender, e);
      }

      public override string ToString()
      {
         return Header.Name;
      }
   }
}
