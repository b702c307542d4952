/*
 * Tree node of a permutation plan: each branch holds a value, a nullable pass flag and,
 * optionally, the name of a variable whose values form its sub-branches.
 * RecursiveGetCompletionStatus walks the tree depth first and folds each leaf's result into one
 * shared PermutationCompletionStatus.
 */
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
    public class PermutationBranch
    {
        /// <summary>
        /// Null means the permutation has not run; true or false records its outcome.
        /// </summary>
        private bool? mPassed;

        private string mSubBranchVarName;

        private List<PermutationBranch> mSubBranches = new List<PermutationBranch>();

        private string mValue = string.Empty;

        public PermutationBranch()
        {
        }

        public PermutationBranch(string value)
        {
            this.mValue = value;
        }

        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public bool? Passed
        {
            get { return mPassed; }
            set { mPassed = value; }
        }

        public string SubBranchVarName
        {
            get { return mSubBranchVarName; }
            set { mSubBranchVarName = value; }
        }

        public List<PermutationBranch> SubBranches
        {
            get { return mSubBranches; }
            set { mSubBranches = value; }
        }

        /// <summary>
        /// A leaf needs a non-empty value and no sub-branch variable. A node with an empty value is
        /// never a leaf, so its sub-branch list is walked even when that list is empty.
        /// </summary>
        public bool IsLeaf()
        {
            return !string.IsNullOrEmpty(this.mValue) && string.IsNullOrEmpty(this.mSubBranchVarName);
        }

        /// <summary>
        /// Only ever writes true to the Any flags and false to AllPermutationsRan, so their
        /// starting values come from the caller. For example, leaves with true and null set
        /// AnyPermutationRan and AnyPermutationPassed and clear AllPermutationsRan.
        /// </summary>
        public void RecursiveGetCompletionStatus(PermutationCompletionStatus completionStatus)
        {
            if (IsLeaf())
            {
                if (mPassed != null)
                {
                    completionStatus.AnyPermutationRan = true;

                    if ((bool) mPassed) completionStatus.AnyPermutationPassed = true;
                    else completionStatus.AnyPermutationFailed = true;
                }
                else
                {
                    completionStatus.AllPermutationsRan = false;
                }
            }
            else
            {
                foreach (PermutationBranch branch in mSubBranches)
                {
                    branch.RecursiveGetCompletionStatus(completionStatus);
                }
            }
        }
    }
}
