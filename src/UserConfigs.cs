/*
 * Holds the XML-serialized list of OneOfNCombo configurations and the Choice entries inside them.
 * Constructing one registers it as the process-wide instance returned by GetInstance. SetEvaluator
 * pushes an evaluator down to every combo so that choices can compute Default and Show from
 * expressions. Lookups first map a variable through Settings.UserSettingName, and the readable
 * value comes from the variable's "_Current" entry in Config.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using AgtAppUtilClass;

namespace TestStepLib
{
    [XmlRoot("Configurations")]
    public class UserConfigs
	{
        /// <summary>
        /// Set by the constructor; the assert flags a second construction, which would otherwise
        /// replace this reference.
        /// </summary>
        static UserConfigs sCurrentConfig=null;

        [XmlArrayItem("OneOfNCombo")]
        public OneOfNCombo[] Configs;

        Evaluator mEvaluator = null;

        /// <summary>
        /// Replaces Configs with a single combo of four default choices and serializes this object,
        /// so it is only for producing a sample file.
        /// </summary>
        public void WriteExample(string filename)
        {
            OneOfNCombo defob = new OneOfNCombo();
            Choice fast=new Choice();
            Choice med = new Choice();
            Choice acc = new Choice();
            Choice cst = new Choice();

            defob.Choices = new Choice[] { fast, med, acc, cst };
            Configs = new OneOfNCombo[] {  defob };

            Utils.SendObjectToFile(this, typeof(UserConfigs), filename);
        }

        public OneOfNCombo GetConfig(string Variable)
        {
            // The caller's variable is translated before matching; the first combo with that name
            // wins, and null means no match.
            string name = Settings.GetInstance().UserSettingName(Variable);
            foreach (OneOfNCombo config in Configs)
            {
                if (config.VariableName == name){
                    return config;
                }
            }
            return null;
        }

        public static UserConfigs GetInstance()
        {
            return sCurrentConfig;
        }
        
        public UserConfigs()
        {
            Debugger.Assert(sCurrentConfig == null);
            sCurrentConfig = this;
        }

        public void SetEvaluator(Evaluator e)
        {
            mEvaluator = e;
            // Configs must already be populated, normally by deserialization, before this is
            // called.
            foreach (OneOfNCombo cfg in Configs)
            {
                cfg.SetEvaluator(e);
            }
        }

        public string GetUserReadableValue(string var)
        {
            OneOfNCombo cfg = GetConfig(var);
            // "UNKNOWN" is returned when there is no matching combo or no current value is
            // recorded.
            string userChoice = "UNKNOWN";
            if (cfg != null)
            {
                // For a combo named "Speed" this reads the variable "Speed_Current".
                string currentVariableValue = Config.GetInstance().GetVariable(cfg.VariableName + "_Current");
                if (currentVariableValue != null)
                {
                    string userReadableChoice = cfg.GetComboText(currentVariableValue);
                    userChoice = userReadableChoice;
                }
            }
            return userChoice;
        }
    }

    public class Choice
    {
        Evaluator mEvaluator;

        [XmlAttribute("AlwaysAvailable")]
        public bool AlwaysAvailable;
        
        [XmlAttribute("name")]
        public string Name="None";
        
        [XmlAttribute("value")]
        public string Value="";
        
        [XmlAttribute("default")]
        public string sDefault="false";
        
        bool mShow = true;
        [XmlAttribute("show")]
        public string sShow="true" ;

        bool mShowHardCoded = false;

        [XmlAttribute("available")]
        public string Available = null;
            
        public bool Default
        {
            get 
            {
                if (mEvaluator != null)
                {
                    // Any nonzero result counts as true, so "1" gives true; without an evaluator,
                    // bool.Parse accepts only "true" or "false".
                    double result = mEvaluator.Evaluate(sDefault);
                    return (result != 0);
                }

                return bool.Parse(sDefault);
            }
        }


        public bool Show
        {
            get
            {
                // Precedence is AlwaysAvailable, then a value set in code, then the sShow
                // expression.
                if (AlwaysAvailable)
                    return true;
                
                if (mShowHardCoded)
                    return mShow;

                if (mEvaluator != null)
                {
                    double result = mEvaluator.Evaluate(sShow);
                    return (result != 0);
                }
                return bool.Parse(sShow);
            }

            // After any assignment the getter returns the stored value and sShow is no longer
            // evaluated.
            set { mShowHardCoded = true; if (mShow != value) mShow = value; }
        }
		
        public Choice()
		{
		}

        public override string ToString()
        {
            return Name;
        }

        public void SetEvaluator(Evaluator e)
        {
            mEvaluator = e;
        }
	}

}
