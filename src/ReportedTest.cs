using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TestStepLib.Steps;

namespace TestStepLib
{
   /// <summary>
   /// The results of one test in a report (XML element Result): what the test is,
   /// the summary over its trials, its worst stored trials and their statistics.
   /// </summary>
   public class ReportedTest
   {
      /// <summary>
      /// which test the result belongs to
      /// </summary>
      public class Description
      {
         public int TestID;
         public string TestName;
         private Test mTest;

         public void SetTest(Test test)
         {
            mTest = test;
         }

         public Test GetTest()
         {
            return mTest;
         }
      }

      /// <summary>
      /// the summary over all trials of the test
      /// </summary>
      public class Summary
      {
         public long NumTrials;
         public bool Pass = true;
         private ReportedTestTrialContainer mTrials;

         public Summary(ReportedTestTrialContainer trials)
         {
            mTrials = trials;
         }

         public int NumStoredTrials
         {
            get { return mTrials.NumStoredTrials; }
         }
      }

      private Description mTestDescription = new Description();
      private ReportedTestTrialContainer mReportedTestTrials = new ReportedTestTrialContainer();
      private Summary mTrialSummary;
      /// <summary>
      /// the trial being reported (items added, not finished yet)
      /// </summary>
      private ReportedTestTrial mCurrentTrial;

      /// <summary>
      /// Actual descriptors of the informational items, in order of first appearance:
      /// an item's id (GetItemId) is its index here.
      /// </summary>
      [XmlArray("ItemDescriptors"), XmlArrayItem("Descriptor")]
      public List<string> ItemDescriptors = new List<string>();

      /// <summary>
      /// the items of the worst trial (filled when saving)
      /// </summary>
      [XmlArray("OverallReferences")]
      [XmlArrayItem("Reference", typeof(ReportedTestTrialItem))]
      [XmlArrayItem("ComplianceReference", typeof(ReportedTestTrialComplianceItem))]
      public List<ReportedTestTrialItem> OverallReferences = new List<ReportedTestTrialItem>();

      /// <summary>
      /// the tables the Pass/Fail report shows (filled when saving)
      /// </summary>
      [XmlArray("TrialSummaryTables"), XmlArrayItem("TrialSummaryTable")]
      public List<TrialSummaryTable> TrialSummaryTables = new List<TrialSummaryTable>();

      public ReportedTest()
      {
         mTrialSummary = new Summary(mReportedTestTrials);
      }

      #region Accessors
      [XmlIgnore]
      public Description TestDescription
      {
         get { return mTestDescription; }
      }

      [XmlIgnore]
      public Summary TrialSummary
      {
         get { return mTrialSummary; }
      }

      [XmlIgnore]
      public ReportedTestTrialContainer ReportedTestTrials
      {
         get { return mReportedTestTrials; }
      }

      /// <summary>
      /// A result is hidden until its first trial is finished.
      /// </summary>
      [XmlIgnore]
      public bool IsHidden
      {
         get { return mTrialSummary.NumTrials == 0; }
      }

      public Test GetTest()
      {
         return mTestDescription.GetTest();
      }
      #endregion

      #region XML form (flat, as Objects.XmlTransformNoTrialsToExplicitTrials makes old reports)
      public int TestID
      {
         get { return mTestDescription.TestID; }
         set { mTestDescription.TestID = value; }
      }

      public string TestName
      {
         get { return mTestDescription.TestName; }
         set { mTestDescription.TestName = value; }
      }

      public long NumTrials
      {
         get { return mTrialSummary.NumTrials; }
         set { mTrialSummary.NumTrials = value; }
      }

      public bool Pass
      {
         get { return mTrialSummary.Pass; }
         set { mTrialSummary.Pass = value; }
      }

      [XmlArray("TrialResults"), XmlArrayItem("Reference")]
      public List<ReportedTestTrial> TrialResults
      {
         get { return mReportedTestTrials.StoredTrials; }
         set { mReportedTestTrials.StoredTrials = value; }
      }

      [XmlArray("ReferenceStats"), XmlArrayItem("ReferenceStat")]
      public List<ResultStat> ReferenceStats
      {
         get { return mReportedTestTrials.ResultsStatList; }
         set { mReportedTestTrials.ResultsStatList = value; }
      }

      public ResultStat ActualValueStats
      {
         get { return mReportedTestTrials.ActualValueStats; }
         set { mReportedTestTrials.ActualValueStats = value; }
      }

      public ResultStat MarginStats
      {
         get { return mReportedTestTrials.MarginStats; }
         set { mReportedTestTrials.MarginStats = value; }
      }
      #endregion

      #region Results
      public void CopyTestStaticInfoFrom(Test test)
      {
         mTestDescription.TestID = test.Header.ID;
         mTestDescription.TestName = test.Header.Name;
         mTestDescription.SetTest(test);
      }

      /// <summary>
      /// Takes what the test's compliance step tells about the summary value (its units).
      /// </summary>
      public void CopyTestSummaryInfoFrom(ComplianceStep cstep)
      {
         if (cstep == null)
            return;
         mReportedTestTrials.ActualValueStats.Units = cstep.GetUnits();
      }

