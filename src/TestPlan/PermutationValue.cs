/*
 * Holds one named value with a flag that marks whether it belongs to the current permutation.
 */
using System;



namespace TestStepLib.TestPlan
{
    [Serializable]
    public class PermutationValue
    {
        private bool mInCurrentPermutation = false;
        private string mName;
        public PermutationValue()
        {

        }
        public PermutationValue(string value)
        {
            mName = value;
        }
        public string Name { get{return mName;} set{mName = value;} }
        public bool InCurrentPermutation { get { return mInCurrentPermutation; } set { mInCurrentPermutation = value; } }
        public override string ToString()
        {
            // The two-character prefix keeps names aligned: "- A" for a value in the permutation,
            // "  A" for one outside it.
            return (mInCurrentPermutation?"- ":"  ")+mName;
        }
    }
}
