using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// A wrapper class for a list of lists of permutation terms.
	/// This contains logic to combine groups of permutation terms.
	/// Example:
	/// Agilent.MmdAutomation.UserMessenging.TestPlan.TestInfo.HashTestRunCount
	/// needed to be able to test a proposed permutation and determine whether it was
	/// in the exclusion list.  The logic needed to do this was greatly simplified by
	/// the use of a gathering object.
	/// </summary>
	public class PermutationPredicateContainer
	{
		/// <summary>
		/// Add keeps this list free of entries equal under PermutationPredicate.Equals.
		/// </summary>
		private readonly List<PermutationPredicate> mExclusionPredicates = new List<PermutationPredicate>();

		public PermutationPredicateContainer() { }
		public PermutationPredicateContainer(PermutationPredicateContainer right)
		{
			if (right == null)
			{
				// A null source yields an empty container.
				return;
			}
			foreach (PermutationPredicate pp in right)
			{
				Add(pp);
			}
		}
		public PermutationPredicateContainer(IEnumerable<PermutationPredicate> predicates)
		{
			if (predicates == null) return;
			foreach (PermutationPredicate pp in predicates)
			{
				Add(pp);
			}
		}

		/// <summary>
		/// A public GetEnumerator lets foreach work over this type, and the constructors rely on
		/// it.
		/// </summary>
		public IEnumerator<PermutationPredicate> GetEnumerator()
		{
			return mExclusionPredicates.GetEnumerator();
		}

		public int Count
		{
			get { return mExclusionPredicates.Count; }
		}

		public override string ToString()
		{
			string allAsString = string.Empty;
			foreach (PermutationPredicate pp in mExclusionPredicates)
			{
				// Each predicate is followed by CRLF; an empty container gives "".
				allAsString += (pp + "\r\n");
			}
			return allAsString;
		}
		public void Add(PermutationPredicate newPredicate)
		{
			//Do not add a duplicate predicate.
			foreach (PermutationPredicate pp in mExclusionPredicates)
			{
				if(pp.Equals(newPredicate))
				{
					return;
				}
			}
			mExclusionPredicates.Add(newPredicate);
		}
		public void Clear()
		{
			if (mExclusionPredicates != null)
			{
				mExclusionPredicates.Clear();
			}
		}
		public PermutationPredicateContainer Clone()
		{
			// The clone has its own list but holds the same predicate instances.
			PermutationPredicateContainer clone = new PermutationPredicateContainer();
			foreach (PermutationPredicate pp in mExclusionPredicates)
			{
				clone.Add(pp);
			};
			return clone;
		}
		/// <summary>
		/// Only "or" predicates are consulted here; "and" and other operators are skipped without
		/// error.
		/// </summary>
		public bool IsExcluded(PermutationTerm conditionToCheckFor)
		{
			foreach (PermutationPredicate predicate in mExclusionPredicates)
			{
				// The comparison is case-insensitive. A null Operator throws
				// NullReferenceException.
				if (predicate.Operator.ToLower() == "or")
				{
					foreach (PermutationTerm condition in predicate.Terms)
					{
						// PermutationTerm does not overload ==, so this compares references, not
						// Variable/Value.
						if (condition == conditionToCheckFor)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// This exists to test a proposed Permutation against a list of PermutationPredicates.
		/// </summary>
		/// <param name="proposedPermutation">
		/// a list of permutation terms which we are testing
		/// </param>
		/// <param name="violations">
		/// This is an outbound-only parameter.  If the function returns true,
		/// this will contain a list of all exclusion predicate violations found.
		/// </param>
		/// <returns>
		/// true if the proposedPermutation is excluded by exclusion predicates
		/// </returns>
		public bool IsExcluded(Permutation proposedPermutation, PermutationPredicateContainer violations)
		{
			bool isExcluded = false;

			// Every predicate is scanned so that all violations are collected. violations must be
			// non-null.
			foreach (PermutationPredicate potentialViolator in mExclusionPredicates)
			{
				if (potentialViolator.Operator.ToLower() == "or")
				{
					foreach (PermutationTerm condition in potentialViolator.Terms)
					{
						if (proposedPermutation.Contains(condition))
						{
							//You got it, quick comparison since it is a handle comparison
							PermutationPredicate violations2Add = new PermutationPredicate();
							// Each matching OR term is recorded as its own single-term predicate
							// with no operator set.
							violations2Add.Terms = new PermutationTerm[] { condition };
							mAddViolation(violations, violations2Add);
							isExcluded = true;
						}
					}
					//i.e. don't return at the first OR violation here, since you need to note any
					//AND condition.  ORs have the lone condition appended; ANDs have the full condition appended,
					//so you only take notice of the AND condition, not the individual ORs within it.
				}
				else if (potentialViolator.Operator.ToLower() == "and")
				{
					//test the proposed permutation against a single predicate.
					bool allTermsMatch = true;
					foreach (PermutationTerm condition in potentialViolator.Terms)
					{
						if (!proposedPermutation.Contains(condition))
						{
							allTermsMatch = false;
							break;
						}
					}
					if (allTermsMatch)
					{
						//make sure this is the last comparison or duplicates can occur
						//when two conditions in an AND are amongst the list of exclusion conditions.
						mAddViolation(violations, potentialViolator);
						isExcluded = true;
					}
				}
				else
				{
					// Violations found before this throw stay in the caller's container.
					throw new System.ArgumentException("TestInfo.IsExcluded is not handling PermutationPredicates of type operator=" + potentialViolator.Operator);
				}
			}

			return isExcluded;
		}

		/// <summary>
		/// The entry is added only if no equal predicate has been recorded already.
		/// </summary>
		private static void mAddViolation(PermutationPredicateContainer violations, PermutationPredicate pp)
		{
			bool alreadyRecorded = false;
			foreach (PermutationPredicate predicate in violations)
			{
				if(predicate.Equals(pp))
				{
					alreadyRecorded = true;
					break;
				}
			}
			if (!alreadyRecorded)
			{
				violations.Add(pp);
			}

		}
	}
}
