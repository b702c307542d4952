/*
 * Answers lookups between parent and child test ids using a test map deserialized from XML. In
 * that map, each Map ties a parent id to a tree of Variables whose Values lead either to a child
 * id or to a nested Variable. Initialize must run first: it records the parent ids, and
 * GetActiveChildId and GetChildTestIdsForParent treat any id outside that record as an ordinary
 * test that maps to itself. GetActiveChildId picks one child by reading variables from the shared
 * Config instance, while the other lookups walk the whole tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib.TestPlan
{
    public class TestMapSet
    {
        private readonly List<Int32> mParentTestIds = new List<Int32>();

        [XmlArray("Maps")]
        [XmlArrayItem("Map")]
        public Map[] Maps;

        /// <summary>
        /// Rejects a file in which two Maps share a parent id with a FormatException, so after it
        /// succeeds each parent id has one Map.
        /// </summary>
        public void Initialize()
        {
            foreach (Map map in Maps)
            {
                if (mParentTestIds.Contains(map.ParentTestId))
                    throw new FormatException("In testmap.xml, Map parentid=" + map.ParentTestId + " is listed more than once.");
                mParentTestIds.Add(map.ParentTestId);
            }
        }

        /// <summary>
        /// Returns the parent id of the first Map whose tree holds childTestId as a numeric
        /// childid. For example, with Map parentid=100 listing childids 101 and 102, an argument of
        /// 102 gives 100 and 50 gives 50. Does not need Initialize.
        /// </summary>
        public int GetParentTestId(int childTestId)
        {
            foreach (Map map in Maps)
            {
                bool wasFound = mRecursiveSearchForChildId(map.MapVariable, childTestId);
                if (wasFound)
                    return map.ParentTestId;
            }
            return childTestId;// childTestId wasn't found in a permutation. It must be the parent test id itself.
        }

        /// <summary>
        /// Gives the id itself for a non-parent, -1 when the top Variable's name reads as an empty
        /// configuration value, and otherwise the child selected by configuration; a branch with no
        /// selected Value raises ArgumentException.
        /// </summary>
        public int GetActiveChildId(int permutationParentId)
        {
            // If permutationParentId is a "parent" Test ID, handle the possibility of multiple permutations.
            if (!mParentTestIds.Contains(permutationParentId))
                return permutationParentId;

            foreach (Map map in Maps)
            {
                if (map.ParentTestId != permutationParentId)
                    continue;

                int result = mRecursiveSearchForActiveChildId(
                                map.MapVariable,
                                "ID " + map.ParentTestId);

                if (result == -2) // This is the value we return if  "Variable name="" is empty -- there is no variable name to test in testmap.xml
                    return -1;

                if (result == -1)
                    throw new ArgumentException();
                return result;
            }
            // Reached only if Initialize recorded the id but no Map in Maps carries it.
            throw (new SystemException("Internal error: failed to process parentID " + permutationParentId));
        }

        /// <summary>
        /// Collects every childid in the parent's tree in depth-first document order; a plain test
        /// id comes back as a one-element list holding itself. A non-numeric childid surfaces as a
        /// FormatException naming the parent.
        /// </summary>
        public List<int> GetChildTestIdsForParent(int permutationParentId)
        {
            List<int> pChildIds = new List<int>();

            // If permutationParentId is a normal test id (not a permutations parent),
            // just return that.  It has no children.
            if (!mParentTestIds.Contains(permutationParentId))
            {
                pChildIds.Add(permutationParentId);
                return pChildIds;
            }

            foreach (Map map in Maps)
            {
                if (map.ParentTestId != permutationParentId)
                    continue;
                try
                {
                    mRecursiveSearchForAllChildIds(map.MapVariable, ref pChildIds);
                }
                catch (FormatException)
                {
                    throw new FormatException("In testmap.xml, Map parentid=" + map.ParentTestId + " is improperly formatted.");
                }

            }
            return pChildIds;
        }

        /// <summary>
        /// Lists the Variable/Value name pairs leading to childId, innermost first, because each
        /// level adds its pair only after the deeper call reports a match. For Rate=Fast leading to
        /// Mode=A leading to childid 7, the result is (Mode, A) then (Rate, Fast). An id that
        /// appears as no childid yields an empty list.
        /// </summary>
        public List<PermutationTerm> GetRequiredPermutationTermsForChild(int childId)
        {
            List<PermutationTerm> requiredTerms = new List<PermutationTerm>();

            int parentId = this.GetParentTestId(childId);

            foreach (Map map in Maps)
            {
                if (map.ParentTestId != parentId)
                    continue;
                try
                {
                    mRecursiveSearchForChildsRequiredPermutationTerms(childId, map.MapVariable, requiredTerms);
                }
                catch (FormatException excep)
                {
                    throw new FormatException("In testmap.xml, Map parentid=" + map.ParentTestId + " is improperly formatted. " + excep.Message);
                }
            }

            return requiredTerms;
        }

        /// <summary>
        /// A Value with a childid is judged only by that id and its embedded Variable is not
        /// searched; childids that do not parse as integers are skipped instead of failing the
        /// search.
        /// </summary>
        private bool mRecursiveSearchForChildId(MapVariable mapVariable, int permutationChildId)
        {
            foreach (MapValue mapValue in mapVariable.MapValues)
            {
                if (mapValue.ChildTestId != null)
                {
                    int result;
                    try
                    {
                        result = int.Parse(mapValue.ChildTestId);
                        if (result == permutationChildId)
                            return true;
                    }
                    catch (FormatException)
                    {
                        continue;
                    }
                }
                else if (mapValue.EmbeddedMapVariable != null)
                {
                    bool wasFound = mRecursiveSearchForChildId(mapValue.EmbeddedMapVariable, permutationChildId);
                    if (wasFound)
                        return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Unlike the search above, visits both a Value's childid and its embedded Variable, and
        /// lets integer parse errors reach the caller.
        /// </summary>
        private static void mRecursiveSearchForAllChildIds(MapVariable mapVariable, ref List<int> result)
        {
            foreach (MapValue mapValue in mapVariable.MapValues)
            {
                if (mapValue.ChildTestId != null)
                {
                    int childID = Int32.Parse(mapValue.ChildTestId);
                    result.Add(childID);
                }

                if (mapValue.EmbeddedMapVariable != null)
                {
                    mRecursiveSearchForAllChildIds(mapValue.EmbeddedMapVariable, ref result);
                }

            }
        }

        /// <summary>
        /// Follows one path: a Value counts as selected when the configuration variable named after
        /// it equals the text 1.0, and the first selected Value decides. cumulativePath builds
        /// error context such as ID 100, Variable Rate, Value Fast. Returns -1 when nothing is
        /// selected, including a Variable with no Values.
        /// </summary>
        private int mRecursiveSearchForActiveChildId(MapVariable pVar, String cumulativePath)
        {
            foreach (MapValue pMapValue in pVar.MapValues)
            {
                // Checked inside the loop, so -2 comes back before any Value is examined whenever
                // the configuration variable named after this Variable is empty.
                if (Config.GetInstance().GetVariable(pVar.Name) == "")
                    return -2; // This must be handled seperately, since some tests have empty variable names.

                if (Config.GetInstance().GetVariable(pMapValue.Name) != "1.0")
                    continue;
               
                cumulativePath += ", Variable " + pVar.Name + ", Value " + pMapValue.Name;
               
                if (pMapValue.ChildTestId != null)
                {
                    int childId;
                    try
                    {
                        childId = int.Parse(pMapValue.ChildTestId);
                    }
                    catch (FormatException)
                    {
                        throw new FormatException("In testmap.xml, " + cumulativePath + " has an invalid testID: " + pMapValue.ChildTestId);
                    }
                    return childId;
                }
                else if (pMapValue.EmbeddedMapVariable != null)
                {
                    return mRecursiveSearchForActiveChildId(pMapValue.EmbeddedMapVariable, cumulativePath);
                }
                else
                {
                    throw new FormatException("In testmap.xml, " + cumulativePath + " provides neither a childid nor an embedded Variable (case sensitive)");
                }
            }
            return -1;
        }


        /// <summary>
        /// Note: This function only returns true when childId is a 
        /// leaf node (i.e. not a parent test)
        /// </summary>
        private static bool mRecursiveSearchForChildsRequiredPermutationTerms(
            int childId,
            MapVariable pVar,
            List<PermutationTerm> requiredTerms)
        {
            // IsValid demands an embedded Variable whenever childid is null, so the recursion
            // below never receives null from a Value that passed.
            foreach (MapValue pMapValue in pVar.MapValues)
            {
                if (!pMapValue.IsValid())
                    throw new FormatException(pMapValue.GetInvalidStateDescription());

                PermutationTerm term = new PermutationTerm(pVar.Name, pMapValue.Name);

                bool wasFound = false;
                // If the MapValue resolves to a leafnode, check if childId matches it
                if (pMapValue.ChildTestId == null)
                {
                    wasFound = mRecursiveSearchForChildsRequiredPermutationTerms(
                                childId,
                                pMapValue.EmbeddedMapVariable,
                                requiredTerms);
                }
                else
                {
                    // Matches on exact text, so a childid written as 07 does not match 7.
                    wasFound = (pMapValue.ChildTestId == childId.ToString());
                }

                if (wasFound)
                {
                    requiredTerms.Add(term);
                    return true;
                }
            }
            return false;
        }





        /// <summary>
        /// A Map element has a parentid attribute and one Variable; a Variable has a name attribute
        /// and a Values list of Value items; a Value has a name and either a childid element or a
        /// nested Variable.
        /// </summary>
        public class Map
        {
            [XmlAttribute("parentid")]
            public int ParentTestId;

            [XmlElement("Variable")]
            public MapVariable MapVariable;
        }

        public class MapVariable
        {
            [XmlAttribute("name")]
            public string Name;

            [XmlArray("Values")]
            [XmlArrayItem("Value")]
            public MapValue[] MapValues;
        }

        public class MapValue
        {
            [XmlAttribute("name")]
            public string Name;

            [XmlElement("childid")]
            public string ChildTestId;

            [XmlElement("Variable")]
            public MapVariable EmbeddedMapVariable;

            /// <summary>
            /// Valid when the Value has a name and either a non-empty childid or an embedded
            /// Variable; GetInvalidStateDescription reports which rule failed, or an empty string
            /// when neither did.
            /// </summary>
            public bool IsValid()
            {
                if (string.IsNullOrEmpty(this.Name))
                    return false;

                if (string.IsNullOrEmpty(this.ChildTestId) && EmbeddedMapVariable == null)
                    return false;

                return true;
            }

            public string GetInvalidStateDescription()
            {
                if (string.IsNullOrEmpty(this.Name))
                    return "No name provided.";
                if (string.IsNullOrEmpty(this.ChildTestId) && EmbeddedMapVariable == null)
                    return "Has neither a child test ID nor an embedded map variable";
                return string.Empty;
            }

        }

    }
}
