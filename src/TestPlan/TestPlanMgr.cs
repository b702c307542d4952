/*
 * Keeps the single application-wide set of test plans, each tied to a test ID, and uses them to
 * drive permutation runs and to turn compliance results into status image indices. Plans live in
 * two lists, available and unavailable, split by AvailableTestIds. CreateTestPlan, RemoveTestPlan
 * and the AvailableTestIds setter finish with mCheckInvariants, which enforces at most one plan
 * per ID, in the list that matches its availability. Initialize and the SetUpGui setter prepare
 * the manager. StartingRun then validates and copies the Set Up selection, NextPermutation walks
 * that copy, and FinishRun closes the run. Setters that touch the GUI marshal onto the main
 * window's thread, and Save and Load persist the manager as XML, with Load replacing the shared
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;

using TestStepLib.TestPlan;
using AgtAppUtilClass;


namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Singleton reached through I. The private constructor keeps other code from making instances,
    /// and Load swaps in a deserialized one, so references taken before a Load still point to the
    /// replaced object. XmlSerializer persists the public read/write properties that are not marked
    /// XmlIgnore.
    /// </summary>
    [Serializable()]
    public class TestPlanMgr : ITestPlanManager
    {
        private TestPlanMgr()
        {
        }

        /// <summary>
        /// Returns whatever mInstance holds at the moment of the call; the object changes when Load
        /// succeeds.
        /// </summary>
        public static TestPlanMgr I
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// Signature used to pass a bool setter through Form.Invoke.
        /// </summary>
        private delegate void VoidBoolDelegate( bool b );

        public bool SkipCompletedPermutations
        {
            get
            {
                return mSkipCompletedPermutations;
            }

            set
            {
                // Off the UI thread the change runs synchronously on the main window's thread
                // through Invoke, so the flag and the SkipCompletedPermutationsChanged handlers
                // are always updated on that thread.
                if( mInvokeRequired() )
                {
                    mMainWindow.Invoke( new VoidBoolDelegate( mInUiSetSkipCompletedPermutations ), value );
                }
                else
                {
                    mInUiSetSkipCompletedPermutations( value );
                }
            }
        }

        /// <summary>
        /// Not persisted; Load copies it over from the current instance instead.
        /// </summary>
        [XmlIgnore]
        public CustomDeviceDescription SetUpGui
        {
            get
            {
                return mSetUpGui;
            }
            set
            {
                // Ignored until Initialize has run with CapabilityEnabled true, so
                // mAllTestPlanSettings keeps its earlier contents before that point.
                if( !mInitialized )
                {
                    return;
                }
                mSetUpGui = value;
                // Rebuilds the full setting list from scratch so values dropped from the Set Up
                // description do not linger.
                mAllTestPlanSettings.Clear();
                foreach( PermutationTerm term in mSetUpGui.TestPlanSettings )
                {
                    mAllTestPlanSettings.Add( term.Variable, term.Value );
                }
                // Sets the reporter's static count of stored worst trials to the full permutation
                // count; for example two settings with 2 and 3 values give 6.
                ComplianceReporter.NUM_WORST_TRIALS_TO_STORE = MaxPermutations;
            }
        }

        public List<int> AvailableTestIds
        {
            get
            {
                return mAvailableTestIds;
            }
            set
            {
                // Replacing the ID list re-sorts the existing plans between the two lists; no plan
                // is created or deleted here.
                mAvailableTestIds = value;
                //Make sure available test plans stay available and hidden ones stay hidden
                mShuffleAvailableAndHiddenPlans();
            }
        }

        /// <summary>
        /// Moves are collected first and applied afterwards, because removing from a List while
        /// enumerating it with foreach throws. Example: plans for IDs 1 and 2 are available and 3
        /// is hidden; the new ID list {2,3} moves 1 to hidden and 3 to available.
        /// </summary>
        private void mShuffleAvailableAndHiddenPlans()
        {
            
            List<TestPlan> availableToHide = new List<TestPlan>();
            List<TestPlan> hiddenToShow = new List<TestPlan>();
            foreach( TestPlan plan in mAvailableTestPlans )
            {
                if (!mAvailableTestIds.Contains(plan.TestInfo.TestId))
                {
                    availableToHide.Add(plan);
                }
            }
            foreach (TestPlan plan in mUnAvailableTestPlans)
            {
                if (mAvailableTestIds.Contains(plan.TestInfo.TestId))
                {
                    hiddenToShow.Add(plan);
                }
            }
            foreach (TestPlan planToHide in availableToHide)
            {
                mAvailableTestPlans.Remove(planToHide);
                mUnAvailableTestPlans.Add(planToHide);
            }
            foreach (TestPlan planToShow in hiddenToShow)
            {
                mUnAvailableTestPlans.Remove(planToShow);
                mAvailableTestPlans.Add(planToShow);
            }

            // Confirms after the moves that no ID sits in the wrong list or appears twice.
            mCheckInvariants();
        }

        [XmlIgnore]
        public Form MainWindow
        {
            get
            {
                return mMainWindow;
            }
            // Used as the Invoke target and as owner of the Manage Test Plans dialog; while it is
            // null, setters run on the calling thread.
            set
            {
                mMainWindow = value;
            }
        }

        public int NumPermutationsToExecuteThisRun
        {
            get
            {
                // Counts the permutations of the settings copied at the last StartingRun, not of
                // the full Set Up list, so the value matches the current selection only after
                // StartingRun.
                return mCalculateMaxPermutations( mSelectedTestPlanSettings );
            }
        }

        /// <summary>
        /// Number of successful NextPermutation steps since StartingRun reset it to 0; not
        /// persisted.
        /// </summary>
        [XmlIgnore]
        public int CurrentPermutationNum
        {
            get
            {
                return mCurrentPermutationNum;
            }
        }

        public bool Serializing
        {
            // True while Save or Load is working. It is also true on a freshly constructed
            // instance until Initialize clears it, or until Load clears it on the instance it
            // reads.
            get
            {
                return mSerializing;
            }
        }

        #region Property Accessors For ReadyGui
        internal IEnumerable<TestInfo> AvailableTestPlanInfo
        {
            get
            {
                // Builds a new list on each read, so callers cannot change the plan list through
                // it.
                List<TestInfo> availableTestPlanInfo = new List<TestInfo>();
                foreach( TestPlan plan in mAvailableTestPlans )
                {
                    availableTestPlanInfo.Add( plan.TestInfo );
                }
                return availableTestPlanInfo;
            }
        }

        internal PermutationVariableContainer EnabledPermutationVariables
        {
            get
            {
                // Copies the Set Up tab's enabled settings into a fresh container on each call;
                // SetUpGui must have been set first.
                PermutationVariableContainer settings = new PermutationVariableContainer();
                foreach( PermutationTerm term in mSetUpGui.EnabledTestPlanSettings )
                {
                    settings.Add( term.Variable, term.Value );
                }
                return settings;
            }
        }
        #endregion

        private int MaxPermutations
        { 
            get 
            { 
                // Product over every Set Up setting. It caps how many stored trials are read back
                // per reported test and sizes the reporter's trial store.
                return mCalculateMaxPermutations( mAllTestPlanSettings ); 
            } 
        }

        public int Version
        {
            get
            {
                return PERSISTENCE_FORMAT;
            }
            // Has a setter so the serializer writes and reads the format number along with the
            // plans.
            set
            {
                PERSISTENCE_FORMAT = value;
            }
        }

        public List<TestPlan> AvailableTestPlans
        { 
            get { return mAvailableTestPlans; } 
            // Assigning replaces the list without running mCheckInvariants.
            set { mAvailableTestPlans = value; } 
        }

        public List<TestPlan> UnAvailableTestPlans
        {
            get { return mUnAvailableTestPlans; }
            set { mUnAvailableTestPlans = value; }
        }

        public bool CapabilityEnabled
        { 
            get 
            { 
                return mCapabilityEnabled; 
            } 
            set 
            { 
                // Only a true value is stored. Once enabled, the capability cannot be switched off
                // through this property, even when a saved false is read back.
                if( value ) 
                { 
                    mCapabilityEnabled = true; 
                } 
            } 
        }

        public bool TestPlanRunEnabled
        {
            get
            {
                return mTestPlanRunEnabled;
            }
            set
            {
                // Changes are refused while a run is in progress, between StartingRun and
                // FinishRun, and when the value is unchanged. The equality check also stops check
                // box events from re-entering the setter.
                if( mRunning || mTestPlanRunEnabled == value )
                {
                    return;
                }
                // Marshalled to the UI thread because the change updates check boxes and buttons.
                if( mInvokeRequired() )
                {
                    mMainWindow.Invoke( new VoidBoolDelegate( mInUiSetTestPlanRunEnabled ), value );
                }
                else
                {
                    mInUiSetTestPlanRunEnabled( value );
                }
            }
        }

        public bool ShowFwManageButton
        {
            get
            {
                return mShowFwManageButton;
            }
            set
            {
                mShowFwManageButton = value;
            }
        }

        public bool RepetitiveRunEnabled
        {
            set
            {
                // Set-only: while true, every registered enable check box is greyed out so plan
                // mode cannot be toggled; false enables them again.
                foreach(CheckBox checkBox in this.mEnableTestPlanRunCheckBoxes )
                {
                    checkBox.Enabled = !value;
                }
            }
        }


        public event EventHandler TestPlanRunEnabledChanged;

        /// <summary>
        /// Takes over a check box: labels it, shows the current state and routes user clicks into
        /// TestPlanRunEnabled. It is kept in a list so later state changes are mirrored onto it.
        /// </summary>
        public void RegisterCheckBox( CheckBox checkBox )
        {
            checkBox.Text = "Enable TestPlan Run";
            checkBox.Checked = TestPlanRunEnabled;
            checkBox.CheckedChanged += chkEnableTestPlans_CheckChanged;
            mEnableTestPlanRunCheckBoxes.Add( checkBox );
        }

        /// <summary>
        /// Buttons are enabled only while plan runs are enabled; clicking one opens the Manage Test
        /// Plans dialog for the available tests.
        /// </summary>
        public void RegisterButton( Button button )
        {
            button.Text = "Manage Test Plans";
            button.Enabled = TestPlanRunEnabled;
            button.Click += btnManageTestPlans_Click;
            mManageTestPlanButtons.Add( button );
        }

        public delegate PermutationPredicateContainer CreateTestPlanDelegate(List<PermutationTerm> l, int i);


        // replaces existing combinations with the requested settings
        // and creates a test plan.
        public PermutationPredicateContainer CreateTestPlan( List<PermutationTerm> requestedSettings, int testId )
        {
            // replace any existing test plans
            RemoveTestPlan( testId );

            // given the type of test and known permutation variables, allow any combination of settings
            // (without this, the user has to validate settings prior to saving setup, which is a maintenance nightmare)
            TestInfo testInfo = GetTestInfo( testId );
            // GetTestInfo returns a default TestInfo for unknown IDs, and a TestId of 0 is taken
            // as that not-found result. The old plan for this ID has already been removed when
            // this throws.
            if( testInfo.TestId == 0 )
            {
                throw new SystemException( "Cannot create test plan for ID " + testId + ". No such test exists." );
            }

            TestPlan testPlan = new TestPlan( testInfo );
            // Build receives its own copy of requestedSettings rather than the caller's list. The
            // container it returns is handed straight back to the caller.
            PermutationPredicateContainer combinationContainer = testPlan.Build( new List<PermutationTerm>( requestedSettings ) );
            // The new plan goes into the list that matches current availability, which keeps
            // mCheckInvariants satisfied.
            if( mAvailableTestIds.Contains(testPlan.TestInfo.TestId) )
            {
                mAvailableTestPlans.Add( testPlan );
            }
            else
            {
                mUnAvailableTestPlans.Add( testPlan );
            }
            mCheckInvariants();

            return combinationContainer;
        }

        /// <summary>
        /// Throws SystemException when an available plan's ID is missing from AvailableTestIds,
        /// when an unavailable plan's ID is present in it, or when an ID has two plans. Example:
        /// AvailableTestIds {4} with two available plans for 4 throws on the duplicate.
        /// </summary>
        private void mCheckInvariants()
        {
            //Check we don't have dupe Test Plans
            Collection<int> availTestIds = new Collection<int>();
            Collection<int> unAvailTestIds = new Collection<int>();
            int idChecking;

            //No Test Plans if I don't have avail Test Ids
            foreach (TestPlan t in mAvailableTestPlans)
            {
                idChecking = t.TestInfo.TestId;
                // Reads AvailableTestIds, so the ID list must be assigned before any plan is
                // added.
                if(!AvailableTestIds.Contains(idChecking))
                {
                    throw new SystemException("Internal error: Test " + idChecking +"is not currently available but its test plan is.");
                }
                if (availTestIds.Contains(idChecking))
                {
                    throw new SystemException("Internal error: Test " + idChecking + "has multiple test plans.");
                }
                availTestIds.Add(idChecking);
            }

            //Check we don't have dupe unavailable Test Plans
            foreach (TestPlan t in mUnAvailableTestPlans)
            {
                idChecking = t.TestInfo.TestId;
                if(AvailableTestIds.Contains(idChecking))
                {
                    throw new SystemException("Internal error: Test " + idChecking +"is currently available but its test plan is not.");
                }
                if (unAvailTestIds.Contains(idChecking))
                {
                    throw new SystemException("Internal error: Test " + idChecking + "has multiple test plans.");
                }
                unAvailTestIds.Add(idChecking);
            }
            //Now need to check neither is in the other list
            foreach (int testId in availTestIds)
            {
                if(unAvailTestIds.Contains(testId))
                {
                    throw new SystemException("Test Plan " + testId +"is simultaneously available and unavailable.");
                }
            }
        }

        public delegate ICollection<PermutationTerm> GetTestPlanDelegate(int i);

        /// <summary>
        /// Flattens the plan into one term per variable and value; variable A with values x and y
        /// gives (A,x) and (A,y). An unknown ID is read from a fresh TestPlan made from a default
        /// TestInfo.
        /// </summary>
        public ICollection<PermutationTerm> GetTestPlan(int testId)
        {
            List<PermutationTerm> retVal = new List<PermutationTerm>();
            foreach (PermutationVariable variable in mGetTestPlan(testId).SettingsToPermute)
            {
                foreach (PermutationValue value in variable.Values)
                {
                    retVal.Add(new PermutationTerm(variable.Name, value.Name));
                }
            }
            return retVal;
        }

        public void RemoveTestPlan( int testId )
        {
            //Remove both available and unavailble test plans
            mRemoveTestPlan( mAvailableTestPlans, testId );
            // Removes the ID from both lists so it ends with no plan, wherever it was stored.
            mRemoveTestPlan(mUnAvailableTestPlans, testId);
            mCheckInvariants();
        }

        private static void mRemoveTestPlan( ICollection<TestPlan> testPlanContainer, int testId )
        {
            // Matches are collected before removal so the collection is not changed during
            // enumeration; every plan with the ID goes, not just the first.
            List<TestPlan> testPlansToRemove = new List<TestPlan>();
            foreach( TestPlan testPlan in testPlanContainer )
            {
                if( testId == testPlan.TestInfo.TestId )
                {
                    testPlansToRemove.Add( testPlan );
                }
            }
            foreach( TestPlan testPlan in testPlansToRemove )
            {
                testPlanContainer.Remove( testPlan );
            }
        }

        public void RemoveAllTestPlans()
        {
            // Clears both lists without touching AvailableTestIds or running the invariant check.
            mAvailableTestPlans.Clear();
            mUnAvailableTestPlans.Clear();
        }

        public event EventHandler SkipCompletedPermutationsChanged;

        public void Initialize( List<TestInfo> allTestInfo, ComplianceReporter complianceReporter )
        {
            mSerializing = false;
            // Only with CapabilityEnabled does it keep the test list and reporter and load the
            // parent/child map from testmap.xml in the config folder. mInitialized mirrors the
            // flag, so SetUpGui assignments are ignored while the capability is off.
            if( CapabilityEnabled )
            {
                mAllTestInfo = allTestInfo;
                mComplianceReporter = complianceReporter;
                mTestParentChildMapping  = (TestMapSet)Utils.GetObjectFromFile( typeof( TestMapSet ), Settings.GetInstance().ConfigDir, "testmap.xml" );
                mTestParentChildMapping.Initialize();
            }
            mInitialized = CapabilityEnabled;
        }

        public bool StartingRun( ref string errorMessage, List<int> testsToRun )
        {
            // validate setup, but only for those settings that will affect the
            // test to be executed
            bool success = mValidateSettings(ref errorMessage);
            // Returns false with errorMessage filled when validation fails or a requested test has
            // no available plan. On success it prepares the run and sets mRunning, which locks
            // TestPlanRunEnabled until FinishRun.
            if (!success)
            {
                return false;
            }

            if( TestPlanRunEnabled )
            {
                // validate test plan settings
                //   -ensure selected SetUp tab options cover 
                //    all possible dimensions that test plans require
                //    plus provide the currently selected values for an
                //    existing test plan (as they may not align any longer
                //    with what is on the set up tab, since a permutation
                //    was developed in a different(and no longer valid) run
                foreach( int testId in testsToRun )
                {
                    // Every test to run needs a plan in the available list. One missing ID fails
                    // the whole start, though the loop still checks the remaining IDs.
                    bool found = false;
                    foreach( TestPlan testPlan in mAvailableTestPlans )
                    {
                        if( testPlan.TestInfo.TestId == testId )
                        {
                            found = true;
                        }
                    }
                    if( !found )
                    {
                        success = false;
                    }
                }

                if( !success )
                {
                    errorMessage = "One or more required Test Plans are not defined. To resolve this problem:\r\nDefine the missing test plans\r\n-- OR --\r\nUncheck the 'Enable' TestPlan setting on the 'Run Tests' tab";
                    return false;
                }
                // Resets the run state and copies the Set Up tab's selected settings.
                // NextPermutation, NumPermutationsToExecuteThisRun and WillChildIdExecuteThisRun
                // all read this copy.
                mSelectedTestPlanSettings.Clear();
                mCurrentPermutationNum = 0;
                foreach (PermutationTerm term in mSetUpGui.SelectedTestPlanSettings)
                {
                    mSelectedTestPlanSettings.Add(term.Variable, term.Value);
                }
                // Called only after the copy is complete and before the first NextPermutation.
                mSelectedTestPlanSettings.OnStartingRun();
            }
            else
            {
                // Without plan runs, each setting takes the first of its values whose config
                // variable reads "1.0", written into the config under the setting's name. A
                // setting with no such value is left unchanged.
                foreach( PermutationVariable variable in mAllTestPlanSettings )
                {
                    foreach( PermutationValue value in variable.Values )
                    {
                        if( Config.GetInstance().GetVariable( value.Name ) == "1.0" )
                        {
                            Config.GetInstance().SetVariable( variable.Name, value.Name );
                            break;
                        }
                    }
                }
            }

            mRunning = true;
            return true;
        }

        public bool NextPermutation( List<int> suggestedTestIdsToRun, out List<int> actualTestIdsToRun )
        {
            // Returns false and an empty list when plan runs are off. Otherwise the container
            // decides whether another permutation exists.
            if( !mTestPlanRunEnabled )
            {
                actualTestIdsToRun = new List<int>();
                return false;
            }

            actualTestIdsToRun = new List<int>();
            bool retVal = mSelectedTestPlanSettings.NextPermutation();
            if( retVal )
            {
                // On each step the count goes up and each suggested ID is kept when its plan
                // accepts the current permutation. Already completed IDs are dropped when
                // SkipCompletedPermutations is set.
                mCurrentPermutationNum++;
                foreach( int id in suggestedTestIdsToRun )
                {
                    if( mGetTestPlan( id ).IsCurrentPermuationValid( mSelectedTestPlanSettings.GetCurrentPermutation() ) )
                    {
                        // check here to see if the test has completed this permtation,
                        // currently the old support only performs total numbers of
                        // permutations, so removing it at this stage would prevent any
                        // testing from completing.
                        if( SkipCompletedPermutations )
                        {
                            // Uses stored compliance trials, so a permutation already reported
                            // under the parent test counts as done.
                            if( !mHasTestCompletedCurrentPermutation( id ) )
                            {
                                actualTestIdsToRun.Add( id );
                            }
                        }
                        else
                        {
                            actualTestIdsToRun.Add( id );
                        }
                    }
                }
            }
            return retVal;
        }

        public List<int> SubstitutePermutationChildren( List<int> testIDs )
        {
            // Maps each parent ID to the child test active for the current settings, and a child
            // ID of -1 drops the test. Example: for {3,7} where 7 maps to -1, only the child of 3
            // is returned.
            List<int> selectedTestIDs = new List<int>();

            // the queue contains those ids that can be run, given the permutation
            // settings.
            foreach( int id in testIDs )
            {
                try
                {
                    int newId = mTestParentChildMapping.GetActiveChildId( id );
                    if( newId != -1 )
                    {
                        selectedTestIDs.Add( newId );
                    }
                }
                catch( ArgumentException )
                {
                    // A mapping ArgumentException is rethrown naming the test and what lacks a
                    // child: the current plan permutation in plan mode, otherwise a pointer to the
                    // Set Up tab.
                    string description;
                    if( TestPlanRunEnabled )
                    {
                        description = mSelectedTestPlanSettings.GetCurrentPermutation().ToString();
                    }
                    else
                    {
                        description = "(See currently selected settings on the 'Set Up' tab)";
                    }
                    throw new ArgumentException( "This permutation is not available for test '"
                        + GetTestInfo( id ).TestName + "':\r\n" + description );
                }
            }

            return selectedTestIDs;
        }

        public void FinishRun()
        {
            // Ends the run so TestPlanRunEnabled can change again, then rebuilds each plan's
            // completion state from the reporter.
            mRunning = false;
            mUpdateCompletionStatus();
        }

        public int GetTestStatImageIndex( int testId )
        {
            // -1 stands for no test and is always shown as not tested.
            if( testId == -1 )
            {
                return (int) TestStates.NOT_TESTED;
            }

            PermutationCompletionStatus completionStatus = new PermutationCompletionStatus();
            // ProjectManager sends ID of parent test, but we need to map state to child id
            // however, we don't need to bubble up child id stats to parent, as panel tests DNE
            if( mTestPlanRunEnabled )
            {
                // support the old concept of only updating  test results as they are achieved
                // (this will mask previous failures)
                if( !mGetTestPlan( testId ).Valid ) // zero results for test in results file, even with mTestPlanExists, we'd get an invalid test plan
                {
                    return (int) TestStates.NOT_TESTED;
                }
                // Completion is rebuilt from all stored trials on every call, before this plan's
                // status is read.
                mUpdateCompletionStatus();
                completionStatus = mGetTestPlan( testId ).GetCompletionStatus();
            }
            else
            {
                try
                {
                    // Outside plan mode, status is looked up under the child ID active for the
                    // current settings. An ID with no active child returns the image for a freshly
                    // created status.
                    testId = mTestParentChildMapping.GetActiveChildId(testId);
                }
                catch ( ArgumentException )
                {
                    return GetImageIndex(new PermutationCompletionStatus());
                }

                completionStatus.AllPermutationsRan = false;
                //Also need to check if the testID corresponds to one of our parent's numeric IDs
                foreach( ReportedTest reportedTest in mComplianceReporter.ReportedTests )
                {
                    // A single matching reported test marks the status as fully run; each of its
                    // stored trials then sets the passed or failed flag.
                    if( reportedTest.TestDescription.TestID == testId )
                    {
                        completionStatus.AnyPermutationRan = true;
                        completionStatus.AllPermutationsRan = true;
                        // the user may have changed settings to LESS than the amount of what has
                        // been ran, so limit numWorstTrialsToGet to what is enabled in Set Up
                        foreach( ReportedTestTrial trial in reportedTest.ReportedTestTrials.GetStoredTrialResults( MaxPermutations ) )
                        {
                            if( trial.SummaryPassed )
                            {
                                completionStatus.AnyPermutationPassed = true;
                            }
                            else
                            {
                                completionStatus.AnyPermutationFailed = true;
                            }
                        }
                    }
                }
            }
            return GetImageIndex( completionStatus );
        }

        public int GetGroupStateImageIndex( List<int> testIdsInGroup )
        {
            // Combines a group into one image index. In plan mode, any member without a plan shows
            // the whole group as not tested; otherwise the statuses of the members' available
            // plans are appended together.
            PermutationCompletionStatus completionStatus = new PermutationCompletionStatus();
            if( mTestPlanRunEnabled )
            {
                if( mAvailableTestPlans == null )
                {
                    return (int)TestStates.NOT_TESTED;
                }

                // support the old concept of only updating  test results as they are achieved
                // (this will mask previous failures)
                foreach (int id in testIdsInGroup) {
                    if (!mTestPlanExists(id)) {
                        return (int)TestStates.NOT_TESTED;
                    }
                }
                mUpdateCompletionStatus();
                foreach( TestPlan testPlan in mAvailableTestPlans )
                {
                    if( testIdsInGroup.Contains( testPlan.TestInfo.TestId ) )
                    {
                        completionStatus.Append( testPlan.GetCompletionStatus() );
                    }
                }

            }
            else
            {
                // Starts with the group's IDs that are known tests and strikes one off once a
                // reported test maps back to it as parent. Example: group {5,6} with reports only
                // for 5 gives ran true and all false, so a some-passed or some-failed image.
                List<int> unCompletedTestIds = new List<int>();
                foreach( TestInfo testInfo in mAllTestInfo )
                {
                    if( testIdsInGroup.Contains( testInfo.TestId ) )
                    {
                        unCompletedTestIds.Add( testInfo.TestId );
                    }
                }

                foreach( ReportedTest reportedTest in mComplianceReporter.ReportedTests )
                {
                    // check if reported test is a member of the ids we're looking
                    // for and remove it, and update the completion status
                    int parentTestId = mTestParentChildMapping.GetParentTestId( reportedTest.TestDescription.TestID );
                    if( unCompletedTestIds.Contains( parentTestId ) )
                    {
                        // After removal, later reports with the same parent fail the Contains
                        // check, so only the first reported test per parent sets pass or fail.
                        unCompletedTestIds.Remove( mTestParentChildMapping.GetParentTestId( reportedTest.TestDescription.TestID ) );
                        completionStatus.AnyPermutationRan = true;
                        if( reportedTest.TrialSummary.Pass )
                        {
                            completionStatus.AnyPermutationPassed = true;
                        }
                        else
                        {
                            completionStatus.AnyPermutationFailed = true;
                        }
                    }
                }
                // IDs in the group that are not known tests are never added, so they do not hold
                // back completion.
                completionStatus.AllPermutationsRan = unCompletedTestIds.Count == 0;
            }

            return GetImageIndex( completionStatus );
        }

        /// <summary>
        /// Builds a plain-text report from the available plans only. It lists which plans are
        /// defined, then the settings still needed overall, then per-test summaries and details.
        /// </summary>
        public string GetCurrentStatus()
        {
            string retVal = string.Empty;
            // Returns early, with no settings summary, when there are no available plans.
            if( mAvailableTestPlans.Count == 0 )
            {
                return retVal + "No test plans defined.\r\n";
            }
            // Compares counts only, so 'All test plans defined' means there are as many available
            // plans as known tests.
            if( mAvailableTestPlans.Count == mAllTestInfo.Count )
            {
                retVal = retVal + "All test plans defined.\r\n";
            }
            else
            {
                retVal = retVal + "Only these test plans defined:\r\n"; 
                foreach( TestPlan testPlan in mAvailableTestPlans )
                {
                    retVal = retVal + "\t" + testPlan.TestInfo.TestName + "\r\n";
                }       
            }
            retVal += "\r\n";

            PermutationVariableContainer changed = new PermutationVariableContainer();
            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                // Each plan adds the settings it still needs into the shared container; an empty
                // result means every permutation of every plan is done.
                testPlan.GetSettingsRequiredForCompletion( changed );
            }

            if( changed.Count == 0 )
            {
                return retVal + "All permutations for all test plans are complete.";
            }

            retVal += ("Remaining Permutations Summary (overall)\r\n" +
                changed + "\r\n");

            string allSummaries = string.Empty;
            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                allSummaries += testPlan.RemainingPermutationsSummary;
            }
            retVal += ( "Remaining Permutations Summary (by test)\r\n" +
                allSummaries + "\r\n" );

            string allDetails = string.Empty;
            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                allDetails += testPlan.RemainingPermutationsDetails;
            }
            retVal += ( "Remaining Permutations Details (by test)\r\n" +
                allDetails + "\r\n" );

            return retVal;
        }

        public void Save()
        {
            // The file is written to the report folder and holds XML despite its .dat name.
            String exportPath = Path.Combine(Settings.GetInstance().ReportDir, STR_PERSISTENCE_FILENAME);
            // The writer is opened before the try, so a failure to open propagates without
            // touching mSerializing.
            TextWriter tw = new StreamWriter(exportPath);

            try {
                XmlSerializer serializer = new XmlSerializer(GetType());

                // serialization call-backs wreak havoc with WinForms (too close to designer), so 
                // tell callbacks to go no further
                mSerializing = true;

                // Writes the public read/write properties not marked XmlIgnore, such as both plan
                // lists, AvailableTestIds and the two enable flags.
                serializer.Serialize(tw, this);
            }
            finally {
                mSerializing = false;
                tw.Close();
            }
        
        }

        public void Load()
        {
            // NOTE: KEEP IN SYNC WITH SAVE
            string importFile = Path.Combine( Settings.GetInstance().ReportDir, STR_PERSISTENCE_FILENAME );
            TextReader tr = null;
            try 
            {
                // make sure we don't go through WinForms designer callbacks, which we assume will
                // stop us from being serialized
                mSerializing = true;

                tr = new StreamReader( importFile );

                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so the file cannot pull in outside
                // entities.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create( tr, readerSettings );

                XmlSerializer serializer = new XmlSerializer( GetType() );
                // The deserialized object is separate from this one, which stays in use until the
                // swap at the end.
                TestPlanMgr readTestPlanMgr = (TestPlanMgr) serializer.Deserialize( xmlReader );
                readTestPlanMgr.mSerializing = false;

                // Only available plans get OnProjectLoaded; unavailable ones keep their state
                // exactly as read.
                foreach( TestPlan t in readTestPlanMgr.AvailableTestPlans )
                {
                    t.OnProjectLoaded();
                }

                // setup serializable event call-backs post serialization
                readTestPlanMgr.TestPlanRunEnabledChanged = this.TestPlanRunEnabledChanged;
                readTestPlanMgr.SkipCompletedPermutationsChanged = this.SkipCompletedPermutationsChanged;

                // reset winforms callbacks post serialization
                foreach( CheckBox checkBox in mEnableTestPlanRunCheckBoxes )
                {
                    // Each check box and button is unhooked from this instance and registered on
                    // the new one. User clicks then reach the new manager, and it keeps the
                    // controls for later state changes.
                    checkBox.CheckedChanged -= chkEnableTestPlans_CheckChanged;
                    readTestPlanMgr.RegisterCheckBox( checkBox );
                }
                foreach( Button button in mManageTestPlanButtons )
                {
                    button.Click -= btnManageTestPlans_Click;
                    readTestPlanMgr.RegisterButton( button );
                }

                // restore references to serialization- non persistent dlls
                readTestPlanMgr.mAllTestInfo = this.mAllTestInfo;
                readTestPlanMgr.mAllTestPlanSettings = this.mAllTestPlanSettings;
                readTestPlanMgr.mComplianceReporter = this.mComplianceReporter;
                readTestPlanMgr.mMainWindow = this.mMainWindow;
                readTestPlanMgr.mSetUpGui = this.mSetUpGui;
                readTestPlanMgr.mTestParentChildMapping = this.mTestParentChildMapping;
                readTestPlanMgr.mCapabilityEnabled = this.mCapabilityEnabled;
                readTestPlanMgr.mInitialized = this.mInitialized;

                // update the GUI with the read values
                // (as read values are not propagated through property setters)
                mInUiSetTestPlanRunEnabled( readTestPlanMgr.mTestPlanRunEnabled );
                mInUiSetSkipCompletedPermutations( readTestPlanMgr.mSkipCompletedPermutations );
                
                // The swap is the last step in the try, so any exception before it leaves
                // mInstance unchanged.
                TestPlanMgr.mInstance = readTestPlanMgr;
            }
            catch( FileNotFoundException )
            {
                // file not existing is normal during the first run
            }
            catch( System.InvalidOperationException )
            {
                // edit of xml?
            }
            catch( NullReferenceException )
            {
            }
            catch( System.Runtime.Serialization.SerializationException )
            {
                // sometimes happens after file is edited
            }
            finally 
            {
                // Clears this instance's flag; the loaded instance's flag was already cleared
                // right after deserializing.
                mSerializing = false;
                if( tr != null )
                {
                    tr.Close();
                }
            }

        }

        public void New()
        {
            // Starts a blank project by clearing both plan lists; AvailableTestIds and the
            // settings stay as they are.
            mAvailableTestPlans.Clear();
            mUnAvailableTestPlans.Clear();
        }

        public void ReplacingCustomDeviceDescription()
        {
            // Forgets the registered check boxes without unhooking their handlers; buttons stay
            // registered.
            mEnableTestPlanRunCheckBoxes.Clear();
        }

        // ID for the parent test containing the child test.
        public int GetParentIdForChild( int childId )
        {
            return mTestParentChildMapping.GetParentTestId( childId );
        }

        // Find all test IDs that descend from the given parent test ID.
        public List<int> GetChildTestIdsForParent(int testID)
        {
            return mTestParentChildMapping.GetChildTestIdsForParent( testID );
        }

        // Return true of a test will execute as a result of the current setup prior to expanding perumutations
        // if the child requests more permutations than the parent, then the child will not run
        public bool WillChildIdExecuteThisRun( int childId )
        {
            List<PermutationTerm> requestedByChild;
            // A child is rejected if its parent's plan does not carry all the terms the child
            // lists, or if any of those terms is missing from the current selection.
            requestedByChild = mTestParentChildMapping.GetRequiredPermutationTermsForChild( childId );

            // child requests setting not advertised by parent
            TestPlan testPlan = mGetTestPlan( GetParentIdForChild( childId ) );
            if( !testPlan.AreAllPermutationTermsRequired( requestedByChild ) )
            {
                return false;
            }

            // if all parents and children have the settings in the requested permutation, we will run this child
            foreach( PermutationTerm term in requestedByChild )
            {
                // Reads mSelectedTestPlanSettings, so the answer reflects the selection copied by
                // StartingRun, not the live Set Up tab.
                if( !mIsTermSelectedOnSetUpTab( term ) )
                {
                    return false;
                }
            }

            return true;
        }


        #region Private Methods
        private void mInUiSetSkipCompletedPermutations( bool enable )
        {
            // Raises SkipCompletedPermutationsChanged even when the value is unchanged.
            mSkipCompletedPermutations = enable;
            if( SkipCompletedPermutationsChanged != null )
            {
                SkipCompletedPermutationsChanged( this, new EventArgs() );
            }
        }

        private void mInUiSetTestPlanRunEnabled( bool enable )
        {
            mTestPlanRunEnabled = enable;
            // The guard marks the loop so CheckedChanged handlers fired by setting Checked do not
            // call back into TestPlanRunEnabled.
            mUpdatingCheckBoxes = true;
            foreach( CheckBox checkBox in mEnableTestPlanRunCheckBoxes )
            {
                checkBox.Checked = mTestPlanRunEnabled;
            }
            mUpdatingCheckBoxes = false;

            // Manage buttons follow the flag, so plans can only be edited while plan runs are
            // enabled.
            foreach( Button button in mManageTestPlanButtons )
            {
                button.Enabled = mTestPlanRunEnabled;
            }

            if( TestPlanRunEnabledChanged != null )
            {
                TestPlanRunEnabledChanged( this, new EventArgs() );
            }
        }

        private void chkEnableTestPlans_CheckChanged( object sender, EventArgs e )
        {
            // User clicks go through the property, so the running lock, the equality check and
            // Invoke all apply.
            if( !mUpdatingCheckBoxes )
            {
                TestPlanRunEnabled = ((CheckBox)sender).Checked;
            }
        }

        private bool mTestPlanExists( int testId )
        {
            // True when the plan found for the ID has at least one setting value; an ID with no
            // stored plan is checked against a fresh plan.
            return GetTestPlan( testId ).Count > 0;
        }

        private void mResetTestPlans()
        {
            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                testPlan.Reset();
            }

            foreach( Button manageTestPlanButton in mManageTestPlanButtons )
            {
                manageTestPlanButton.Text = "Manage Test Plans";
            }
        }

        private static int mCalculateMaxPermutations( PermutationVariableContainer permutationVariableContainer )
        {
            // Multiplies the value counts of every variable. Settings with 2, 3 and 4 values give
            // 24, an empty container gives 1, and a variable with no values gives 0.
            int numPermutations = 1;
            foreach( PermutationVariable variable in permutationVariableContainer )
            {
                numPermutations *= variable.Values.Count;
            }
            return numPermutations;
        }

        private TestPlan mGetTestPlan( int testId )
        {
            // Searches both lists and throws SystemException if the ID occurs more than once
            // across them. With no match it returns a new TestPlan from a default TestInfo that is
            // never stored, so changes made to it are lost.
            TestPlan testPlanResult = null;
            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                if( testPlan.TestInfo.TestId == testId )
                {
                    if( testPlanResult != null )
                    {
                        throw new SystemException( "Internal Error: More than one test plan found for test " + testPlan.TestInfo.TestId );
                    }
                    testPlanResult = testPlan;
                }
            }
            foreach (TestPlan testPlan in mUnAvailableTestPlans)
            {
                if (testPlan.TestInfo.TestId == testId)
                {
                    if (testPlanResult != null)
                    {
                        throw new SystemException("Internal Error: More than one test plan found for test " + testPlan.TestInfo.TestId);
                    }
                    testPlanResult = testPlan;
                }
            }

            return testPlanResult == null ? new TestPlan(new TestInfo()) : testPlanResult;
        }

        private void btnManageTestPlans_Click( object sender, EventArgs e )
        {
            // Offers only the known tests whose IDs are currently available, in a modal dialog
            // owned by the main window.
            List<TestInfo> availableTestInfo = new List<TestInfo>();
            foreach( TestInfo testInfo in mAllTestInfo )
            {
                if( mAvailableTestIds.Contains( testInfo.TestId ) )
                {
                    availableTestInfo.Add( testInfo );
                }
            }

            ManageTestPlansDlg dlg = new ManageTestPlansDlg( availableTestInfo );
            dlg.Owner = mMainWindow;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog();
        }

        private bool mValidateSettings( ref string errorMessage )
        {
            // In plan mode, every plan term that is not among the enabled Set Up settings is
            // gathered and the check fails listing them. Example: a plan needing (Rate, Fast)
            // while only (Rate, Slow) is enabled reports that term.
            if( mTestPlanRunEnabled )
            {
                // we only need to validate if there are existing test plans
                // because the test plan manager derives removes suggestions from the permutation
                // queue if they won't provide completion for the setup
                List<PermutationTerm> testPlanSettingsNotOnSetupTab = new List<PermutationTerm>();
                foreach( TestPlan availableTestPlan in mAvailableTestPlans )
                {
                    foreach( PermutationVariable variable in availableTestPlan.SettingsToPermute )
                    {
                        foreach( PermutationValue value in variable.Values )
                        {
                            PermutationTerm term = new PermutationTerm(variable.Name, value.Name);
                            bool foundSetting = false;
                            foreach( PermutationTerm t in mSetUpGui.EnabledTestPlanSettings )
                            {							
                                if( t.Equals( term ) )
                                {
                                    foundSetting = true;
                                    break;
                                }
                            }

                            if( !foundSetting )
                            {
                                // Keeps the missing list free of duplicates when several plans
                                // need the same term.
                                bool found = false;
                                foreach( PermutationTerm testPlanSetting in testPlanSettingsNotOnSetupTab )
                                {
                                    if( testPlanSetting.Equals( term ) )
                                    {
                                        found = true;
                                    }
                                }
                                if( !found )
                                {
                                    testPlanSettingsNotOnSetupTab.Add( term );
                                }
                            }
                        }
                    }
                }

                if( testPlanSettingsNotOnSetupTab.Count > 0 )
                {
                    errorMessage = "The following TestPlan Settings are required by one or more existing Test Plans but are disabled on the 'Set Up' tab:\n";
                    foreach( PermutationTerm notOnSetupTabPresent in testPlanSettingsNotOnSetupTab  )
                    {
                        errorMessage += "- " + notOnSetupTabPresent + "\n";
                    }
                    return false;
                }
            }
            else
            {
                // optimal case: trust user interface down to this level to filter combinations
                // if unexpected permutation combinations are needed, we may want to disallow
                // them down stream until they are handled by the test cases
                // radio buttons for the entire setting settings enforce 1 and only 1 per setting category
                foreach( PermutationVariable variable in mAllTestPlanSettings )
                {
                    // Outside plan mode, each setting may have at most one value whose config
                    // variable reads "1.0". A second one fails with the setting's name, while none
                    // at all passes.
                    bool exists = false;
                    foreach( PermutationValue value in variable.Values )
                    {
                        if( Config.GetInstance().GetVariable( value.Name ) == "1.0" )
                        {
                            if( exists )
                            {
                                string multipleEnabled = "You must select one and only one TestPlan '{0}' setting on the 'Set Up' tab. \n\nTo run with multiple settings simultaneously, perform a TestPlan run (see 'Run Tests' tab)";
                                errorMessage = string.Format( multipleEnabled, variable.Name );
                                return false;
                            }
                            exists = true;
                        }
                    }
                }
            }

            return true;
        }

        private bool mHasTestCompletedCurrentPermutation( int testId )
        {
            // Rebuilds each stored trial's settings as a Permutation from its items and returns
            // true when one contains the current permutation. Trials are matched under the parent
            // ID and capped at MaxPermutations per test.
            Permutation currentPermutation = mSelectedTestPlanSettings.GetCurrentPermutation();
            foreach( ReportedTest reportedTest in mComplianceReporter.ReportedTests )
            {
                // ProjectManager sends ID of parent test, but we need to map state to child id
                // however, we don't need to bubble up child id stats to parent, as which panel we
                // want to swap in, we will check if the child test needs to run from the run config
                // dlg, which is why it is ok to not pass child IDs
                int parentTestId = mTestParentChildMapping.GetParentTestId( reportedTest.TestDescription.TestID );
                if( parentTestId == testId )
                {
                    // the user may have changed settings to LESS than the amount of what has
                    // been ran, so limit numWorstTrialsToGet to what is enabled in Set Up
                    foreach( ReportedTestTrial trial in reportedTest.ReportedTestTrials.GetStoredTrialResults( MaxPermutations ) )
                    {
                        Permutation testedPermutation = new Permutation();
                        foreach( ReportedTestTrialItem trialItem in trial.ReportedTestTrialItems )
                        {
                            testedPermutation.Add( new PermutationTerm( trialItem.ActualDescriptor, trialItem.ActualValue ) );
                        }
                        if( testedPermutation.Contains( currentPermutation ) )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void mUpdateCompletionStatus()
        {
            // Does nothing when there are no available plans. Otherwise it clears each available
            // plan's status and replays every stored trial into the plan of its parent test;
            // trials whose parent has no stored plan go to a throwaway plan.
            if( mAvailableTestPlans.Count == 0 )
            {
                return;
            }

            foreach( TestPlan testPlan in mAvailableTestPlans )
            {
                testPlan.ResetCompletionStatus();
            }

            // iterate in descending order, we need to handle the case
            // where a test may have run under a completely different set
            // of settings
            foreach( ReportedTest reportedTest in mComplianceReporter.ReportedTests )
            {
                // the user may have changed settings to LESS than the amount of what has
                // been ran, so limit numWorstTrialsToGet to what is enabled in Set Up
                foreach( ReportedTestTrial trial in reportedTest.ReportedTestTrials.GetStoredTrialResults( MaxPermutations ) )
                {
                    // ProjectManager sends ID of parent test, but we need to map state to child id
                    int testId = mTestParentChildMapping.GetParentTestId( reportedTest.TestDescription.TestID );
                    mGetTestPlan( testId ).UpdateCompletionStatus( trial.SummaryPassed, trial.ReportedTestTrialItems );
                }
            }
        }

        /// <summary>
        /// Maps the flags to an index. Nothing run gives not tested; all run gives all passed, all
        /// failed or mixed done; partly run gives some passed, some failed or mixed. Example: all
        /// run, one pass and no fail gives GROUP_ALL_PASSED.
        /// </summary>
        private static int GetImageIndex( PermutationCompletionStatus completionStatus )
        {
            // default to NOT_RUN, as we may be testing panel tests only
            if( !completionStatus.AnyPermutationRan )
            {
                // NOT_TESTED
                return (int) TestStates.NOT_TESTED;
            }

            if( completionStatus.AllPermutationsRan )
            {
                if( completionStatus.AnyPermutationPassed )
                {
                    if( completionStatus.AnyPermutationFailed )
                    {
                        // GROUP_SOME_PASSED_SOME_FAILED_DONE
                        return (int)TestStates.GROUP_SOME_PASSED_SOME_FAILED_DONE;
                    }
                    else
                    {
                        // GROUP_ALL_PASSED
                        return (int)TestStates.GROUP_ALL_PASSED;
                    }
                }
                else
                {
                    // GROUP_ALL_FAILED
                    return (int)TestStates.GROUP_ALL_FAILED;
                }
            }
            else
            {
                if( completionStatus.AnyPermutationPassed )
                {
                    if( completionStatus.AnyPermutationFailed )
                    {
                        // GROUP_SOME_PASSED_SOME_FAILED
                        return (int)TestStates.GROUP_SOME_PASSED_SOME_FAILED;
                    }
                    else
                    {
                        // GROUP_SOME_PASSED
                        return (int)TestStates.GROUP_SOME_PASSED;
                    }
                }
                else
                {
                    // GROUP_SOME_FAILED
                    return (int)TestStates.GROUP_SOME_FAILED;
                }
            }
        }

        private TestInfo GetTestInfo( int testId )
        {
            // Linear search of mAllTestInfo; an unknown ID gives a new default TestInfo rather
            // than null, which CreateTestPlan tests through its TestId.
            foreach( TestInfo testInfo in mAllTestInfo )
            {
                if( testInfo.TestId == testId )
                {
                    return testInfo;
                }
            }

            return new TestInfo();
        }

        private bool mInvokeRequired()
        {
            // False while no main window is set, so calls made before MainWindow is assigned run
            // directly on the caller's thread.
            return mMainWindow != null && mMainWindow.InvokeRequired;
        }

        private bool mIsTermSelectedOnSetUpTab(PermutationTerm term)
        {
            // True only when both the variable name and one of its value names match; string
            // Equals is ordinal, so case matters.
            foreach( PermutationVariable variable in mSelectedTestPlanSettings )
            {
                if( variable.Name.Equals( term.Variable ) )
                {
                    foreach( PermutationValue value in variable.Values )
                    {
                        if( value.Name.Equals( term.Value ) )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Created when the class is first used; Load is the only place it is replaced.
        /// </summary>
        private static TestPlanMgr mInstance = new TestPlanMgr();

        #endregion

        #region Private Fields
        #pragma warning disable 169, 414, 649
        
        /// <summary>
        /// These values are returned as image indices by the status methods.
        /// </summary>
        private enum TestStates
        {
            NOT_TESTED = 9,
            
            GROUP_TESTING_UNKNOWN = 10,
            
            GROUP_ALL_FAILED = 20,
            GROUP_ALL_PASSED = 21,

            GROUP_SOME_FAILED = 22,
            GROUP_SOME_PASSED = 23,
            
            GROUP_SOME_PASSED_SOME_FAILED_DONE = 25,

            GROUP_SOME_PASSED_SOME_FAILED = 51,
        }

        /// <summary>
        /// Not const, so the Version setter can assign it when a file is read.
        /// </summary>
        private int PERSISTENCE_FORMAT = 1;
        /// <summary>
        /// File name under the report folder, shared by Save and Load.
        /// </summary>
        private const string STR_PERSISTENCE_FILENAME = "TestPlan.dat";
        #pragma warning restore 414
        #pragma warning restore 649
        #endregion

        /// <summary>
        /// Set by Initialize and copied over by Load; used by GetTestInfo, GetCurrentStatus, group
        /// status and the manage dialog.
        /// </summary>
        private List<TestInfo> mAllTestInfo;
        /// <summary>
        /// IDs whose plans belong in the available list; null until assigned, and read by
        /// mCheckInvariants.
        /// </summary>
        private List<int> mAvailableTestIds;
        /// <summary>
        /// Plans for tests that are currently available; run, status and report logic reads this
        /// list.
        /// </summary>
        private List<TestPlan> mAvailableTestPlans = new List<TestPlan>();
        /// <summary>
        /// Plans kept aside for tests that are not currently available; they move back when their
        /// ID returns.
        /// </summary>
        private List<TestPlan> mUnAvailableTestPlans = new List<TestPlan>();
       
        private bool mCapabilityEnabled;
        private ComplianceReporter mComplianceReporter;
        private int mCurrentPermutationNum;
        /// <summary>
        /// Check boxes kept in step with TestPlanRunEnabled; Load moves each one over to the new
        /// instance.
        /// </summary>
        private readonly List<CheckBox> mEnableTestPlanRunCheckBoxes = new List<CheckBox>();
        private bool mInitialized;
        private readonly List<Button> mManageTestPlanButtons = new List<Button>();
        private Form mMainWindow;
        /// <summary>
        /// True between StartingRun and FinishRun; it blocks TestPlanRunEnabled changes.
        /// </summary>
        private bool mRunning;
        /// <summary>
        /// Starts true; Initialize or Load sets it to false.
        /// </summary>
        private bool mSerializing = true;
        private bool mShowFwManageButton = true;
        private CustomDeviceDescription mSetUpGui;
        private bool mSkipCompletedPermutations;
        /// <summary>
        /// Settings copied at StartingRun; it is readonly, so it is cleared and refilled rather
        /// than replaced.
        /// </summary>
        private readonly PermutationVariableContainer mSelectedTestPlanSettings = new PermutationVariableContainer();
        /// <summary>
        /// Every Set Up setting, rebuilt by the SetUpGui setter; Load hands this same container to
        /// the new instance.
        /// </summary>
        private PermutationVariableContainer mAllTestPlanSettings = new PermutationVariableContainer();
        /// <summary>
        /// Parent/child test map loaded from testmap.xml by Initialize and shared with the loaded
        /// instance.
        /// </summary>
        private TestMapSet mTestParentChildMapping;
        private bool mTestPlanRunEnabled;
        /// <summary>
        /// Set only while mInUiSetTestPlanRunEnabled writes to the check boxes.
        /// </summary>
        private bool mUpdatingCheckBoxes;
    }
}
