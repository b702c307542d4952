/*
 * Holds a test's numeric id, display name and exclusion-predicate container, and gives it value
 * equality on id and name. Two instances with the same id and name are equal even when their
 * predicates differ, and the hash uses only the id, so equal instances always hash alike.
 */
using System;

namespace TestStepLib.TestPlan
{
    public class TestInfo
    {
        private int mTestId;
        private string mTestName;
        private PermutationPredicateContainer mExclusionPredicates = new PermutationPredicateContainer();

        public TestInfo(){}
        /// <summary>
        /// Copies id and name, and takes the predicate container from right's Clone() call instead
        /// of reusing right's reference.
        /// </summary>
        public TestInfo(TestInfo right)
        {
            mTestId = right.TestId;
            mTestName = right.TestName;
            mExclusionPredicates = right.ExclusionPredicates.Clone();
        }

        /// <summary>
        /// Stores the given predicate container reference without cloning it.
        /// </summary>
        public TestInfo(int testId, string testName, PermutationPredicateContainer exclusionPredicates)
        {
            mTestId = testId;
            mTestName = testName;
            mExclusionPredicates = exclusionPredicates;
        }

        public int TestId
        {
            get { return mTestId; }
            set { mTestId = value; }
        }
        public string TestName
        {
            get { return mTestName; }
            set { mTestName = value; }
        }
        public PermutationPredicateContainer ExclusionPredicates
        {
            get { return mExclusionPredicates; }
            set { mExclusionPredicates = value; }
        }

        public override string ToString()
        {
            return TestName;
        }

        /// <summary>
        /// Null, or an object whose runtime type differs (a subclass included), is never equal;
        /// otherwise id and name decide.
        /// </summary>
        public override bool Equals(object right)
        {
            if (right == null)
                return false;
            if (Object.ReferenceEquals(this, right))
                return true;
            if (this.GetType() != right.GetType())
                return false;
            return mCompareMembers(this, right as TestInfo);
        }

        public override int GetHashCode()
        {
            return this.TestId.GetHashCode();
        }
        private static bool mCompareMembers(TestInfo left, TestInfo right)
        {
            return left.TestId == right.TestId
                && left.TestName == right.TestName;
        }
    }
}
