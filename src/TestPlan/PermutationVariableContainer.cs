using System;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
	[Serializable]
	public class PermutationVariableContainer
	{
		public List<PermutationVariable> Variables
		{
			get
			{
				return mVariables;
			}
			// Setting null makes Count, Add and enumeration throw; only Clear tolerates it.
			set
			{
				mVariables = value;
			}
		}
		public int Count
		{
			get
			{
				return mVariables.Count;
			}
		}

		public IEnumerator<PermutationVariable> GetEnumerator()
		{
			return mVariables.GetEnumerator();
		}

		public override String ToString()
		{
			String result = String.Empty;
			foreach (PermutationVariable variable in mVariables)
			{
				// Entries are joined with no separator.
				result += variable;
			}
			return result;
		}

		/// <summary>
		/// A var/value pair already present is ignored. Names are compared with ==, which is
		/// case-sensitive.
		/// </summary>
		public void Add(String varName, String valueName)
		{
			foreach(PermutationVariable var in mVariables)
			{
				if (var.Name == varName)
				{
					foreach (PermutationValue value in var.Values)
					{
						if (value.Name == valueName)
						{
							// Already have an entry for this var/value, so don't add
							return;
						}
					}
					// Have an entry for this var, but not this value, so add
					var.Values.Add(new PermutationValue(valueName));
					return;
				}
			}

			// no entry for this var, so add
			PermutationVariable newVar = new PermutationVariable(varName);
			newVar.Values.Add(new PermutationValue(valueName));
			mVariables.Add(newVar);
		}

		public void Add(PermutationVariable permutationVariableToAdd)
		{
			foreach (PermutationValue value in permutationVariableToAdd.Values)
			{
				Add(permutationVariableToAdd.Name, value.Name);
			}
		}

		public void Clear()
		{
			if (mVariables != null)
			{
				mVariables.Clear();
			}
		}

		private List<PermutationVariable> mVariables = new List<PermutationVariable>();
		private bool mFirstPermutation;

		public bool ContainsVar(String varNameToFind)
		{
			foreach (PermutationVariable var in mVariables)
			{
				if (var.Name == varNameToFind)
				{
					return true;
				}
			}
			return false;
		}

		public PermutationVariable CopyVarInfo(String varName)
		{
			foreach (PermutationVariable var in mVariables)
			{
				if (var.Name == varName)
				{
					PermutationVariable returnVar = new PermutationVariable(varName);
					foreach (PermutationValue value in var.Values)
					{
						returnVar.Values.Add(value);
					}
					return returnVar;
				}
			}
			// An unknown name yields an empty PermutationVariable, never null.
			return new PermutationVariable();
		}

		public void OnStartingRun()
		{
			foreach (PermutationVariable var in mVariables)
			{
				var.OnStartingRun();
			}
			mFirstPermutation = true;
		}

		/// <summary>
		/// Advance the permutation variable engine to the next
		/// variable/value combo.
		/// </summary>
		/// <returns>Bool.  Determines if there are any more permutations to run through.  This only affects the 
		/// permutation engine and does not effect the behavior of the plugin in any way.</returns>
		public bool NextPermutation()
		{
			bool morePermutations = true;
			// The first call after OnStartingRun keeps the starting combination without advancing,
			// and returns true even with no variables.
			if (mFirstPermutation)
			{
				mFirstPermutation = false;
			}
			else
			{
				morePermutations = mNextPermutation();
			}

			// All permutation variables that are still active should re-sync the config var with their current perm value
			foreach (PermutationVariable var in mVariables)
			{
				// This re-sync also runs on the call that returns false.
				var.SetConfigVars();
			}

			return morePermutations;
		}

		public Permutation GetCurrentPermutation()
		{
			Permutation perm = new Permutation();
			foreach (PermutationVariable var in mVariables)
			{
				perm.Add(var.CurrentPermutationTerm);
			}

			return perm;
		}

		/// <summary>
		/// Returns true at the first variable whose NextPermutation returns false. Returns false
		/// only if every variable returned true, and also when there are no variables.
		/// </summary>
		private bool mNextPermutation()
		{
			foreach (PermutationVariable var in mVariables)
			{
				bool moreInThisVar = var.NextPermutation();
				if (!moreInThisVar)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An empty list returns true.
		/// </summary>
		public bool ContainsAllTerms(List<PermutationTerm> termsToFind)
		{
			foreach (PermutationTerm term in termsToFind)
			{
				if (!mContainsTerm(term))
				{
					return false;
				}
			}

			return true;
		}

		private bool mContainsTerm(PermutationTerm termToFind)
		{
			foreach (PermutationVariable var in mVariables)
			{
				if (var.Name.Equals(termToFind.Variable))
				{
					foreach (PermutationValue value in var.Values)
					{
						if (value.Name.Equals(termToFind.Value))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
