using System;
using System.Collections.Generic;
using System.Text;


namespace TestStepLib.TestPlan
{
    [Serializable]
    public class PermutationVariable
    {
        string mName;
        readonly string NL = Environment.NewLine;
        List<PermutationValue> mValues = new List<PermutationValue>();

        #region Construction
        // Default constructor for XML serialization
        public PermutationVariable()
        {
        }

        public PermutationVariable(string name)
        {
            mName = name;
        }

        /// <summary>
        /// Only each value's Name is passed on to the copy.
        /// </summary>
        public PermutationVariable(PermutationVariable permutationVariable)
        {
            mName = permutationVariable.mName;
            foreach (PermutationValue permutationValue in permutationVariable.mValues)
            {
                mValues.Add(new PermutationValue(permutationValue.Name));
            }
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public List<PermutationValue> Values
        {
            get { return mValues; }
            set { mValues = value; }
        }

        /// <summary>
        /// Returns the first marked value, or an empty term when none is marked, as before
        /// OnStartingRun.
        /// </summary>
        public PermutationTerm CurrentPermutationTerm
        {
            get
            {

                foreach (PermutationValue permutationValue in Values)
                {
                    if (permutationValue.InCurrentPermutation)
                        return new PermutationTerm(Name, permutationValue.Name);
                }
                return new PermutationTerm();
            }
        }
        #endregion

        public override string ToString()
        {
            StringBuilder rslt = new StringBuilder("\t");
            rslt.Append(mName).Append(NL);

            foreach (PermutationValue permutationValue in mValues)
            {
                rslt.Append("\t\t");
                rslt.Append(permutationValue);
                rslt.Append(NL);
            }

            return rslt.ToString();
        }

        public bool ContainsValue(string valueName)
        {
            foreach (PermutationValue permutationValue in mValues)
            {
                if (permutationValue.Name == valueName)
                    return true;
            }
            return false;
        }

        // This method marks the first value as "InCurrentPermutation" and selects it.
        public void OnStartingRun()
        {
            foreach (PermutationValue permutationValue in mValues)
            {
                mUnselectValue(permutationValue);
            }
            // Requires at least one value; an empty list throws ArgumentOutOfRangeException.
            mSelectValue(mName, mValues[0]);
        }
             

        // Cycles through all of the values for this variable and marks/selects 
        // the next one. If we are at the end of our list of values, 
        // the first value is marked/selected.
        // Returns true if the last value was the current one.
        public bool NextPermutation()
        {
            bool rslt = false;
            PermutationValue previousPV = null;
            PermutationValue nextPV = null;
            // find the previous value and the one after it
            foreach (PermutationValue permutationValue in mValues)
            {
                if (rslt)
                {
                    nextPV = permutationValue;
                    break;
                }

                if (permutationValue.InCurrentPermutation)
                {
                    previousPV = permutationValue;
                    rslt = true;
                }               
            }

            // If the last one was running, return true.
            if (previousPV != null && nextPV == null)
            {
                rslt = true;
            }
            else
            {
                rslt = false;
            }

            // If we dont' have a next one, just return the first one.
            if (nextPV == null)
            {
                // An empty value list throws here, as in OnStartingRun.
                nextPV = mValues[0];
            }
            
            //set all values to false except the next one
            foreach (PermutationValue permutationValue in mValues)
            {
                // Matching is by name, so values with duplicate names are all selected together.
                if (permutationValue.Name == nextPV.Name)
                {
                    mSelectValue(mName, permutationValue);
                }
                else
                {
                    mUnselectValue(permutationValue);
                }
            }

            return rslt;
        }

        private static void mSelectValue(string varName, PermutationValue permutationValue)
        {
            permutationValue.InCurrentPermutation = true;
            // The Config variable named after this variable holds the selected value's name.
            Config.GetInstance().SetVariable(varName, permutationValue.Name);
        }

        private static void mUnselectValue(PermutationValue permutationValue)
        {
            permutationValue.InCurrentPermutation = false;
        }

        // Set config var correctly for multiple if-conditions
        public void SetConfigVars()
        {
            // Each value name becomes its own Config variable: with B current, A=0.0, B=1.0 and
            // C=0.0.
            foreach (PermutationValue permutationValue in mValues)
            {
                Config.GetInstance().SetVariable(permutationValue.Name,
                    permutationValue.InCurrentPermutation ? "1.0" : "0.0");
            }
        }
    }
}
