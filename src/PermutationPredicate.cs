/*
 * Holds a boolean combination of PermutationTerm objects, an operator string plus an ordered term
 * array, both mapped to XML by the XmlSerializer attributes. The Terms setter checks the array
 * length against the current Operator, so the operator should be set before the terms for the AND
 * rule to take effect. ToString joins the terms with the operator. Equals and GetHashCode both
 * ignore the operator's case and take the terms in their given order.
 */
using System;
using System.Xml.Serialization;

namespace TestStepLib
{
	namespace TestPlan
	{
		public class PermutationPredicate
		{
			public PermutationPredicate()
			{}

			private string mOperator = string.Empty;
			/// <summary>
			/// The operator to use in the comparison.  Supported operators are 'OR' and 'AND'.
			/// </summary>
			[XmlAttribute("operator")]
			public string Operator
			{
				get{return mOperator;}
				set{mOperator = value;}
			}

			private PermutationTerm[] mTerms = new PermutationTerm[0];
			/// <summary>
			/// The terms of the predicate.  If Operator was 'OR', then these terms would be
			/// ANDed together to perform the comparison.
			/// </summary>
			[XmlArray("Terms")]
			[XmlArrayItem("PermutationTerm")]
			public PermutationTerm[] Terms
			{
				get{return mTerms;}
				set
				{
					if(value.Length < 1)
					{
						throw new ArgumentException("Every PermutationPredicate requires at least 1 PermutationTerm.");
					}
					// The operator is read at assignment time, so with an empty or 'OR' operator a
					// single term is accepted.
					if((Operator.ToLower() == "and") && (value.Length < 2))
					{
						throw new ArgumentException("Every PermutationPredicate of type 'AND' requires at least 2 PermutationTerms (only 1 provided).");
					}
					mTerms = value;
				}
			}

			public override string ToString()
			{
				string s = String.Empty;
				string sOp = " " + Operator + " ";
				foreach(PermutationTerm term in Terms)
				{
					s += term + sOp;
				}
				if(s.Length > 0)
					s = s.Substring(0,s.LastIndexOf(sOp));
				return s;
			}

			public override bool Equals (object right)
			{
				if (right == null)
					return false;

				if (ReferenceEquals(this, right))
					return true;

				if (GetType() != right.GetType())
					return false;

				return mCompareMembers(this, right as PermutationPredicate);
			}

			public override int GetHashCode()
			{
				string termsText = string.Empty;
				foreach(PermutationTerm pt in Terms)
					termsText += pt;
				
				// The operator is lower-cased here as in mCompareMembers, so operators that differ
				// only in case hash alike.
				return (Operator.ToLower() + termsText).GetHashCode();
			}

			private static bool mCompareMembers(PermutationPredicate left, PermutationPredicate right)
			{
				if(left.Operator.ToLower() != right.Operator.ToLower())
					return false;
				if(left.Terms.Length != right.Terms.Length)
					return false;
				// Terms are matched position by position, so the same terms in another order are
				// not equal.
				for(int i = 0; i < left.Terms.Length; ++i)
				{
					if(!left.Terms[i].Equals(right.Terms[i]))
						return false;
				}
				return true;
			}
		}
	}
}
