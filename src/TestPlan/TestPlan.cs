using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// The test plan of one test: the permutations of settings the test must run
    /// (a TestPermutationTree without the test's excluded combinations) and which of
    /// them have passed or failed. Saved with TestPlanMgr in TestPlan.dat.
    /// </summary>
    public class TestPlan
    {
        private TestInfo mTestInfo;
        private TestPermutationTree mPermutationTree;

        // Default constructor for XML serialization
        public TestPlan() : this( new TestInfo() )
        {
        }

        public TestPlan( TestInfo testInfo )
        {
            mTestInfo = testInfo;
            mPermutationTree = new TestPermutationTree( testInfo.ExclusionPredicates );
        }

        public TestInfo TestInfo
        {
            get { return mTestInfo; }
            set { mTestInfo = value; }
        }

        public TestPermutationTree PermutationTree
        {
            get { return mPermutationTree; }
            set { mPermutationTree = value; }
        }

        /// <summary>
        /// The settings (variables and their values) this plan permutes.
        /// </summary>
        [XmlIgnore]
        public PermutationVariableContainer SettingsToPermute
        {
            get { return mPermutationTree.ToVariableContainer(); }
        }

        /// <summary>
        /// True if the plan belongs to a test and holds at least one permutation.
        /// </summary>
        [XmlIgnore]
        public bool Valid
        {
            get { return mTestInfo.TestId != 0 && mPermutationTree.Trunk.SubBranches.Count > 0; }
        }

        [XmlIgnore]
        public string RemainingPermutationsSummary
        {
            get
            {
                PermutationVariableContainer remaining = new PermutationVariableContainer();
                GetSettingsRequiredForCompletion( remaining );
                if( remaining.Count == 0 )
                {
                    return string.Empty;
                }
                return mTestInfo.TestName + "\r\n" + remaining;
            }
        }

        [XmlIgnore]
        public string RemainingPermutationsDetails
        {
            get
            {
                string remainingMap = mPermutationTree.GetRemainingPermutationsMap( new PermutationVariableContainer() );
                if( remainingMap.Length == 0 )
                {
                    return string.Empty;
                }
                return mTestInfo.TestName + "\r\n" + remainingMap;
            }
        }

        /// <summary>
        /// Builds the permutation tree from the requested settings, one tree level per
        /// variable, leaving out the combinations the test's exclusion predicates forbid.
        /// </summary>
        /// <returns>The exclusion predicates that rejected requested combinations.</returns>
        public PermutationPredicateContainer Build( List<PermutationTerm> requestedSettings )
        {
            PermutationVariableContainer requested = new PermutationVariableContainer();
            foreach( PermutationTerm term in requestedSettings )
            {
                requested.Add( term.Variable, term.Value );
            }

            PermutationPredicateContainer rejectedPermutations = new PermutationPredicateContainer();
            mPermutationTree = new TestPermutationTree( mTestInfo.ExclusionPredicates );
            int level = 1;
            foreach( PermutationVariable variable in requested )
            {
                mPermutationTree.AddBranches( level, variable, rejectedPermutations );
                level++;
            }
            return rejectedPermutations;
        }

        /// <summary>
        /// True if the given permutation (the settings of the current run) selects one
        /// of this plan's permutations.
        /// </summary>
        public bool IsCurrentPermuationValid( Permutation currentPermutation )
        {
            return mPermutationTree.ContainsPermutation( currentPermutation );
        }

        /// <summary>
        /// True if one permutation of this plan (its tree, without the excluded
        /// combinations) holds every given term.
        /// </summary>
        public bool AreAllPermutationTermsRequired( List<PermutationTerm> terms )
        {
            Permutation required = new Permutation();
            foreach( PermutationTerm term in terms )
            {
                required.Add( term );
            }
            return mAnyPermutationContains( mPermutationTree.Trunk, new Permutation(), required );
        }

        public PermutationCompletionStatus GetCompletionStatus()
        {
            PermutationCompletionStatus completionStatus = new PermutationCompletionStatus();
            mPermutationTree.GetCompletionStatus( completionStatus );
            return completionStatus;
        }

        /// <summary>
        /// Adds to the container the settings still needed to run the remaining permutations.
        /// </summary>
        public void GetSettingsRequiredForCompletion( PermutationVariableContainer settingsRequiredForCompletion )
        {
            mPermutationTree.GetRemainingPermutationsMap( settingsRequiredForCompletion );
        }

        public void ResetCompletionStatus()
        {
            mPermutationTree.ResetAllPermutationResults();
        }

        /// <summary>
        /// Marks the plan's permutation a trial ran under (found from the trial's reported
        /// items: descriptor = variable, actual value = value) as passed or failed.
        /// A permutation with a failed trial stays failed.
        /// </summary>
        public void UpdateCompletionStatus( bool passed, IEnumerable trialItems )
        {
            Permutation testedPermutation = new Permutation();
            foreach( ReportedTestTrialItem trialItem in trialItems )
            {
                testedPermutation.Add( new PermutationTerm( trialItem.ActualDescriptor, trialItem.ActualValue ) );
            }

            PermutationBranch leaf = mFindLeaf( mPermutationTree.Trunk, testedPermutation );
            if( leaf != null )
            {
                leaf.Passed = passed && leaf.Passed != false;
            }
        }

        /// <summary>
        /// Clears all pass/fail results.
        /// </summary>
        public void Reset()
        {
            ResetCompletionStatus();
        }

        /// <summary>
        /// Called after the plan is read from TestPlan.dat: the results saved with it are
        /// cleared, as TestPlanMgr works them out again from the loaded project's report.
        /// </summary>
        public void OnProjectLoaded()
        {
            ResetCompletionStatus();
        }

        // Walks the paths from the branch down to its leaves, path holding the terms above it.
        private static bool mAnyPermutationContains( PermutationBranch branch, Permutation path, Permutation required )
        {
            if( branch.SubBranches.Count == 0 )
            {
                return path.Contains( required );
            }
            foreach( PermutationBranch subBranch in branch.SubBranches )
            {
                Permutation subPath = new Permutation( path );
                subPath.Add( new PermutationTerm( branch.SubBranchVarName, subBranch.Value ) );
                if( mAnyPermutationContains( subBranch, subPath, required ) )
                {
                    return true;
                }
            }
            return false;
        }

        private static PermutationBranch mFindLeaf( PermutationBranch branch, Permutation permutation )
        {
            if( branch.IsLeaf() )
            {
                return branch;
            }
            foreach( PermutationBranch subBranch in branch.SubBranches )
            {
                if( permutation.Contains( new PermutationTerm( branch.SubBranchVarName, subBranch.Value ) ) )
                {
                    return mFindLeaf( subBranch, permutation );
                }
            }
            return null;
        }
    }
}
