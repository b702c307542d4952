/*
 * Declares a contract for a test-plan manager that creates, fetches and removes test plans by
 * integer test ID. It also carries settable capability and display flags, a change event for the
 * run-enabled flag, and registration of Windows Forms check boxes and buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

public interface ITestPlanManager
{
    Boolean CapabilityEnabled { set; get; }
    bool TestPlanRunEnabled { set; get; }
    bool ShowFwManageButton { set; get; }
    event EventHandler TestPlanRunEnabledChanged;

    void RegisterCheckBox(CheckBox checkBox);
    void RegisterButton(Button button);

    TestStepLib.TestPlan.PermutationPredicateContainer CreateTestPlan(List<TestStepLib.TestPlan.PermutationTerm> requestedSettings, Int32 testId);
    System.Collections.Generic.ICollection<TestStepLib.TestPlan.PermutationTerm> GetTestPlan(Int32 testId);
    void RemoveTestPlan(Int32 testId);
    void RemoveAllTestPlans();
}
