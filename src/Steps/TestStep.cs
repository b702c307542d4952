/*
 * Abstract base for the step classes: it holds the step's Evaluator and owning Test and turns step
 * events (status, results, images, connection checks, confirmations) into calls on that Test.
 * PerformStep checks for cancellation, marks the step done, runs the subclass's
 * ImplementPerformStep, puts the connection timeout back and checks for cancellation again.
 * Helpers translate string parameters through the Evaluator into strings, bools, ints and doubles,
 * and ReportFieldValue and ReportImageFile wrap values and images in ComplianceStep results. Most
 * members dereference mTest or the Evaluator, so SetObjRefs must run before the step is used. The
 * XmlInclude list lets the serializer read and write the listed derived types through this base
 * type.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using System.Windows.Forms;
using AgtAppUtilClass;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib;
using System.Drawing;
using System.IO;
using TestStepLib.TestPlan;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Summary description for TestStep.
   /// </summary>
   /// 
   [XmlInclude(typeof(RepeatStep))]
   [XmlInclude(typeof(WhileStep))]
   [XmlInclude(typeof(CustomMaskAlignStep))]
   [XmlInclude(typeof(MaskRunUntilStep))]
   [XmlInclude(typeof(RepeatCommandStep))]
   [XmlInclude(typeof(GetMeasStatsStep))]
   [XmlInclude(typeof(ClearErrorsStep))]
   [XmlInclude(typeof(ConditionalStep))]
   [XmlInclude(typeof(AccumulateStatsStep))]
   [XmlInclude(typeof(SetConfigStep))]
   [XmlInclude(typeof(SiclCommandFile))]
   [XmlInclude(typeof(RepeatDelayedMeas))]
   [XmlInclude(typeof(MeasStep))]
   [XmlInclude(typeof(ComplianceStep))]
   [XmlInclude(typeof(CallTestStep))]
   [XmlInclude(typeof(ComputeMaskFailuresStep))]
   [XmlInclude(typeof(CommandStep))]
   [XmlInclude(typeof(CmdFileStep))]
   [XmlInclude(typeof(CommandStep))] 
   [XmlInclude(typeof(XmlTestStep))]
   [XmlInclude(typeof(XmlStep))]
   [XmlInclude(typeof(ComputeStep))]
   [XmlInclude(typeof(ReportMeasStep))]
   [XmlInclude(typeof(RunMaskTestStep))]
   [XmlInclude(typeof(RepeatMeasStep))]
   [XmlInclude(typeof(SleepStep))]
   public abstract class TestStep : IStepReportable, IStep
   {
      /// <summary>
      /// WizardForm starts as null, and a handler may fill it in.
      /// </summary>
      public class GetWizardFormArgs : EventArgs
      {
         public System.Windows.Forms.Form WizardForm = null;
         public GetWizardFormArgs()
         {
         }
      }
      /// <summary>
      /// Result starts as null and stays so unless a handler sets it.
      /// </summary>
      public class GetExistingResultEventArgs : EventArgs
      {
         public ReportedTest Result;
         public GetExistingResultEventArgs()
         {
             Result = null;
         }
      }

      public delegate void ReportResultHandler(object sender, ReportResultArgs e); 
      public delegate void ReportImageHandler(object sender, ReportImageArgs e);
      public delegate void StatusHandler(object sender, StatusEventArgs e);
      public delegate void CancelTestHandler(object sender, CancelTestEventArgs e);
      public delegate void VerifyConnectionHandler(object sender, VerifyConnectionEventArgs e);
      public delegate void GetWizardFormHandler(object sender, GetWizardFormArgs e);
      public delegate void GetExistingResultHandler(object sender, GetExistingResultEventArgs e);

      /// <summary>
      /// Each constructor fills a different subset of fields, and the rest keep their defaults of
      /// null or false.
      /// </summary>
      public class StatusEventArgs : EventArgs
      {
         public TestStep step;
         public string title;
         public string status;
         public string instructions;
         public bool crunching;
         public bool DoRetry;
         public string GlobalStatus;

         public StatusEventArgs(TestStep s, string Title, string Status, string Instructions, bool Crunching)
         {
            step = s;
            title = Title;
            status = Status;
            instructions = Instructions;
            crunching = Crunching;
         }
         public StatusEventArgs(TestStep s, string Title, string Status, string Instructions, bool Crunching, bool doRetry)
         {
             step = s;
             title = Title;
             status = Status;
             instructions = Instructions;
             crunching = Crunching;
             DoRetry = doRetry;
         }
         public StatusEventArgs(TestStep s, string Title, string Status, string Instructions)
         {
            step = s;
            title = Title;
            status = Status;
            instructions = Instructions;
         }
         /// <summary>
         /// Used by FireGlobalStatusChanged with only the global status filled in.
         /// </summary>
         public StatusEventArgs(TestStep s, string Title, string Status, string Instructions, string globalStatus)
         {
             step = s;
             title = Title;
             status = Status;
             instructions = Instructions;
             GlobalStatus = globalStatus;
         }
      }
      /// <summary>
      /// Continue starts as false, so OnVerifyConnection cancels the test unless a handler sets it
      /// to true.
      /// </summary>
      public class VerifyConnectionEventArgs
      {
          public string ConnectionTag;
          /// <summary>
          /// true to continue, false to cancel.
          /// </summary>
          public bool Continue;
         public VerifyConnectionEventArgs(string tag)
         {
            ConnectionTag = tag;
            Continue = false;
         }
      }
      public class ReportImageArgs : EventArgs
      {
         public Test test = null;
         public ComplianceStep compliancestep = null;
         public int id = 0;
         public bool CircleRedPoints = false;
         /// <summary>
         /// ReportFieldValue passes the ComplianceStep's hash code as the id, tying the image to
         /// that result.
         /// </summary>
         public ReportImageArgs(Test t, ComplianceStep cs, int ID, bool circleRed)
         {
            test = t;
            compliancestep = cs;
            id = ID;
            CircleRedPoints = circleRed;
         }
      }
   
      public class CancelTestEventArgs : EventArgs
      {
         public bool ContinueNextTest;
         public CancelTestEventArgs(bool continueNextTest)
         {
            ContinueNextTest = continueNextTest;
         }
      }
      public class ReportResultArgs : EventArgs
      {
         public Test test = null;
         public ComplianceStep compliancestep = null;
         public bool result = false;
         public bool AppendTrialResults = false;
         /// <summary>
         /// Copied from the test's InMultiTrial flag when constructed, so t must not be null.
         /// </summary>
         public ReportResultArgs(Test t, ComplianceStep cs, bool r)
         {
            test = t;
            compliancestep = cs;
            result = r;
            AppendTrialResults = t.InMultiTrial;
         }
      }

       /// <summary>
       /// Progress is shown again only after it grows by more than 0.05 of the 1.0 scale, which is
       /// five percentage points.
       /// </summary>
       private const double REPORT_STATUS_GRANULARITY = 0.05;
       /// <summary>
       /// Minimum time in milliseconds between two progress reports.
       /// </summary>
       private const double REPORT_FREQUENCY_LIMIT = 800;

      public bool AllowRetry = false;
      private Evaluator mEvaluator = null;
      protected string mNamespace = null;
      /// <summary>
      /// Set by PerformStep, and by ShouldPerformStep when a step is skipped. Once it is set,
      /// GetNextSubstep returns null.
      /// </summary>
      protected bool mPerformedStep = false;
      private double mPercentComplete = 0;
      private double mLastStatusPercent = 0;
      /// <summary>
      /// Until ResetStep runs, this holds DateTime.MinValue, so the first progress update is not
      /// held back by time.
      /// </summary>
      private DateTime mLastReportTime;
      [XmlAttributeAttribute("action")]
      public string StepDescriptor;

      // attribute field and accessor methods
      protected string mStatusInfo = "Performing Automated Step, Please Wait...";
      /// <summary>
      /// Default title, with mStatusInfo above it. GetInfo runs both through the evaluator, and
      /// PercentComplete adds a percent suffix to the title.
      /// </summary>
      protected string mStepTitle = "Performing Automated Step...";

      /// <summary>
      /// The owning test, dereferenced by the event helpers and cancellation checks; it must be set
      /// through SetObjRefs or the Test property before the step runs.
      /// </summary>
      protected Test mTest = null;

      public virtual string Namespace { get => mNamespace;
          set => mNamespace = value;
      }

      /// <summary>
      /// Eval below wraps the same field under a second name.
      /// </summary>
      protected Evaluator Evaluator { get => mEvaluator;
          set => mEvaluator = value;
      }

      /// <summary>
      /// Throws at once, so control leaves the step through the cancellation exception that
      /// ReportImageStep rethrows instead of logging.
      /// </summary>
      public void CancelTest()
      {
         throw new Test.UserCancelledTestException(mTest, "");
      }

      /// <summary>
      /// Called at the start and end of PerformStep, on each PercentComplete update and in
      /// OnVerifyConnection; these are the points where a long step can be cancelled.
      /// </summary>
      protected void CheckForCancel()
      {
          if (mTest.IsCancelled())
          {
              throw new Test.UserCancelledTestException(mTest, "");
          }
      }
      /// <summary>
      /// A plain step is its own last and current substep.
      /// </summary>
      public virtual TestStep GetLastSubstep()
      {
          return this;
      }
      /// <summary>
      /// Assigns through the virtual Test property, so a subclass override of that setter also
      /// runs.
      /// </summary>
      public virtual void SetObjRefs(Evaluator e, Test t)
      {
         mEvaluator = e;
         this.Test = t;
      }
      public virtual Test Test
      {
         get { return mTest; }
         set
         {
            mTest = value;
         }
      }
      /// <summary>
      /// Clears completion and progress so the step can run again. The report time is set to now,
      /// so progress updates within the next 800 ms are not shown.
      /// </summary>
      public virtual void ResetStep()
      {
         mPerformedStep = false;
         mPercentComplete = 0;
         mLastStatusPercent = 0;
         mLastReportTime = System.DateTime.Now;
      }
      /// <summary>
      /// Returns this step until it has been performed or skipped, then null; LastStep is left
      /// untouched here.
      /// </summary>
      public virtual TestStep GetNextSubstep(ref bool LastStep)
      {
          return mPerformedStep ? null : this;
      }
      public virtual TestStep GetCurrentSubstep()
      {
          return this;
      }

      public bool Complete { get => mPerformedStep;
          set => mPerformedStep = value;
      }

      protected void FireNewScopeImage(object sender, ReportImageArgs e)
      {
         mTest.ForwardReportNewImage(sender, e);
      }
      /// <summary>
      /// The sender passed on to the test is always this step, whatever sender is given.
      /// </summary>
      protected void FireNewResult(object sender, ReportResultArgs e)
      {
         mTest.FireNewResult(this, e);
      }
      protected void FireNewResult(ComplianceStep cs, bool result)
      {
         FireNewResult(this, new TestStep.ReportResultArgs(mTest, cs, result));
      }
      protected void FireStatusChanged(string instructions)
      {
         this.FireStatusChanged(mStepTitle, mStatusInfo, instructions);
      }
      protected void FireStatusChanged(string title, string status, string instructions)
      {
         this.FireStatusChanged(new TestStep.StatusEventArgs(this, title, status, instructions));
      }
      /// <summary>
      /// Only GlobalStatus is filled in; title, status and instructions are null.
      /// </summary>
      protected void FireGlobalStatusChanged(string GlobalStatus)
      {
          FireStatusChanged(new TestStep.StatusEventArgs(this, null, null, null, GlobalStatus));
      }
      /// <summary>
      /// Sends a status event with a null step and DoRetry set to true.
      /// </summary>
      protected void DoRetry()
      {
          FireStatusChanged(new TestStep.StatusEventArgs(null,null,null,null,false,true));
      }
      /// <summary>
      /// Application.DoEvents lets Windows Forms handle pending messages, so the new status can be
      /// painted while the step keeps running on this thread.
      /// </summary>
      protected void FireStatusChanged(StatusEventArgs e)
      {
         mTest.ForwardStatusChange(this, e);
         Application.DoEvents();
      }
      /// <summary>
      /// Unlike the other overloads, this goes straight to Test.FireStatusChanged and does not pump
      /// messages.
      /// </summary>
      protected void FireStatusChanged( string title, string status, string instructions, bool Crunching)
      {
          mTest.FireStatusChanged(this, title, status, instructions, Crunching);
      }

      protected Evaluator Eval { get => mEvaluator;
          set => mEvaluator = value;
      }

      /// <summary>
      /// True for any non-null, non-empty string, including one of only spaces.
      /// </summary>
      protected bool ParameterDefined(string Value)
      {
         return (Value != null) && (Value != string.Empty);
      }
      /// <summary>
      /// A null input leaves Output as it was, while an empty string is still passed through
      /// substitution.
      /// </summary>
      protected void TranslateParam(string Input, ref string Output)
      {
         if (Input != null)
         {
            Output = Eval.SubstituteVars(Input);
         }
      }
      protected void SetConfig(string ConfigName,string ConfigValue)
      {
          Config.GetInstance().SetVariable(ConfigName, ConfigValue);
      }
       protected string GetConfigValue(string ConfigName)
       {
           return Config.GetInstance().GetVariable(ConfigName);
       }

      /// <summary>
      /// A null or empty input leaves Output as it was; otherwise the substituted text is parsed
      /// into Output by Utils.ParseMathBool.
      /// </summary>
      protected void TranslateParam(string Input, ref bool Output)
      {
         if ((Input != null) && (!Input.Equals(string.Empty)))
         {
            string param = Eval.SubstituteVars(Input);
            Utils.ParseMathBool(param, ref Output);
         }
      }
      /// <summary>
      /// Runs ImplementPerformStep directly, without the cancellation checks, the completion flag,
      /// QuickTest handling or the timeout restore done by PerformStep.
      /// </summary>
      public void DoStepSilent()
      {
         this.ImplementPerformStep();
      }
      /// <summary>
      /// Parsed as a double in invariant culture and then truncated toward zero, so "2.9" gives 2
      /// and "-2.9" gives -2. Text that does not parse throws FormatException.
      /// </summary>
      protected void TranslateParam(string Input, ref int Output)
      {
         if ((Input != null) && (Input != string.Empty))
         {
            Output = (int)double.Parse(Eval.SubstituteVars(Input), CultureInfo.InvariantCulture);
         }
      }
      /// <summary>
      /// Invariant culture reads "1.5" as 1.5 in any locale, and treats the comma in "1,5" as a
      /// group separator, giving 15.
      /// </summary>
      protected void TranslateParam(string Input, ref double Output)
      {
         if ((Input != null) && (Input != string.Empty))
         {
            Output = double.Parse(Eval.SubstituteVars(Input), CultureInfo.InvariantCulture);
         }
      }
      /// <summary>
      /// Reports plain text with no units, image, summary flag or link.
      /// </summary>
      public void ReportFieldValue(string Field, string Value)
      {
         this.ReportFieldValue(Field, Value, null, false, false, string.Empty, string.Empty, 0);
      }
      public void ReportFieldValue(string Field, string Value, string Units, bool NeedImage, bool SummaryStep)
      {
         this.ReportFieldValue(Field, Value, Units, NeedImage, SummaryStep, string.Empty, string.Empty, 0);
      }
      public void ReportFieldValue(string Field, string Value, string Units, bool NeedImage, bool SummaryStep, int DecimalPoints)
      {
         this.ReportFieldValue(Field, Value, Units, NeedImage, SummaryStep, string.Empty, string.Empty, DecimalPoints);
      }
      /// <summary>
      /// With units, Value is evaluated as an expression and stored as a number; without units, it
      /// only has its variables substituted and is stored as text. An image request is fired before
      /// the link fields are set, and the result is then always reported as a pass.
      /// </summary>
      public void ReportFieldValue(string Field, string Value, string Units, bool NeedImage, bool SummaryStep, string LinkText, string LinkFilename, int DecimalPoints)
      {
         ComplianceStep cs = new ComplianceStep();
         cs.Eval = Eval;
         cs.ActualDescriptor = Eval.SubstituteVars(Field);
         cs.DecimalPoints = DecimalPoints.ToString();
         if ((Units != null) && (Units != string.Empty))
         {
            cs.ActualValue = Eval.Evaluate(Value).ToString();
         }
         else
         {
            cs.ActualText = Eval.SubstituteVars(Value);
         }
         cs.Units = Units;
         cs.SummaryReference = SummaryStep;
         cs.AccumulateStatistics = false;
         if (NeedImage)
         {
            FireNewScopeImage(this, new ReportImageArgs(mTest, cs, cs.GetHashCode(), false));
         }
         if ((LinkText != null) && (LinkText != ""))
         {
            cs.LinkText = LinkText;
            cs.LinkFile = LinkFilename;
         }
         FireNewResult(this, new TestStep.ReportResultArgs(mTest, cs, true));
      }
      protected Form GetWizardForm()
      {
         return mTest.GetWizardForm();
      }
      /// <summary>
      /// A Concrete TestStep can turn on the progress bar and set this property whenever 
      /// it reports progress (1.0 = 100%).
      /// </summary>
      public double PercentComplete
      {
          get { return mPercentComplete; }
          set 
          {
              // Cancellation is checked on every set, so setting progress can throw
              // UserCancelledTestException.
              CheckForCancel();

              mPercentComplete = value;

              // Reports when progress is 0 or has grown by more than 0.05 since the last report,
              // and only if more than 800 ms have passed. For example, after a report at 0.30, a
              // value of 0.34 is skipped and 0.36 is shown if the time allows; a skipped value is
              // not shown later by itself.
              if ((mPercentComplete == 0 ||
                  mPercentComplete > mLastStatusPercent + REPORT_STATUS_GRANULARITY) &&
                  (System.DateTime.Now > mLastReportTime.AddMilliseconds(REPORT_FREQUENCY_LIMIT)))
              {
                  // For example, 0.36 becomes 36 and is shown as "36% Complete" by the ##0 format.
                  double percent = 100.0 * mPercentComplete;
                  mLastStatusPercent = mPercentComplete;
                  mLastReportTime = DateTime.Now;

                  string title = mStepTitle + " -- " + percent.ToString("##0") + "% Complete";
                  FireStatusChanged(title, "Performing Automated Step..." , mStatusInfo);
          }
      }
      }

      /// <summary>
      /// Needs Eval to be set, since both texts go through variable substitution.
      /// </summary>
      public virtual StepInfo GetInfo()
      {
          StepInfo info = new StepInfo();
          info.StatusInfo = this.Eval.SubstituteVars(this.mStatusInfo);
          info.StepTitle = this.Eval.SubstituteVars(this.mStepTitle);
          return info;
      }

      protected void FireNeedUserConfirmation()
      {
         FireNeedUserConfirmation(false);  
      }

      protected void FireNeedUserConfirmation(bool allowNextButton)
      {
         mTest.FireNeedUserConfirmation(this, new Test.UserConfirmationEventArgs(allowNextButton)); 
      }

 
   /// <summary>
   /// Returns itself if the step has AllowReTry="true"
   /// Returns other steps, such as ComplianceSteps, that are in AllowReTry
   /// states.  Such inner steps will override this method.
   /// </summary>
   /// <returns></returns>      
      public virtual TestStep CanRetrySubstep()
      {
          return AllowRetry ? this : null;
      }
   
   /// <summary>
   /// Hook for subclasses; the base version always performs the step.
   /// </summary>
   public virtual bool ImplementShouldPerformStep(){ return true; }
   /// <summary>
   /// In QuickTest mode the hook is bypassed and the step runs. Otherwise a step that declines is
   /// marked complete, so GetNextSubstep moves past it.
   /// </summary>
   public bool ShouldPerformStep()
   {
      if (AppDebug.QuickTest == true)
      {
         return true;
      } 
      else
      {
         bool doPerformStep = ImplementShouldPerformStep();
         if (doPerformStep == false)
         {
            mPerformedStep = true;
         }
         return doPerformStep;
      }
   }

   public virtual bool ImplementPerformStep() { return true; }
   
   /// <summary>
   /// The step is marked done before it runs, so a step that throws still counts as performed.
   /// </summary>
   public bool PerformStep()
   {
      CheckForCancel();
      mPerformedStep = true;

      Sicl scopeIO = IOManager.I.GetConnection();

      // Saved so that a timeout changed by the step, such as ShowWorstInContextStep's TimeoutMs,
      // is put back in the finally block.
      long originalScopeTimeout = scopeIO.Timeout;

      bool successful = false;
      try
      {
          if (InternalSettingsMgr.I.TraceTestStepFlow >= 3) UserMsg.Tell("TraceFlow: Entering step " + this, UserMsg.EMsgType.Info);
          // In QuickTest mode only ComplianceStep and SetConfigStep actually run; other step types
          // report success without doing anything.
          if (AppDebug.QuickTest == true)
          {
              ComplianceStep cs = this as ComplianceStep;
              SetConfigStep cfg = this as SetConfigStep;
              if (cs != null || cfg != null)
              {
                  successful = ImplementPerformStep();
              }
              else
              {
                  successful = true;
              }
          }
          else
          {
              successful = ImplementPerformStep();
          }
      }
      catch (Agilent.Infiniium.AppFW.Remote.Exceptions.TestCancelledException)
      {
          // A remote cancellation becomes a cancel of the test, and successful stays false.
          mTest.CancelTest();
      }
      finally
      {
          if (scopeIO.Timeout != originalScopeTimeout) scopeIO.Timeout = originalScopeTimeout;
          if (InternalSettingsMgr.I.TraceTestStepFlow >= 3) UserMsg.Tell("TraceFlow: Exiting step " + this, UserMsg.EMsgType.Info);
      }

      // A cancel requested while the step ran comes out here as an exception instead of a result.
      CheckForCancel();

      return successful;
   }
   public virtual void Report() { }

      public override string ToString()
      {
          // For example, a step whose StepDescriptor is "wait" gives "<TestStepLib.Steps.SleepStep
          // action: wait>"; the action part is left out when StepDescriptor is null.
          string result = "<" + base.ToString();
          if (StepDescriptor != null)
          {
              result = result + " action: " + StepDescriptor;  //overall type of step
          }
          result += ">";
          return result;
      }
      /// <summary>
      /// Asks the test's handlers to check the connection named by tag. If none of them sets
      /// Continue to true, the step throws a cancel exception.
      /// </summary>
      protected void OnVerifyConnection(string tag)
      {
         CheckForCancel();
         VerifyConnectionEventArgs args = new VerifyConnectionEventArgs(tag);
          mTest.ForwardVerifyConnection(this, args);

          if (!args.Continue)
          {
              //must eventually catch
              throw new Test.UserCancelledTestException(this.Test, "");
          }
      }
   protected ReportedTest mRequestExistingReportedTest()
   {
     return this.mTest.GetExistingResult();
   }
   /// <summary>
   /// Does attach a ComplianceStep with an individual result
   /// to the current test.  Also copies image file to the 
   /// ReportFilesDir and sets ComplianceStep file name
   /// to be a path RELATIVE to Report HTML file.
   /// This is a convenience version that delete original file after copy.
   /// </summary>
   /// <param name="ImageFile">Full path name to existing image file</param>
   /// <param name="Caption">Image caption to put in experiment HTML results</param>
   /// <returns>True is successful, false otherwise</returns>
   public bool ReportImageFile(string ImageFile, string Caption)
   {
      return ReportImageFile(ImageFile, Caption, true, true, true);
   }

   /// <summary>
   /// deleteOriginal and SummaryRef both default to true.
   /// </summary>
   public bool ReportImageFile(string ImageFile, string Caption, bool makeReportPathFileName)
   {
     return ReportImageFile(ImageFile, Caption, makeReportPathFileName, true, true);
   }

   /// <summary>
   /// Attaches an image file to the results of the current test, copying it
   /// into the report files folder when it is not already there.
   /// </summary>
   /// <param name="ImageFile">Full path name to existing image file</param>
   /// <param name="Caption">Image caption to put in experiment HTML results</param>
   /// <param name="makeReportPathFileName"></param>
   /// <param name="deleteOriginal"></param>
   /// <param name="SummaryRef">True displays the image in the summary section, false displays in the detail section.</param>
   /// <returns>True is successful, false otherwise</returns>
   public bool ReportImageFile(string ImageFile, string Caption,
       bool makeReportPathFileName, bool deleteOriginal, bool SummaryRef)
   {
       ComplianceStep cs = new ComplianceStep();
       cs.ActualDescriptor = Caption;
       cs.SummaryReference = SummaryRef;
       // Utils.GetFile gives the path that is checked and copied. A missing file is reported to
       // the user and returns false instead of throwing.
       string tempFileName = Utils.GetFile(ImageFile);
       if (!File.Exists(tempFileName))
       {
           UserMsg.Tell("Error Finding Image File: " + ImageFile, UserMsg.EMsgType.Error);
           return false;
       }
       // When makeReportPathFileName is true, AteFileManager gives a decorated name tied to this
       // test; otherwise the plain file name is placed in the report files directory.
       string DecoratedImageFile = makeReportPathFileName
           ? AteFileManager.Instance.MakeDecoratedPathFileName(this.Test, System.IO.Path.GetFileName(ImageFile))
           : Path.Combine(Settings.GetInstance().ReportFilesDir, System.IO.Path.GetFileName(ImageFile));
       // When the source already is the destination, nothing is copied or deleted. Otherwise an
       // existing destination is deleted first, because File.Copy without overwrite throws if the
       // target exists.
       if (tempFileName != DecoratedImageFile)
       {
           if (File.Exists(DecoratedImageFile))
           {
               File.Delete(DecoratedImageFile);
           }
           File.Copy(tempFileName, DecoratedImageFile);               
           //delete the old file automatically
           if (deleteOriginal && File.Exists(tempFileName))
           {
               File.Delete(tempFileName);
           }
       } 
       //must set image file to be relative path for Infiniium ate report html file :
       cs.Imagefile = System.IO.Path.Combine(Settings.REPORT_FILES_DIR, System.IO.Path.GetFileName(DecoratedImageFile));
       // The copied file is registered with the file manager for deletion against this test.
       AteFileManager.Instance.RegisterFileForDeletion(this.Test, DecoratedImageFile);
       AteFileManager.Instance.RegisterFileForDeletion(this.Test, DecoratedImageFile);
       // The image result is always reported as a pass.
       FireNewResult(this, new TestStep.ReportResultArgs(mTest, cs, true));
       return true;
   }
   }
}
