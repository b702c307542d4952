/*
 * Lets the user pick one of the given tests, check which setting values should be permuted, and
 * create or remove that test's plan through the shared TestPlanMgr.I. The checkable settings are
 * variable and value pairs taken from the manager's enabled permutation variables. Every selection
 * change, create and remove ends in mRefresh. mRefresh reads the plan back from the manager and
 * redraws the checks, the plan label, the button states and the status text. The dialog keeps no
 * plan data of its own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Dialog over TestPlanMgr: pick a test, check the settings (enabled on the 'Set Up' tab)
    /// its plan must permute, create or remove the plan, and see the current status.
    /// </summary>
    public class ManageTestPlansDlg : Form
    {
        private readonly ListBox mTestList = new ListBox();
        private readonly CheckedListBox mSettingsList = new CheckedListBox();
        private readonly Label mPlanLabel = new Label();
        private readonly Button mCreateButton = new Button();
        private readonly Button mRemoveButton = new Button();
        private readonly Button mCloseButton = new Button();
        private readonly TextBox mStatusText = new TextBox();

        public ManageTestPlansDlg( List<TestInfo> availableTestInfo )
        {
            // The selection-changed handler is attached here, before the lists are filled, so
            // selecting index 0 below already triggers a refresh.
            mInitializeControls();

            // Adds one checkable item per value of each enabled variable, so a variable with three
            // values yields three items.
            foreach( PermutationVariable variable in TestPlanMgr.I.EnabledPermutationVariables )
            {
                foreach( PermutationValue value in variable.Values )
                {
                    mSettingsList.Items.Add( new PermutationTerm( variable.Name, value.Name ) );
                }
            }
            foreach( TestInfo testInfo in availableTestInfo )
            {
                mTestList.Items.Add( testInfo );
            }
            if( mTestList.Items.Count > 0 )
            {
                mTestList.SelectedIndex = 0;
            }
            // This explicit refresh also covers an empty test list, where no selection event
            // fires.
            mRefresh();
        }

        private void mInitializeControls()
        {
            Text = "Manage Test Plans";
            ClientSize = new Size( 640, 480 );
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;

            Label testLabel = new Label();
            testLabel.Text = "Tests:";
            testLabel.SetBounds( 10, 10, 300, 18 );
            mTestList.SetBounds( 10, 30, 300, 200 );
            mTestList.SelectedIndexChanged += mTestList_SelectedIndexChanged;

            Label settingsLabel = new Label();
            settingsLabel.Text = "Settings to permute:";
            settingsLabel.SetBounds( 330, 10, 300, 18 );
            mSettingsList.SetBounds( 330, 30, 300, 200 );
            mSettingsList.CheckOnClick = true;

            mPlanLabel.SetBounds( 10, 238, 300, 18 );

            mCreateButton.Text = "Create Plan";
            mCreateButton.SetBounds( 330, 235, 95, 25 );
            mCreateButton.Click += mCreateButton_Click;

            mRemoveButton.Text = "Remove Plan";
            mRemoveButton.SetBounds( 432, 235, 95, 25 );
            mRemoveButton.Click += mRemoveButton_Click;

            mCloseButton.Text = "Close";
            mCloseButton.SetBounds( 535, 235, 95, 25 );
            // Setting DialogResult makes this button close the dialog. Because it is both Accept
            // and Cancel button, Enter and Escape close it too.
            mCloseButton.DialogResult = DialogResult.OK;

            mStatusText.Multiline = true;
            mStatusText.ReadOnly = true;
            mStatusText.ScrollBars = ScrollBars.Both;
            mStatusText.WordWrap = false;
            mStatusText.SetBounds( 10, 270, 620, 200 );

            Controls.AddRange( new Control[] { testLabel, mTestList, settingsLabel, mSettingsList, mPlanLabel,
                mCreateButton, mRemoveButton, mCloseButton, mStatusText } );
            AcceptButton = mCloseButton;
            CancelButton = mCloseButton;
        }

        private TestInfo mSelectedTest
        {
            // Null when nothing is selected, and also when the selected item is not a TestInfo.
            get { return mTestList.SelectedItem as TestInfo; }
        }

        private bool mHasTestPlan( TestInfo testInfo )
        {
            // A test has a plan when any entry in the manager's plan list carries the same test
            // ID.
            foreach( TestInfo planInfo in TestPlanMgr.I.AvailableTestPlanInfo )
            {
                if( planInfo.TestId == testInfo.TestId )
                {
                    return true;
                }
            }
            return false;
        }

        // Shows the selected test's plan (its settings checked) and the overall status.
        private void mRefresh()
        {
            TestInfo testInfo = mSelectedTest;
            bool hasPlan = testInfo != null && mHasTestPlan( testInfo );
            // With no plan the empty list leaves every setting unchecked; otherwise an item is
            // checked when the plan's terms contain it.
            ICollection<PermutationTerm> planTerms = hasPlan ? TestPlanMgr.I.GetTestPlan( testInfo.TestId ) : new List<PermutationTerm>();

            for( int i = 0; i < mSettingsList.Items.Count; i++ )
            {
                mSettingsList.SetItemChecked( i, planTerms.Contains( (PermutationTerm) mSettingsList.Items[i] ) );
            }

            mPlanLabel.Text = testInfo == null ? string.Empty : ( hasPlan ? "Test plan defined." : "No test plan." );
            // Create needs a selected test and Remove needs an existing plan. The click handlers
            // rely on these enabled states and do no null checks of their own.
            mCreateButton.Enabled = testInfo != null;
            mRemoveButton.Enabled = hasPlan;
            mStatusText.Text = TestPlanMgr.I.GetCurrentStatus();
        }

        private void mTestList_SelectedIndexChanged( object sender, EventArgs e )
        {
            mRefresh();
        }

        private void mCreateButton_Click( object sender, EventArgs e )
        {
            TestInfo testInfo = mSelectedTest;
            List<PermutationTerm> requestedSettings = new List<PermutationTerm>();
            // The checked items are the PermutationTerm objects added in the constructor, passed
            // to the manager unchanged.
            foreach( PermutationTerm term in mSettingsList.CheckedItems )
            {
                requestedSettings.Add( term );
            }
            // With nothing checked, the manager is not called and any existing plan stays as it
            // was.
            if( requestedSettings.Count == 0 )
            {
                MessageBox.Show( this, "Check the settings the test plan must permute.", Text );
                return;
            }

            // The returned container lists the exclusion predicates that rejected requested
            // combinations. They are only reported to the user; nothing here undoes the create
            // call.
            PermutationPredicateContainer rejected = TestPlanMgr.I.CreateTestPlan( requestedSettings, testInfo.TestId );
            if( rejected.Count > 0 )
            {
                MessageBox.Show( this, "These combinations are excluded for test '" + testInfo.TestName + "':\r\n" + rejected, Text );
            }
            mRefresh();
        }

        private void mRemoveButton_Click( object sender, EventArgs e )
        {
            // mSelectedTest is non-null here because this button is enabled only when the selected
            // test has a plan.
            TestPlanMgr.I.RemoveTestPlan( mSelectedTest.TestId );
            mRefresh();
        }
    }
}
