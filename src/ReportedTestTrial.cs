using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib
{
   /// <summary>
   /// The results of one trial (one run) of a test: the items its steps reported
   /// and a summary (pass, actual value, margin) taken from its compliance item.
   /// XML: TrialResults/Reference in a report.
   /// </summary>
   public class ReportedTestTrial
   {
      /// <summary>
      /// 0-based trial number (the test's CurrentTrialNum when the trial started)
      /// </summary>
      public long TrialNum;
      public bool Pass = true;
      public string ActualValue = String.Empty;
      public string Units = String.Empty;
      public double DoubleActualValue = Double.NaN;
      public string Margin;
      public double DoubleMargin = Double.NaN;

      [XmlArray("TrialReferences")]
      [XmlArrayItem("TrailReference", typeof(ReportedTestTrialItem))]
      [XmlArrayItem("ComplianceReference", typeof(ReportedTestTrialComplianceItem))]
      public List<ReportedTestTrialItem> TrialReferences = new List<ReportedTestTrialItem>();

      public ReportedTestTrial()
      {
      }

      public ReportedTestTrial(long trialNum)
      {
         TrialNum = trialNum;
      }

      /// <summary>
      /// Adds an item; a failed item fails the trial, and the worst compliance item
      /// gives the trial's summary.
      /// </summary>
      public void AddItem(ReportedTestTrialItem item, bool passed)
      {
         if (item.InsertAtFront)
            TrialReferences.Insert(0, item);
         else
            TrialReferences.Add(item);

         ReportedTestTrialComplianceItem citem = item as ReportedTestTrialComplianceItem;
         if (citem != null && (!mHasSummary || CompareWorstFirst(citem.Pass, citem.DoubleMargin, mSummaryPass, DoubleMargin) < 0))
         {
            mHasSummary = true;
            mSummaryPass = citem.Pass;
            ActualValue = citem.ActualValue;
            Units = citem.Units;
            DoubleActualValue = citem.DoubleActualValue;
            Margin = citem.Margin;
            DoubleMargin = citem.DoubleMargin;
         }
         Pass &= passed;
      }
      private bool mHasSummary;
      private bool mSummaryPass = true;

      [XmlIgnore]
      public string TrialName
      {
         get { return "Trial " + (TrialNum + 1); }
      }

      /// <summary>
      /// the informational items (not the compliance items, which make the summary)
      /// </summary>
      [XmlIgnore]
      public List<ReportedTestTrialItem> ReportedTestTrialItems
      {
         get { return TrialReferences.FindAll(delegate (ReportedTestTrialItem i) { return !(i is ReportedTestTrialComplianceItem); }); }
      }

      [XmlIgnore]
      public List<ReportedTestTrialItem> ReportedTestTrialImageItems
      {
         get { return TrialReferences.FindAll(delegate (ReportedTestTrialItem i) { return i.HasImage; }); }
      }

      [XmlIgnore]
      public bool SummaryPassed
      {
         get { return Pass; }
      }

      [XmlIgnore]
      public string SummaryActualValue
      {
         get { return ActualValue; }
      }

      [XmlIgnore]
      public string SummaryMarginAsPercentString
      {
         get
         {
            if (Margin == null || Margin == String.Empty)
               return String.Empty;
            return Margin + " %";
         }
      }

      [XmlIgnore]
      public ReportedTestTrialComplianceItem.eMarginStatus SummaryMarginStatus
      {
         get { return ReportedTestTrialComplianceItem.GetMarginStatus(Pass, DoubleMargin); }
      }

      /// <summary>
      /// Worst first: failing before passing, then smallest margin (no margin counts
      /// as best), then the earlier trial.
      /// </summary>
      public static int CompareWorstFirst(ReportedTestTrial a, ReportedTestTrial b)
      {
         int c = CompareWorstFirst(a.Pass, a.DoubleMargin, b.Pass, b.DoubleMargin);
         if (c != 0)
            return c;
         return a.TrialNum.CompareTo(b.TrialNum);
      }

      internal static int CompareWorstFirst(bool passA, double marginA, bool passB, double marginB)
      {
         if (passA != passB)
            return passA ? 1 : -1;
         if (Double.IsNaN(marginA))
            marginA = Double.PositiveInfinity;
         if (Double.IsNaN(marginB))
            marginB = Double.PositiveInfinity;
         return marginA.CompareTo(marginB);
      }
   }
}
