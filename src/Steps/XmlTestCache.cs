/*
 * Lazily deserializes test list files from the config directory and caches each parsed list by
 * file name, so repeated lookups of a test by header tag skip re-reading the file. Instance
 * creates one shared cache on first access, and ClearCache forces files to be read again.
 */
using System.Collections;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// pulls a test from an xml file without having to re-deserialize
    /// the xml file for each test step execution.
    /// </summary>
    public class XmlTestCache
    {
        private static XmlTestCache msTheTestCache = null;

        private Hashtable mXmlFileCache = new Hashtable();

        public XmlTestCache()
        {
        }

        public void ClearCache()
        {
            this.mXmlFileCache.Clear();
        }

        public Test GetTest(string TestTag, string Filename)
        {
            Test retTest = null;
            TestList testFileObj = null;

            // A file whose load produced null does not count as cached, so it is read again on the
            // next call.
            if (this.mXmlFileCache[Filename] != null)
            {
                testFileObj = this.mXmlFileCache[Filename] as TestList;
            }
            else
            {
                testFileObj = (TestList)Utils.GetObjectFromFile(typeof(TestList), Settings.GetInstance().ConfigDir, Filename, CustomTypes.TypeArray);
                this.mXmlFileCache[Filename] = testFileObj;
            }

            foreach (Test subTest in testFileObj.Tests)
            {
                if (subTest.Header.Tag == TestTag)
                {
                    retTest = subTest;
                    break;
                }
            }

            // Null when no test in the file has the tag; when tags are duplicated, the first match
            // wins.
            return retTest;
        }

        public static XmlTestCache Instance
        {
            get
            {
                if (msTheTestCache == null)
                {
                    msTheTestCache = new XmlTestCache();
                }
                return msTheTestCache;
            }
        }
    }
}
