using System.Collections.Generic;
using System.Text;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Tree structure to represent all the possible permutations for a test.
    /// Each branch of the tree represents a setting (e.g. proc.mode = 201) and the leaf nodes 
    /// of the tree are permutation results (pass or fail). Each permutation is a unique combination
    /// of settings. 
    /// </summary>
    public class TestPermutationTree
    {
        #region Fields

        private const int DefaultSpacesPerIndentLevel = 4;

        /// <summary>
        /// Null after the default constructor. Trunk must be set before any method here is called,
        /// since they all start from it.
        /// </summary>
        private PermutationBranch mTrunk;
        private readonly PermutationPredicateContainer mExclusionPredicates = new PermutationPredicateContainer();

        #endregion Fields

        #region Construction

        /// <summary>
        /// Default settings tree constructor
        /// </summary>
        public TestPermutationTree()
        {
        }

        /// <summary>
        /// Settings tree constructor
        /// </summary>
        /// <param name="exclusionPredicates"></param>
        public TestPermutationTree(PermutationPredicateContainer exclusionPredicates)
        {
            mExclusionPredicates = new PermutationPredicateContainer(exclusionPredicates);
            mTrunk = new PermutationBranch();
        }

        #endregion Construction

        #region Public Properties
        /// <summary>
        /// Tree trunk. Represents Test Settings. This object contains all branches of the tree.
        /// </summary>
        public PermutationBranch Trunk
        {
            get { return mTrunk; }
            set { mTrunk = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Creates a string representation of all possible permutations 
        /// (displays every level of the tree)
        /// </summary>
        /// <returns>String</returns>
        public override string ToString()
        {
            return mRecursiveToString(mTrunk, 1);
        }

        /// <summary>
        /// Adds tree branches beginning at the trunk and continuing to the final level
        /// of permutations.
        /// </summary>
        public void AddBranches(int levelToCreate, PermutationVariable permutationVariable, PermutationPredicateContainer rejectedPermutations)
        {
            // Level 1 fills the trunk directly and nothing is pruned, so if every value is
            // excluded the trunk is left without branches.
            if (levelToCreate == 1)
            {
                mRecursiveAddBranches(mTrunk, levelToCreate, 0, permutationVariable, new Permutation(), rejectedPermutations);
            }
            else
            {
                // need to collect branches to be deleted in separate list to avoid modifying collection while iterating
                List<PermutationBranch> branchesToDelete = new List<PermutationBranch>();

                // Each trunk value starts its own path. The path terms are passed down so
                // exclusion predicates can test the full combination.
                foreach (PermutationBranch branch in mTrunk.SubBranches)
                {
                    Permutation currentPermutation = new Permutation();
                    currentPermutation.Add(new PermutationTerm(mTrunk.SubBranchVarName, branch.Value));
                    mRecursiveAddBranches(branch, levelToCreate, 1, permutationVariable, currentPermutation, rejectedPermutations);

                    // A trunk branch left with no sub-branches has no allowed combination at the
                    // new level and is dropped. Example: with mode A,B and new variable x 1,2,
                    // excluding both B combinations removes B.
                    if (branch.SubBranches.Count == 0)
                    {
                        branchesToDelete.Add(branch);
                    }
                }

                // remove branches collected above
                foreach (PermutationBranch branch in branchesToDelete)
                {
                    mTrunk.SubBranches.Remove(branch);
                }

                // remove subbranch var name at the trunk level if we have 0 subbranches
                if (mTrunk.SubBranches.Count == 0)
                {
                    // An empty name is how the tree marks a branch with no further level.
                    mTrunk.SubBranchVarName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Resets all permutation results in the settings tree
        /// </summary>
        public void ResetAllPermutationResults()
        {
            mRecursiveResetAllPermutationResults(mTrunk);
        }

        /// <summary>
        /// Mark the passed/failed status of a particular permutation of test settings
        /// </summary>
        /// <param name="permuation">Permutation of test settings</param>
        /// <param name="passed">Permutation passed/failed</param>
        public void MarkPermutationResult(Permutation permuation, bool passed)
        {
            bool resultsFound = false;
            // A permutation that matches no path leaves the tree unchanged and raises no error.
            mRecursiveMarkPermutationResult(mTrunk, permuation, new Permutation(), passed, ref resultsFound);
        }

        /// <summary>
        /// Builds string representation of settings required for a test to complete.
        /// Also fills in a settings container with required settings for completion. 
        /// This can be passed to the base test setting initialize method.
        /// </summary>
        /// <param name="settingsRequiredForCompletion">Container with all of the required 
        /// settings for a test to complete all permutations of test settings.</param>
        /// <returns>String representation of settings required for 
        /// a test to complete all permutations of test settings.</returns>
        public string GetRemainingPermutationsMap(PermutationVariableContainer settingsRequiredForCompletion)
        {
            PermutationCompletionStatus completionStatus = new PermutationCompletionStatus();
            mTrunk.RecursiveGetCompletionStatus(completionStatus);

            // When every permutation has run, the container is left untouched and the result is
            // empty.
            if (completionStatus.AllPermutationsRan)
            {
                return string.Empty;
            }

            return mRecursiveGetRemainingPermutationsMap(settingsRequiredForCompletion, mTrunk, 1);
        }

        /// <summary>
        /// Fills in the completion status of the permutations in the tree.
        /// </summary>
        /// <param name="completionStatus">Completion status to fill in.</param>
        public void GetCompletionStatus(PermutationCompletionStatus completionStatus)
        {
            mTrunk.RecursiveGetCompletionStatus(completionStatus);
        }

        /// <summary>
        /// Checks if the tree contains a permutation.
        /// </summary>
        /// <param name="permutation">Permuation to check for.</param>
        /// <returns>True if the tree contains the permutation, false if it does not.</returns>
        public bool ContainsPermutation(Permutation permutation)
        {
            return mRecursiveContainsPermutation(permutation, mTrunk);
        }

        /// <summary>
        /// Converts a tree of test settings to a permutation of test settings
        /// (for use when a test is continued on by user and we need to know how
        /// far along we've gotten)
        /// </summary>
        /// <returns>Permutation of all combinations of test settings in the tree</returns>
        public PermutationVariableContainer ToVariableContainer()
        {
            PermutationVariableContainer result = new PermutationVariableContainer();
            mRecursiveToVariableContainer(mTrunk, result);
            return result;
        }
        #endregion Methods

        #region Privates
        /// <summary>
        /// Recursively adds tree branches to tree
        /// </summary>
        /// <param name="currentBranch">Current branch being worked on</param>
        /// <param name="levelToCreate">Level of the tree we are creating</param>
        /// <param name="currentLevel">Current level we are working on.</param>
        /// <param name="permutationVariable">Current permutation variable we are using to create branches</param>
        /// <param name="currentPermutation">Current permutation term to the variable.</param>
        private void mRecursiveAddBranches(PermutationBranch currentBranch, int levelToCreate, int currentLevel,
            PermutationVariable permutationVariable, Permutation currentPermutation, 
            PermutationPredicateContainer rejectedPredicates)
        {
            // add sub branches to branch
            if (levelToCreate == currentLevel + 1)
            {
                // The trunk counts as level 0, so branches are added when this node is one level
                // above the level being created. Each candidate value is tested with the path so
                // far plus the new term, and only values that pass are kept.
                PermutationVariable verifiedPermutationVariable = new PermutationVariable(permutationVariable.Name);
                foreach (PermutationValue value in permutationVariable.Values)
                {
                    Permutation permutationToTest = new Permutation(currentPermutation);
                    permutationToTest.Add(new PermutationTerm(permutationVariable.Name, value.Name));
                    if (!mExclusionPredicates.IsExcluded(permutationToTest, rejectedPredicates))
                    {
                        verifiedPermutationVariable.Values.Add(new PermutationValue(value.Name));
                    }
                }
                
                // Returning without sub-branches leaves this node for the caller to prune.
                if (verifiedPermutationVariable.Values.Count == 0)
                {
                    return;
                }

                // Values keep the order of permutationVariable.Values.
                currentBranch.SubBranchVarName = verifiedPermutationVariable.Name;
                foreach (PermutationValue value in verifiedPermutationVariable.Values)
                {
                    currentBranch.SubBranches.Add(new PermutationBranch(value.Name));
                }
            }
            else
            {
                // need to collect branches to be deleted in separate list to avoid modifying collection while iterating
                List<PermutationBranch> branchesToDelete = new List<PermutationBranch>();

                // Every path must reach the parent level. A branch that ends short has no
                // sub-branches after the call and is pruned, which can empty its parent in turn.
                foreach (PermutationBranch branch in currentBranch.SubBranches)
                {
                    Permutation updatedPermutation = new Permutation(currentPermutation);
                    updatedPermutation.Add(new PermutationTerm(
                        currentBranch.SubBranchVarName, branch.Value));
                    mRecursiveAddBranches(branch, levelToCreate, currentLevel + 1, permutationVariable, 
                        updatedPermutation, rejectedPredicates);

                    if (branch.SubBranches.Count == 0)
                    {
                        branchesToDelete.Add(branch);
                    }
                }

                // remove branches collected above
                foreach (PermutationBranch branch in branchesToDelete)
                {
                    currentBranch.SubBranches.Remove(branch);
                }

                // remove subbranch var name at this level if we have 0 subbranches
                if (currentBranch.SubBranches.Count == 0)
                {
                    currentBranch.SubBranchVarName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Creates string representation of permutation tree
        /// </summary>
        /// <param name="branch">Current branch on the tree</param>
        /// <param name="indentLevel">Level on the tree</param>
        /// <returns>Generated string</returns>
        private string mRecursiveToString(PermutationBranch branch, int indentLevel)
        {
            StringBuilder treeString = new StringBuilder();
            // Variable names sit at indentLevel, their values one step deeper, and a child
            // variable two steps deeper. From level 1 that is 4, 8 and 12 spaces.
            treeString.Append(new string(' ', indentLevel * DefaultSpacesPerIndentLevel));
            treeString.Append(branch.SubBranchVarName + "\r\n");

            foreach (PermutationBranch subBranch in branch.SubBranches)
            {
                treeString.Append(new string(' ', (indentLevel + 1) * DefaultSpacesPerIndentLevel));
                treeString.Append(subBranch.Value + "\r\n");
                // Only recurses into values that have a further level, so leaves print just their
                // value.
                if (!string.IsNullOrEmpty(subBranch.SubBranchVarName))
                {
                    treeString.Append(mRecursiveToString(subBranch, indentLevel + 2));
                }
            }

            return treeString.ToString();
        }

        /// <summary>
        /// Recursively gets all remaining permutations.
        /// </summary>
        /// <param name="settingsRequiredForCompletion">Container filled with the settings still required</param>
        /// <param name="branch">Current branch on the tree</param>
        /// <param name="indentLevel">Level on the tree</param>
        private string mRecursiveGetRemainingPermutationsMap(PermutationVariableContainer settingsRequiredForCompletion,
            PermutationBranch branch, int indentLevel)
        {
            StringBuilder remainingPermutationsMap = new StringBuilder();
            remainingPermutationsMap.Append(new string(' ', indentLevel * DefaultSpacesPerIndentLevel));
            remainingPermutationsMap.Append(branch.SubBranchVarName + "\r\n");

            // The variable is registered even when none of its values end up listed.
            if (!settingsRequiredForCompletion.ContainsVar(branch.SubBranchVarName))
            {
                settingsRequiredForCompletion.Add(new PermutationVariable(branch.SubBranchVarName));
            }
            PermutationVariable varForSubBranch = settingsRequiredForCompletion.CopyVarInfo(branch.SubBranchVarName);

            foreach (PermutationBranch subBranch in branch.SubBranches)
            {
                PermutationCompletionStatus subBranchCompletionStatus = new PermutationCompletionStatus();
                subBranch.RecursiveGetCompletionStatus(subBranchCompletionStatus);
                // Subtrees with nothing left to run are skipped entirely, values and descendants
                // alike.
                if (!subBranchCompletionStatus.AllPermutationsRan)
                {
                    // A value is listed and required only while its own Passed is unset. Its
                    // descendants are still walked below either way.
                    if (!subBranch.Passed.HasValue)
                    {
                        remainingPermutationsMap.Append(new string(' ', (indentLevel + 1) * DefaultSpacesPerIndentLevel));
                        remainingPermutationsMap.Append(subBranch.Value + "\r\n");
                        // Skips a value already recorded for this variable, for example under
                        // another parent.
                        if (!varForSubBranch.ContainsValue(subBranch.Value))
                        {
                            settingsRequiredForCompletion.Add(branch.SubBranchVarName, subBranch.Value);
                        }
                    }
                    if (!string.IsNullOrEmpty(subBranch.SubBranchVarName))
                    {
                        remainingPermutationsMap.Append(mRecursiveGetRemainingPermutationsMap(
                            settingsRequiredForCompletion, subBranch, indentLevel + 2));
                    }
                }
            }

            return remainingPermutationsMap.ToString();
        }
        
        /// <summary>
        /// Recursively resets the Pass/Fail status of the test permutation tree.
        /// </summary>
        private void mRecursiveResetAllPermutationResults(PermutationBranch permutationBranch)
        {
            // Only leaves are reset; inner branches keep their Passed value.
            if (permutationBranch.IsLeaf())
            {
                permutationBranch.Passed = null;
                return;
            }

            foreach (PermutationBranch subBranch in permutationBranch.SubBranches)
            {
                mRecursiveResetAllPermutationResults(subBranch);
            }
        }

        /// <summary>
        /// Recursively searches the test permutation tree for a permutation, and marks
        /// it as passed or failed
        /// </summary>
        /// <param name="permutationBranch">Current permutation branch.</param>
        /// <param name="targetPermutation">Permutation being searched for.</param>
        /// <param name="currentPermutation">Permuation currently being checked, used to 
        /// create the string target permuation.</param>
        /// <param name="passed">Whether the permuation passed or failed.</param>
        /// <param name="resultsFound">Breaks out of recursion if we already found and 
        /// marked the permutation result we were looking for.</param>
        private void mRecursiveMarkPermutationResult(PermutationBranch permutationBranch, Permutation targetPermutation,
            Permutation currentPermutation, bool passed, ref bool resultsFound)
        {
            foreach (PermutationBranch subBranch in permutationBranch.SubBranches)
            {
                // Set by a deeper call; once the target is marked, this stops the remaining
                // siblings at every level.
                if (resultsFound)
                {
                    return;
                }

                PermutationTerm term = new PermutationTerm(permutationBranch.SubBranchVarName, subBranch.Value);
                // One shared permutation is extended on the way down and trimmed on the way back,
                // so it always holds the path to subBranch.
                currentPermutation.Add(term);

                // Compared at every depth, so a target equal to a path prefix marks that inner
                // branch rather than a leaf.
                if (currentPermutation.IsEqualTo(targetPermutation))
                {
                    // mark the result
                    subBranch.Passed = passed;
                    resultsFound = true;
                    return;
                }

                mRecursiveMarkPermutationResult(subBranch, targetPermutation,
                    currentPermutation, passed, ref resultsFound);

                // remove from permutation 
                // we're done marking this term, move on to the next
                currentPermutation.Remove(term);
            }
        }

        private bool mRecursiveContainsPermutation(Permutation permutation, PermutationBranch branch)
        {
            // if we've reached a leaf node and we haven't returned
            // it means that we've found the permutation
            if (branch.IsLeaf())
            {
                // Reaching a leaf means every level matched, so a trunk with no branches contains
                // any permutation. Terms in the permutation that name no tree level are ignored.
                return true;
            }

            // look through branches for a match
            // once we find a match, continue with the next level of the tree
            foreach (PermutationBranch subBranch in branch.SubBranches)
            {
                PermutationTerm newTerm = new PermutationTerm(branch.SubBranchVarName, subBranch.Value);
                // Only the first matching value is followed; if that path fails, no other sibling
                // is tried.
                if (permutation.Contains(newTerm))
                {
                    return mRecursiveContainsPermutation(permutation, subBranch);
                }
            }
            
            // this is an unexpected condition, we didn't find a match before a leaf node
            return false;
        }

        private static void mRecursiveToVariableContainer(PermutationBranch permutationBranch, PermutationVariableContainer result)
        {
            foreach (PermutationBranch branch in permutationBranch.SubBranches)
            {
                // Every value under every parent is added, so a value shared by several parents is
                // passed to Add once per occurrence.
                result.Add(permutationBranch.SubBranchVarName, branch.Value);
                if (!string.IsNullOrEmpty(branch.SubBranchVarName))
                {
                    mRecursiveToVariableContainer(branch, result);
                }
            }
        }
        #endregion Privates
    }
}