      /// <summary>
      /// Adds the item a step reports to the current trial, starting a trial when none
      /// is open. A trial that is not appended to the earlier ones (not multi-trial)
      /// replaces them.
      /// </summary>
      public ReportedTestTrialItem AddItem(ComplianceStep cstep, Test test, bool passed, bool appendTrialResults, ComplianceReporter reporter)
      {
         mTestDescription.SetTest(test);
         if (mCurrentTrial == null)
         {
            if (!appendTrialResults)
            {
               mReportedTestTrials.Clear();
               mTrialSummary.NumTrials = 0;
               mTrialSummary.Pass = true;
            }
            mCurrentTrial = new ReportedTestTrial(test.CurrentTrialNum);
         }

         ReportedTestTrialItem item;
         if (cstep.IsComplianceResult)
         {
            item = new ReportedTestTrialComplianceItem(cstep, passed);
            CopyTestSummaryInfoFrom(cstep);
         }
         else
         {
            item = new ReportedTestTrialItem(cstep);
         }
         mCurrentTrial.AddItem(item, passed);
         return item;
      }

      /// <summary>
      /// Ends the current trial: counts it, stores it among the worst trials (deleting
      /// the files of a trial no longer stored) and tells the reporter.
      /// </summary>
      public void FinishCurrentTrial(IResultNotifySink reporter)
      {
         AteFileManager.Instance.GeneratedFileSaveStatus.Reset();
         if (mCurrentTrial == null)
            return;

         ReportedTestTrial trial = mCurrentTrial;
         mCurrentTrial = null;

         mTrialSummary.NumTrials++;
         mTrialSummary.Pass &= trial.Pass;
         foreach (ReportedTestTrial dropped in mReportedTestTrials.AddTrial(trial, ComplianceReporter.NumWorstTrialsToStore))
         {
            // files are kept by trial number: keep them while a stored trial has that number
            if (!mReportedTestTrials.StoredTrials.Exists(delegate (ReportedTestTrial t) { return t.TrialNum == dropped.TrialNum; }))
               AteFileManager.Instance.DeleteFilesForTestIDTrial(TestID, dropped.TrialNum);
         }

         reporter.ResultAdded(this);
      }

      /// <summary>
      /// Are the files (images) of a trial with this margin worth keeping: is it among
      /// the ComplianceReporter.MaxTrialsToStoreFiles worst trials (a negative margin is a
      /// failing trial)? A run that replaces the earlier trials always keeps them.
      /// </summary>
      public bool WillFilesBeSavedForThisTrial(double margin)
      {
         if (!GetTest().InMultiTrial)
            return true;

         int worseTrials = 0;
         foreach (ReportedTestTrial trial in mReportedTestTrials.StoredTrials)
         {
            if (ReportedTestTrial.CompareWorstFirst(trial.Pass, trial.DoubleMargin, !(margin < 0), margin) <= 0)
               worseTrials++;
         }
         return worseTrials < ComplianceReporter.MaxTrialsToStoreFiles;
      }

      /// <summary>
      /// Id of an informational item in the raw results file.
      /// </summary>
      public int GetItemId(string actualDescriptor)
      {
         int id = ItemDescriptors.IndexOf(actualDescriptor);
         if (id < 0)
         {
            ItemDescriptors.Add(actualDescriptor);
            id = ItemDescriptors.Count - 1;
         }
         return id;
      }

      /// <summary>
      /// What a raw results id stands for: -1 the actual value, -2 the margin,
      /// else an informational item (GetItemId).
      /// </summary>
      public string GetActualDescriptor(int itemId)
      {
         if (itemId == -1)
            return ReportedTestTrialContainer.ACTUAL_VALUE_STAT_NAME;
         if (itemId == -2)
            return ReportedTestTrialContainer.MARGIN_STAT_NAME;
         if (itemId >= 0 && itemId < ItemDescriptors.Count)
            return ItemDescriptors[itemId];
         return String.Empty;
      }
      #endregion

      #region Serialization
      public void UpdateTrialSummaryTables()
      {
         TrialSummaryTables.Clear();
         TrialSummaryTables.Add(TrialSummaryTable.CreateTrialSummaryTable(this));
         TrialSummaryTables.AddRange(TrialSummaryTable.CreateTrialImageSummaryTables(this));
      }

      public void PreSerialize()
      {
         OverallReferences.Clear();
         ReportedTestTrial worst = mReportedTestTrials.GetWorstStoredTrialResult();
         if (worst != null)
            OverallReferences.AddRange(worst.TrialReferences);
      }

      public void PostDeserialize()
      {
         mReportedTestTrials.RestoreAfterLoad();
         if (mTrialSummary.NumTrials < mReportedTestTrials.NumStoredTrials)
            mTrialSummary.NumTrials = mReportedTestTrials.NumStoredTrials;
         // the worst trials are kept, so a failed trial is always among them
         ReportedTestTrial worst = mReportedTestTrials.GetWorstStoredTrialResult();
         mTrialSummary.Pass = (worst == null) || worst.Pass;
      }
      #endregion
   }
}
