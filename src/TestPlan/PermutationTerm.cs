using System.Collections.Generic;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// This is basically a KeyValuePair&lt;string, string&gt;, except the Hash and Predicates methods can use type information to do:
	/// PermutationTerm AAA = Instance.CreateNewPermutationTerm();
	/// AAA.Variable = PermutationVariableID.Voltage;
	/// AAA.Value = CommonValues.Val120VAC;
	///      instead of:
	/// KeyValuePair&lt;string, string&gt; BBB = new KeyValuePair&lt;string, string&gt;("Input Recport", "120V");
	///  The bean counters on the PM team would have a lot less coding to do if you do the 1st option.
	/// </summary>
	public class PermutationTerm
	{
		[XmlAttribute("variable")]
		public string Variable;
		[XmlAttribute("value")]
		public string Value;
		public PermutationTerm() { }
		/// <summary>
		/// right must be non-null, otherwise a NullReferenceException is thrown.
		/// </summary>
		public PermutationTerm(PermutationTerm right)
		{
			Variable = right.Variable;
			Value = right.Value;
		}
		public PermutationTerm(string variable, string value)
		{
			Variable = variable;
			Value = value;
		}
		public override string ToString()
		{
			// A term with Variable "x" and Value "1" prints as "x=1".
			return Variable + "=" + Value;
		}
		public override bool Equals(object right)
		{
			if (right == null) return false;
			if (ReferenceEquals(this, right)) return true;
			// An exact type match is required, so a subclass instance never equals a base
			// instance.
			if (GetType() != right.GetType()) return false;

			return mCompareMembers(this, right as PermutationTerm);
		}
		public override int GetHashCode()
		{
			// Concatenation lets "ab"+"c" and "a"+"bc" share a hash. Equals still tells them
			// apart, and null members hash as "".
			return (Variable + Value).GetHashCode();
		}

		private static bool mCompareMembers(PermutationTerm left, PermutationTerm right)
		{
			return left.Variable == right.Variable && left.Value == right.Value;
		}
	}
}
