using System;
using System.IO;
using System.Xml;
using TestStepLib.Objects;

namespace TestStepLib
{
   /// <summary>
   /// Brings a saved report (report.dat) written in an older data format up to the
   /// current one, in place, before the reporter loads it.
   /// </summary>
   public class DataFormatConverter
   {
      /// <summary>
      /// LegacyVersionNoTrials: each result holds one set of References, no trials
      /// (files without a DataFormat element). LegacyVersionMultiTrials: results with
      /// TrialResults (the current format).
      /// </summary>
      public enum eDataFormat { LegacyVersionNoTrials, LegacyVersionMultiTrials }

      private const string DATA_FORMAT_ELEMENT = "DataFormat";
      private ComplianceReporter mReporter;

      public DataFormatConverter(ComplianceReporter reporter)
      {
         mReporter = reporter;
      }

      public void BringDataFormatUpToDate(string applicationName, string reportFile)
      {
         if (!File.Exists(reportFile))
            return;

         XmlDocument xmlDoc = new XmlDocument();
         xmlDoc.XmlResolver = null;
         xmlDoc.Load(reportFile);

         eDataFormat format = GetDataFormat(xmlDoc);
         if (format == ComplianceReporter.CurrentDataFormat)
            return;

         AppDebug.Trace(applicationName + ": converting " + reportFile + " from data format " + format + " to " + ComplianceReporter.CurrentDataFormat + "\n");
         if (format == eDataFormat.LegacyVersionNoTrials)
            XmlTransformNoTrialsToExplicitTrials.TransformDocument(xmlDoc);

         XmlNode formatNode = xmlDoc.DocumentElement.SelectSingleNode(DATA_FORMAT_ELEMENT);
         if (formatNode == null)
            formatNode = XmlDocumentHelper.CreateChildElement(xmlDoc, xmlDoc.DocumentElement, DATA_FORMAT_ELEMENT);
         formatNode.InnerText = ComplianceReporter.CurrentDataFormat.ToString();

         xmlDoc.Save(reportFile);
         mReporter.DataFormat = ComplianceReporter.CurrentDataFormat;
      }

      /// <summary>
      /// The format a report document is written in (no DataFormat element: the oldest).
      /// </summary>
      public static eDataFormat GetDataFormat(XmlDocument xmlDoc)
      {
         XmlNode formatNode = xmlDoc.DocumentElement.SelectSingleNode(DATA_FORMAT_ELEMENT);
         if (formatNode == null)
            return eDataFormat.LegacyVersionNoTrials;
         return (eDataFormat)Enum.Parse(typeof(eDataFormat), formatNode.InnerText);
      }
   }
}
