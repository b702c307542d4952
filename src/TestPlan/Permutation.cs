using System;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// One combination of settings: a list of permutation terms (variable = value).
    /// The order of the terms does not matter when permutations are compared.
    /// </summary>
    public class Permutation
    {
        private readonly List<PermutationTerm> mTerms = new List<PermutationTerm>();

        public Permutation()
        {
        }

        public Permutation( Permutation right )
        {
            foreach( PermutationTerm term in right.mTerms )
            {
                mTerms.Add( new PermutationTerm( term ) );
            }
        }

        public void Add( PermutationTerm term )
        {
            mTerms.Add( term );
        }

        public void Remove( PermutationTerm term )
        {
            mTerms.Remove( term );
        }

        public bool Contains( PermutationTerm term )
        {
            return mTerms.Contains( term );
        }

        /// <summary>
        /// True if every term of the given permutation is in this one.
        /// </summary>
        public bool Contains( Permutation permutation )
        {
            foreach( PermutationTerm term in permutation.mTerms )
            {
                if( !Contains( term ) )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True if both permutations hold the same terms (in any order).
        /// </summary>
        public bool IsEqualTo( Permutation permutation )
        {
            return mTerms.Count == permutation.mTerms.Count && Contains( permutation ) && permutation.Contains( this );
        }

        public override string ToString()
        {
            string result = string.Empty;
            foreach( PermutationTerm term in mTerms )
            {
                result += term + "\r\n";
            }
            return result;
        }
    }
}
