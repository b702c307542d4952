/*
 * Summarizes the outcome of a set of permutations as four flags. Append merges another summary
 * into this one: AllPermutationsRan is combined with a logical AND, and each "Any" flag with a
 * logical OR.
 */
namespace TestStepLib.TestPlan
{
	public class PermutationCompletionStatus
	{
		/// <summary>
		/// Starts true so that appending into a fresh instance keeps whatever the appended status
		/// reports.
		/// </summary>
		public bool AllPermutationsRan = true;
		public bool AnyPermutationRan;
		public bool AnyPermutationPassed;
		public bool AnyPermutationFailed;

		/// <summary>
		/// Flags only move toward the merged result (All only clears, Any only sets), so the order
		/// of Append calls does not change the outcome.
		/// </summary>
		public void Append(PermutationCompletionStatus completionStatus)
		{
			if( !completionStatus.AllPermutationsRan )
				AllPermutationsRan = false;
			if( completionStatus.AnyPermutationRan )
				AnyPermutationRan = true;
			if( completionStatus.AnyPermutationPassed )
				AnyPermutationPassed = true;
			if( completionStatus.AnyPermutationFailed )
				AnyPermutationFailed = true;
		}
	}
}
