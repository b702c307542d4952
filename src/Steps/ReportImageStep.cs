/*
 * Copies a named image file into the report and attaches it as a result, after substituting
 * variables in the file name and caption. The SummaryReference attribute string is parsed into a
 * bool that places the image in the summary or the detail section. Cancellation is rethrown, while
 * any other error is logged and makes the step return false.
 */
using System;

namespace TestStepLib.Steps
{
    using System.Xml.Serialization;
    using TestStepLib;

    public class ReportImageStep : TestStep
   {
      public bool DeleteOriginal = true;
      public string Filename = "";
      public string Caption = "";

        #region "mSummaryRef"
        [XmlAttribute("SummaryReference")]
        public string mSummaryRef = "false";
        #endregion

      public override bool ImplementPerformStep()
      {
          bool successful = false;
          bool summaryRef = false;
          TranslateParam(mSummaryRef, ref summaryRef);
          try
          {
              ReportImageFile(Eval.SubstituteVars(Filename), Eval.SubstituteVars(Caption), true, DeleteOriginal, summaryRef);
              successful = true;
          }
          catch (Test.UserCancelledTestException e)
          {
              throw e;
          }
          catch (Exception e)
          {
              AppDebug.DoException(e, "Error adding image file to report\n" + Filename);
          }
          return successful;
      }
   }
}
