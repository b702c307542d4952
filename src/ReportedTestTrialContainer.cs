using System;
using System.Collections.Generic;

namespace TestStepLib
{
   /// <summary>
   /// The stored trials of a test, kept worst first, and the statistics over all
   /// of its trials (stored or not).
   /// </summary>
   public class ReportedTestTrialContainer
   {
      public enum ResultSortingScheme { WorstFirst, ChronologicalOrder }

      public const string ACTUAL_VALUE_STAT_NAME = "Actual Value";
      public const string MARGIN_STAT_NAME = "Margin";

      private List<ReportedTestTrial> mStoredTrials = new List<ReportedTestTrial>();
      private List<ResultStat> mResultsStatList = new List<ResultStat>();
      private ResultStat mActualValueStats = new ResultStat("ActualValue", ACTUAL_VALUE_STAT_NAME, String.Empty, 0);
      private ResultStat mMarginStats = new ResultStat("Margin", MARGIN_STAT_NAME, "%", 0);

      /// <summary>
      /// the stored trials, worst first
      /// </summary>
      public List<ReportedTestTrial> StoredTrials
      {
         get { return mStoredTrials; }
         set { mStoredTrials = value; }
      }

      /// <summary>
      /// one statistic per summary-statistic item (by ActualDescriptor), in OrderNum order
      /// </summary>
      public List<ResultStat> ResultsStatList
      {
         get { return mResultsStatList; }
         set { mResultsStatList = value; }
      }

      public ResultStat ActualValueStats
      {
         get { return mActualValueStats; }
         set { mActualValueStats = value; }
      }

      public ResultStat MarginStats
      {
         get { return mMarginStats; }
         set { mMarginStats = value; }
      }

      public int NumStoredTrials
      {
         get { return mStoredTrials.Count; }
      }

      /// <summary>
      /// The worst numWorstTrials stored trials, in the order the view filter asks
      /// for (ComplianceReporter.TrialOrderingScheme).
      /// </summary>
      public IEnumerable<ReportedTestTrial> GetStoredTrialResults(int numWorstTrials)
      {
         int n = Math.Max(0, Math.Min(numWorstTrials, mStoredTrials.Count));
         List<ReportedTestTrial> trials = mStoredTrials.GetRange(0, n);
         if (ComplianceReporter.TrialOrderingScheme == ResultSortingScheme.ChronologicalOrder)
            trials.Sort(delegate (ReportedTestTrial a, ReportedTestTrial b) { return a.TrialNum.CompareTo(b.TrialNum); });
         return trials;
      }

      public ReportedTestTrial GetWorstStoredTrialResult()
      {
         if (mStoredTrials.Count == 0)
            return null;
         return mStoredTrials[ComplianceReporter.WORST_TRIAL_INDEX];
      }

      /// <summary>
      /// Stores a finished trial in worst-first order and accumulates its statistics.
      /// Returns the trials no longer stored (beyond maxStored).
      /// </summary>
      public List<ReportedTestTrial> AddTrial(ReportedTestTrial trial, int maxStored)
      {
         mAccumulateStats(trial);

         mStoredTrials.Add(trial);
         mStoredTrials.Sort(ReportedTestTrial.CompareWorstFirst);

         List<ReportedTestTrial> dropped = new List<ReportedTestTrial>();
         while (mStoredTrials.Count > maxStored)
         {
            dropped.Add(mStoredTrials[mStoredTrials.Count - 1]);
            mStoredTrials.RemoveAt(mStoredTrials.Count - 1);
         }
         return dropped;
      }

      /// <summary>
      /// Puts the lists back in order after loading; statistics missing from an
      /// older report are made from its stored trials.
      /// </summary>
      public void RestoreAfterLoad()
      {
         mStoredTrials.Sort(ReportedTestTrial.CompareWorstFirst);
         mResultsStatList.Sort(delegate (ResultStat a, ResultStat b) { return a.OrderNum.CompareTo(b.OrderNum); });

         if (mActualValueStats.Count == 0 && mMarginStats.Count == 0)
         {
            foreach (ReportedTestTrial trial in mStoredTrials)
            {
               mActualValueStats.Add(trial.DoubleActualValue);
               mMarginStats.Add(trial.DoubleMargin);
               if (mActualValueStats.Units == String.Empty && trial.Units != null)
                  mActualValueStats.Units = trial.Units;
            }
         }
      }

      public void Clear()
      {
         mStoredTrials.Clear();
         mResultsStatList.Clear();
         mActualValueStats.Clear();
         mMarginStats.Clear();
      }

      private void mAccumulateStats(ReportedTestTrial trial)
      {
         mActualValueStats.Add(trial.DoubleActualValue);
         if (!Double.IsNaN(trial.DoubleActualValue))
            mActualValueStats.Units = trial.Units;
         mMarginStats.Add(trial.DoubleMargin);

         foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
         {
            if (!item.IsSummaryStatisticReference)
               continue;
            ResultStat stat = mResultsStatList.Find(delegate (ResultStat s) { return s.Tag == item.ActualDescriptor; });
            if (stat == null)
            {
               stat = new ResultStat(item.ActualDescriptor, item.ActualDescriptor, item.Units, mResultsStatList.Count);
               mResultsStatList.Add(stat);
            }
            stat.Add(item.DoubleActualValue);
         }
      }
   }
}
