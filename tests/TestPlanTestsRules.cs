/*
 * Builds a two-variable plan, Speed {5G, 8G} by Lanes {1, 2}, through small helpers, then checks
 * what the plan and its permutation engine are expected to do. One test covers exclusion
 * predicates and pruning. One covers completion status as trial results arrive and after a reset.
 * One covers stepping through every combination. mPlan hands back both the plan and the predicates
 * its Build call reported as rejecting permutations.
 */
using System.Collections.Generic;
using TestStepLib;
using TestStepLib.TestPlan;
using Xunit;

namespace TestStepLib.Tests
{
   /// <summary>The rules test plans rest on: exclusion predicates, tree pruning, completion status.</summary>
   public class TestPlanTestsRules
   {
      private static PermutationTerm mTerm(string variable, string value)
      {
         return new PermutationTerm(variable, value);
      }

      private static PermutationPredicate mPredicate(string op, params PermutationTerm[] terms)
      {
         PermutationPredicate predicate = new PermutationPredicate();
         predicate.Operator = op;
         predicate.Terms = terms;
         return predicate;
      }

      private static Permutation mPermutation(params PermutationTerm[] terms)
      {
         Permutation permutation = new Permutation();
         foreach (PermutationTerm term in terms)
            permutation.Add(term);
         return permutation;
      }

      /// <summary>
      /// Speed and Lanes items carry the values the tests expect UpdateCompletionStatus to match
      /// against plan permutations; the "Rise Time" item rides along beside them.
      /// </summary>
      private static List<ReportedTestTrialItem> mTrialItems(string speed, string lanes)
      {
         return new List<ReportedTestTrialItem>
         {
            new ReportedTestTrialItem { ActualDescriptor = "Rise Time", ActualValue = "32 ps" },
            new ReportedTestTrialItem { ActualDescriptor = "Speed", ActualValue = speed },
            new ReportedTestTrialItem { ActualDescriptor = "Lanes", ActualValue = lanes },
         };
      }

      /// <summary>Speed {5G, 8G} x Lanes {1, 2}, with the given exclusion predicates.</summary>
      private static TestPlan.TestPlan mPlan(PermutationPredicateContainer exclusions, out PermutationPredicateContainer rejected)
      {
         TestPlan.TestPlan plan = new TestPlan.TestPlan(new TestInfo(7, "Rise", exclusions));
         // Build takes the flat list of variable terms and returns the exclusion predicates it
         // reports, passed out through the out parameter.
         rejected = plan.Build(new List<PermutationTerm>
         {
            mTerm("Speed", "5G"), mTerm("Speed", "8G"), mTerm("Lanes", "1"), mTerm("Lanes", "2")
         });
         return plan;
      }

      [Fact]
      public void ExclusionPredicatesPruneTheTreeAndAreReportedOnce()
      {
         PermutationPredicateContainer exclusions = new PermutationPredicateContainer();
         exclusions.Add(mPredicate("OR", mTerm("Lanes", "2")));
         exclusions.Add(mPredicate("AND", mTerm("Speed", "8G"), mTerm("Lanes", "1")));
         exclusions.Add(mPredicate("and", mTerm("Speed", "8G"), mTerm("Lanes", "1")));   // the same, built again
         PermutationPredicateContainer rejected;
         TestPlan.TestPlan plan = mPlan(exclusions, out rejected);

         // The lower-case "and" copy is expected to fold into the upper-case one, so each distinct
         // predicate is listed once, each line ending in CRLF. A single-term OR predicate prints
         // as just its term.
         Assert.Equal("Lanes=2\r\nSpeed=8G AND Lanes=1\r\n", rejected.ToString());
         Assert.Equal(string.Empty, new PermutationPredicate().ToString());
         Assert.True(plan.IsCurrentPermuationValid(mPermutation(mTerm("Speed", "5G"), mTerm("Lanes", "1"))));
         // Lanes=2 hits the single-term exclusion whatever the speed.
         Assert.False(plan.IsCurrentPermuationValid(mPermutation(mTerm("Speed", "5G"), mTerm("Lanes", "2"))));
         // 8G is allowed alone, but every 8G permutation is excluded: its branch is pruned
         Assert.False(plan.AreAllPermutationTermsRequired(new List<PermutationTerm> { mTerm("Speed", "8G") }));
         // 5G with Lanes 1 matches neither exclusion, so both terms stay required.
         Assert.True(plan.AreAllPermutationTermsRequired(new List<PermutationTerm> { mTerm("Speed", "5G"), mTerm("Lanes", "1") }));
      }

      [Fact]
      public void CompletionStatusFollowsTrialsOfEachPermutation()
      {
         PermutationPredicateContainer rejected;
         TestPlan.TestPlan plan = mPlan(new PermutationPredicateContainer(), out rejected);
         Assert.False(plan.GetCompletionStatus().AnyPermutationRan);

         plan.UpdateCompletionStatus(true, mTrialItems("5G", "1"));
         plan.UpdateCompletionStatus(false, mTrialItems("8G", "2"));
         plan.UpdateCompletionStatus(true, mTrialItems("8G", "2"));   // a failed permutation stays failed
         plan.UpdateCompletionStatus(false, mTrialItems("9G", "1"));  // not in the plan: ignored
         PermutationCompletionStatus status = plan.GetCompletionStatus();
         // 5G/1 passed and 8G/2 failed, so both flags hold at once.
         Assert.True(status.AnyPermutationPassed && status.AnyPermutationFailed);
         // Only two of the four permutations have run.
         Assert.False(status.AllPermutationsRan);
         // 5G/2 and 8G/1 still remain, so both speeds and both lane counts are still listed.
         // Replace removes CRLF so the check ignores line-ending style.
         Assert.Equal("Rise\n\tSpeed\n\t\t  5G\n\t\t  8G\n\tLanes\n\t\t  2\n\t\t  1\n",
            plan.RemainingPermutationsSummary.Replace("\r\n", "\n"));

         plan.UpdateCompletionStatus(true, mTrialItems("5G", "2"));
         plan.UpdateCompletionStatus(true, mTrialItems("8G", "1"));
         Assert.True(plan.GetCompletionStatus().AllPermutationsRan);
         // With every permutation run, nothing remains to detail.
         Assert.Equal(string.Empty, plan.RemainingPermutationsDetails);

         // Loading a project is expected to clear all recorded results.
         plan.OnProjectLoaded();
         Assert.False(plan.GetCompletionStatus().AnyPermutationRan);
      }

      [Fact]
      public void PermutationEngineStepsThroughEveryCombinationOnce()
      {
         PermutationVariableContainer settings = new PermutationVariableContainer();
         // Each Add takes a variable name and one of its values.
         settings.Add("Speed", "Speed_5G");
         settings.Add("Speed", "Speed_8G");
         settings.Add("Lanes", "Lanes_1");
         settings.Add("Lanes", "Lanes_2");
         // OnStartingRun is called before stepping so enumeration starts from the first
         // combination.
         settings.OnStartingRun();
         List<string> seen = new List<string>();
         while (settings.NextPermutation())
            seen.Add(settings.GetCurrentPermutation().ToString());

         Assert.Equal(4, seen.Count);
         // Two values times two values gives 4. The HashSet count proves none of them repeated.
         Assert.Equal(4, new HashSet<string>(seen).Count);
      }
   }
}
