/*
 * Upgrades a test-results XML document in place from a layout with no trials to one with a single
 * explicit trial. TransformDocument selects Reference nodes and then Result nodes, and runs a
 * series of per-node delegates over them through XmlDocumentHelper.TransformNodeList; each
 * delegate appends elements to the node it is given. The passes depend on each other's output, so
 * their order matters: the reference stats read the DoubleActualValue written by the first pass.
 * The static counter mCount is shared by mCreateRefStats and mCreateRefStat to number the stats.
 */
using System.Xml;

namespace TestStepLib.Objects
{
    public class XmlTransformNoTrialsToExplicitTrials
    {
        public XmlTransformNoTrialsToExplicitTrials()
        {}

        static XmlDocumentHelper.NodeTransformDelegate dlgtOldToNewReference = new XmlDocumentHelper.NodeTransformDelegate(mOldToNewReference);
        static XmlDocumentHelper.NodeTransformDelegate dlgtAddNumTrials1    = new XmlDocumentHelper.NodeTransformDelegate(mAddNumTrials1);
        static XmlDocumentHelper.NodeTransformDelegate dlgtCopyReferencesToOverallReferences = new XmlDocumentHelper.NodeTransformDelegate(mCopyReferencesToOverallReferences);
        static XmlDocumentHelper.NodeTransformDelegate dlgtCreateTrialResults = new XmlDocumentHelper.NodeTransformDelegate(mCreateTrialResults);
        static XmlDocumentHelper.NodeTransformDelegate dlgtCreateRefStats = new XmlDocumentHelper.NodeTransformDelegate(mCreateRefStats);

        public static void TransformDocument(XmlDocument xmlDoc)
        {
            XmlNode root = xmlDoc.DocumentElement;
            XmlNodeList listOfNodes;

            // References are converted first so that each one carries DoubleActualValue before
            // mCreateRefStats reads it in the last pass.
            listOfNodes = root.SelectNodes(@"descendant::TestResults/Result/References/Reference");
            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtOldToNewReference);

            listOfNodes = root.SelectNodes(@"descendant::TestResults/Result");
            // The same conversion is applied to the Result nodes themselves, so they get the same
            // added fields as their references.
            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtOldToNewReference);

            // The same Result list is reused for the remaining passes in this order: NumTrials,
            // OverallReferences, TrialResults, then ReferenceStats. TrialResults runs after
            // NumTrials so that the new NumTrials leaf is among the children copied into the
            // trial.
            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtAddNumTrials1);
            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtCopyReferencesToOverallReferences);
            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtCreateTrialResults);

            XmlDocumentHelper.TransformNodeList(xmlDoc, listOfNodes, TestStepLib.Objects.XmlTransformNoTrialsToExplicitTrials.dlgtCreateRefStats);
        }

        /// <summary>
        /// Zero-based position of the ReferenceStat being written; mCreateRefStats resets it for
        /// each Result, and mCreateRefStat writes it as OrderNum.
        /// </summary>
        static int mCount = 0;

        #region ReferenceStats
        /// <summary>
        /// Appends a ReferenceStats element to a Result, with one ReferenceStat for each
        /// References/Reference child in document order; with three references the OrderNum values
        /// are 0, 1 and 2. A Result with no references gets an empty ReferenceStats.
        /// </summary>
        static void mCreateRefStats(XmlDocument xmlDoc, XmlNode nodeResult)
        {
            XmlNode nodeRefStats = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "ReferenceStats");

            XmlNodeList nodeRefList = nodeResult.SelectNodes(@"References/Reference");
            mCount = 0;
            foreach (XmlNode nodeRef in nodeRefList)
            {
                mCreateRefStat(xmlDoc, nodeRefStats, nodeRef);
                mCount += 1;
            }

        }
        /// <summary>
        /// Writes the statistics of a single sample because each reference holds one value: for a
        /// DoubleActualValue of 2.5, the sum, min and max are 2.5, the sum of squares is 6.25 and
        /// the count is 1. Tag and Name both take the ActualDescriptor text.
        /// </summary>
        static void mCreateRefStat(XmlDocument xmlDoc, XmlNode nodeRefStats, XmlNode nodeReference)
        {
            XmlNode nodeRefStat = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeRefStats, "ReferenceStat");
            double doubleValue = XmlDocumentHelper.GetDoubleChildElementValue(nodeReference, "DoubleActualValue");
            string descriptorValue = XmlDocumentHelper.GetChildElementText(nodeReference, "ActualDescriptor");
            string mSum = doubleValue.ToString();
            string mSumSq = (doubleValue * doubleValue).ToString();

            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Tag", descriptorValue);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Name", descriptorValue);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSum", mSum);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSumSq", mSumSq);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMin", mSum);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMax", mSum);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mCount", "1");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "OrderNum", mCount.ToString());
        }
        #endregion ReferenceStats

        #region TrialResults
        /// <summary>
        /// Wraps the Result's existing data as trial 0. It builds TrialResults/Reference holding
        /// TrialNum, the Result's leaf children, and copies of its references under
        /// TrialReferences, each renamed TrailReference.
        /// </summary>
        static void mCreateTrialResults(XmlDocument xmlDoc, XmlNode nodeResult)
        {
            XmlNode nodeTrialResults = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "TrialResults");
            XmlNode nodeReference    = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrialResults, "Reference");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeReference, "TrialNum", "0");
            XmlNode nodeReferences = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeReference, "TrialReferences");

            //Copy any child node of the Result that has no children to the new <Reference>
            XmlDocumentHelper.CopyNodeListTo(xmlDoc, nodeResult, "*[count(*)=0]", nodeReference);
            XmlDocumentHelper.CopyNodeListAndRenameTo(xmlDoc, nodeResult, @"References/Reference", @"TrailReference", nodeReferences);
        }
        #endregion TrialResults

        #region Copy References
        static void mCopyReferencesToOverallReferences(XmlDocument xmlDoc, XmlNode node)
        {
            XmlDocumentHelper.CopyChildNode(xmlDoc, node, "References", "OverallReferences");
        }
        #endregion Copy References

        #region NumTrials
        /// <summary>
        /// Each converted Result has exactly one trial, which matches the single TrialNum 0 that
        /// mCreateTrialResults writes.
        /// </summary>
        static void mAddNumTrials1(XmlDocument xmlDoc, XmlNode node)
        {
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "NumTrials", "1");
        }
        #endregion NumTrials

        #region Ordering Of Reference Nodes
        /// <summary>
        /// Adds numeric forms of Margin and of ActualValue, where ActualValue is read as a value
        /// with units. It marks the node as neither a summary reference nor a source of summary
        /// statistics, and reuses ActualDescriptor as both the image caption and the report image
        /// description.
        /// </summary>
        static void mOldToNewReference(XmlDocument xmlDoc, XmlNode node)
        {
            double doubleMargin      = XmlDocumentHelper.GetDoubleChildElementValue(node, "Margin");
            double doubleActualValue = XmlDocumentHelper.GetDoubleChildElementValueFromDoubleWithUnits(node, "ActualValue");

            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "DoubleMargin", doubleMargin.ToString());
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "DoubleActualValue", doubleActualValue.ToString());

            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "SummaryReference", "false");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "ComputeSummaryStats", "false");

            XmlDocumentHelper.CopyChildNode(xmlDoc, node, "ActualDescriptor", "ImageCaption");
            XmlDocumentHelper.CopyChildNode(xmlDoc, node, "ActualDescriptor", "ReportImageDescription");
        }
        #endregion Ordering Of Reference Nodes
    } //XmlTransformNoTrialsToExplicitTrials
} //TestStepLib.Objects
