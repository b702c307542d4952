/*
 * Keeps running totals of one value over many trials, so the average, sample standard deviation
 * and range can be worked out on demand without storing each value. Add folds in a value, Clear
 * zeroes the totals, and the derived and formatted properties read those totals. The formatted
 * ones give an empty string until a value has been added.
 */
using System;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib
{
   /// <summary>
   /// Running statistics of one reported value over all trials of a test:
   /// count, sum, sum of squares, min and max.
   /// </summary>
   public class ResultStat
   {
      public string Tag;
      public string Name;
      public string Units = String.Empty;
      /// <summary>
      /// The XML element names keep the m-prefixed form, so the serialized names differ from these
      /// field names.
      /// </summary>
      [XmlElement("mSum")]
      public double Sum;
      [XmlElement("mSumSq")]
      public double SumSq;
      [XmlElement("mMin")]
      public double Min;
      [XmlElement("mMax")]
      public double Max;
      [XmlElement("mCount")]
      public long Count;
      /// <summary>
      /// position of the statistic in the trial summary table
      /// </summary>
      public int OrderNum;

      public ResultStat()
      {
      }

      public ResultStat(string tag, string name, string units, int orderNum)
      {
         Tag = tag;
         Name = name;
         Units = units;
         OrderNum = orderNum;
      }

      /// <summary>
      /// Accumulates one value; NaN (no value) is skipped.
      /// </summary>
      public void Add(double value)
      {
         if (Double.IsNaN(value))
            return;
         // The first value seeds Min and Max; otherwise the initial 0 would stay as Min for values
         // 5 and 7.
         if (Count == 0)
         {
            Min = value;
            Max = value;
         }
         else
         {
            Min = Math.Min(Min, value);
            Max = Math.Max(Max, value);
         }
         Sum += value;
         SumSq += value * value;
         Count++;
      }

      public void Clear()
      {
         Sum = 0;
         SumSq = 0;
         Min = 0;
         Max = 0;
         Count = 0;
      }

      [XmlIgnore]
      public string NameWithUnits
      {
         get
         {
            if (Units == null || Units == String.Empty)
               return Name;
            return Name + " (" + Units + ")";
         }
      }

      [XmlIgnore]
      public double Average
      {
         // With Count 0 this is 0.0/0, which is NaN; the formatted form shows an empty string
         // instead.
         get { return Sum / Count; }
      }

      /// <summary>
      /// sample standard deviation (0 for a single value)
      /// </summary>
      [XmlIgnore]
      public double StdDev
      {
         get
         {
            if (Count < 2)
               return 0;
            // Sum-of-squares form: values 2 and 4 give Sum 6 and SumSq 20, so (20 - 36/2)/1 = 2
            // and StdDev is √2 ≈ 1.414.
            double variance = (SumSq - Sum * Sum / Count) / (Count - 1);
            // Rounding can leave the variance slightly negative for equal values, so it is clamped
            // to 0 before the root.
            return variance > 0 ? Math.Sqrt(variance) : 0;
         }
      }

      [XmlIgnore]
      public double Range
      {
         get { return Max - Min; }
      }

      public string AverageFormatted { get { return mFormat(Average); } }
      public string StdDevFormatted { get { return mFormat(StdDev); } }
      public string RangeFormatted { get { return mFormat(Range); } }
      public string MinFormatted { get { return mFormat(Min); } }
      public string MaxFormatted { get { return mFormat(Max); } }
      public string SumFormatted { get { return mFormat(Sum); } }

      private string mFormat(double value)
      {
         if (Count == 0)
            return String.Empty;
         // Units follows the FormatSci text directly, with no space between them.
         return Utils.FormatSci(value) + Units;
      }
   }
}
