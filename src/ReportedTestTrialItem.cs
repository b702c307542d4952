using System;
using System.Xml.Serialization;
using AgtAppUtilClass;
using TestStepLib.Steps;

namespace TestStepLib
{
    /// <summary>
    /// storage for all of the data for a single pop-up TestStep
    /// This data can appear (in the saved XML file) as multiple
    /// Trials within a TestStep.  This allows a Script writer to
    /// create steps that can essentially embody an entire file,
    /// Each Trial within a TestStep needs to be handled more-or-less
    /// individually, without having access to internal TestStep details.
    /// </summary>
    [XmlRoot("Result")]
    public class ReportedTestTrialItem
    {
        /// <summary>
        /// Standard .NET grouping with up to four optional decimals; 1234567.891234 formats as
        /// "1,234,567.8912" and 5 as "5".
        /// </summary>
        public const string FormatStr = "#,##0.####";
        /// <summary>
        /// usually reflects the constructor's setting of
        /// line by line data is simple straight text output,
        /// so needs a fixed-width font
        /// Given the constructor, which always sets IsFixedWidthText to cstep.code, assigning it probably won't work...
        /// </summary>
        public bool IsFixedWidthText = false;
        /// <summary>
        /// historical artifact, to be depreciated
        /// </summary>
        public int StepNum;
        /// <summary>
        /// units matter, unless we are outputting a string
        /// </summary>
        public string Units = System.String.Empty;
        /// <summary>
        /// NaN means no numeric actual value was supplied; the constructor copies whatever the step
        /// holds.
        /// </summary>
        public double DoubleActualValue = System.Double.NaN;
        public string ActualText;
        public string ActualDescriptorNoSummary;
        public string ActualDescriptor;
        public string ActualValue;
        public string DescriptorTag;
        public string ShortDescriptorTag;
        public bool InsertAtFront = false;
        private string mImageFile = null;
        public string ImageFile
        {
            get
            {
                return mImageFile;
            }
            set
            {
                mImageFile = value;
            }
        }
        private bool mAccumulateStatistics;
        private string mImageCaption;
        private string mReportImageDescription;

        //Link
        public string LinkText = "";
        public string LinkFile = "";

        /// <summary>
        /// This controls how the trial result is reported
        /// </summary>
        public bool IsSummaryReference = true;

        /// <summary>
        /// This is a duplicate of ComplianceTest.cs' itemized constructor.  I was refactoring that function to take in ism 
        /// instead of cst.  Since the ism is given to a new ReportedTestTrialItem instance again, I realized I needed the
        /// constructor refactored to be split in two.  But after splitting the constructor, I realized I'd be using identical
        /// code twice to do one job - hence, this fcn.
        /// </summary>
        /// <param name="cstep"></param>
        public ReportedTestTrialItem(ComplianceStep cstep)
        {
            Evaluator e = Evaluator.Instance;

            DescriptorTag = e.SubstituteVars(cstep.GetTestDescriptor(e, cstep));

            string evaledActDescriptor = e.SubstituteVars(cstep.ActualDescriptor);

            ActualDescriptor = Utils.CopyString(evaledActDescriptor);

            // This must run after the evaluator is obtained. It fills ActualValue from either the
            // numeric expression or the substituted text, never both.
            mSetActualValue(e, cstep);

            Units = cstep.Units;
            ImageFile = cstep.Imagefile;
            IsSummaryReference = cstep.SummaryReference;
            InsertAtFront = cstep.InsertAtFront;
            DoubleActualValue = cstep.DoubleActualValue;
            ImageCaption = Utils.CopyString(cstep.ImageCaption);
            AccumulateStatistics = cstep.AccumulateStatistics;
            ReportImageDescription = Utils.CopyString(cstep.ReportImageDescription);

            // Link fields are copied only when the step names a non-empty link file; otherwise
            // both stay "".
            if ((cstep.LinkFile != null) && (cstep.LinkFile != ""))
            {
                LinkFile = cstep.LinkFile;
                LinkText = cstep.LinkText;
            };

            ReportImageDescription = Utils.CopyString(cstep.ReportImageDescription);
            // This overrides any default, so a constructed item's fixed-width flag always follows
            // the step.
            IsFixedWidthText = cstep.code;
            // ImageFile is assigned a second time here, so this copy is the value that remains.
            ImageFile = Utils.CopyString(cstep.Imagefile);
        }
        public bool AccumulateStatistics
        {
            get { return mAccumulateStatistics; }
            set { mAccumulateStatistics = value; }
        }


        /// <summary>
        /// Key in xml file is "ImageCaption"
        /// </summary>
        //Attributes
        public string ImageCaption
        {
            // Only null triggers the fallback, and an empty caption is returned as is. A null
            // caption yields ActualDescriptor.
            get
            {
                if (mImageCaption != null)
                {
                    return mImageCaption;
                }
                return ActualDescriptor;
            }
            set { mImageCaption = value; }
        }
        public string SummaryActualDescriptor
        {
            get
            {
                // With an image this returns ReportImageDescription, which falls back through
                // ImageCaption to ActualDescriptor; without an image it returns ActualDescriptor.
                if (mImageFile != null && mImageFile != "")
                {
                    return ReportImageDescription;
                }
                return ActualDescriptor;
            }
        }
        //Elements
        public string ReportImageDescription
        {
            get
            {
                // Fallback chain: the description, then the caption, then ActualDescriptor. Again
                // only null falls through.
                if (mReportImageDescription != null)
                {
                    return mReportImageDescription;
                }
                return ImageCaption;
            }
            set { mReportImageDescription = value; }
        }

        //Property
        private bool mHasImage
        {
            get { return (ImageFile != null && ImageFile != string.Empty); }
        }

        public bool HasImage
        {
            get { return (ImageFile != null && ImageFile != string.Empty); }
        }

        /// <summary>
        /// These two flags are mutually exclusive, and both are false when IsSummaryReference is
        /// false.
        /// </summary>
        public bool IsSummaryNonStatisticReference
        {
            get { return IsSummaryReference && !AccumulateStatistics; }
        }
        public bool IsSummaryStatisticReference
        {
            get { return IsSummaryReference && AccumulateStatistics; }
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; fields keep their initialisers.
        /// </summary>
        public ReportedTestTrialItem()
        {

        }

        private void mAssertValidActual()
        {
            // Null and empty both count as absent. The check throws only when this instance
            // already has both values.
            bool hasText = !(ActualText == null || ActualText == System.String.Empty);
            bool hasValue = !(ActualValue == null || ActualValue == System.String.Empty);

            if (hasValue)
            {
                if (hasText)
                {
                    String errMsg = "A compliance step cannot have both ActualText and an SummaryActualValue";
                    throw new System.Exception(errMsg);
                }
            }
        }
        private void mSetActualValue(Evaluator e, ComplianceStep cs)
        {
            int digits = ComplianceStep.GetPrecisionDigits(cs);

            mAssertValidActual();

            if (cs.IsNumeric == true)
            {
                // The expression is evaluated, formatted to the step's precision digits, and the
                // step's units are appended directly.
                double dblActual = e.Evaluate(cs.ActualValue);

                ActualValue = Utils.FormatSci(dblActual, digits) + cs.GetUnits();
            }
            else
            {
                // Non-numeric steps report the step's ActualText after variable substitution.
                ActualValue = e.SubstituteVars(cs.ActualText);
            }
        }
    }
}
