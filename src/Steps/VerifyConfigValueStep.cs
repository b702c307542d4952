/*
 * Asks the user a Yes/No question when a configuration variable holds a given value and records
 * the answer in another configuration variable. Every text field is first run through variable
 * substitution. A missing or empty variable is first given DefaultConfigValue. If the value then
 * equals TestValue, the prompt is shown and "yes" or "no" is stored. Otherwise DefaultResponse is
 * stored. PROMPT_IF_EQUAL is the only action it carries out.
 */
using System;
using System.Windows.Forms;
using AgtAppUtilClass;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for VerifyConfigValueStep.
	/// </summary>
	public class VerifyConfigValueStep : TestStep
	{
			public string ConfigName;
			public string ResponseConfig;
			public string TestValue;
			public enum ActionType { PROMPT_IF_EQUAL }; 
			public string Title;
			public string Prompt;
			public string DefaultResponse;
			public string DefaultConfigValue;

			public ActionType Action;

			public VerifyConfigValueStep()
			{
			}

			public override bool ImplementPerformStep()
			{
							string varName = null;
							if (ConfigName != null)
								varName = Eval.SubstituteVars(ConfigName);
							string  responseConfig = null;
							if (ResponseConfig != null)
								responseConfig = Eval.SubstituteVars(ResponseConfig);
							string  newResponse = null;
							if (DefaultResponse != null)
								newResponse = Eval.SubstituteVars(DefaultResponse);
							string  testValue = null;
							if (TestValue != null)
								testValue = Eval.SubstituteVars(TestValue);
							// Starts as empty rather than null, so the seeded configValue below is
							// never null and the Equals call always has an object.
							string  defaultConfigValue = "";
							if (DefaultConfigValue != null)
								defaultConfigValue = Eval.SubstituteVars(DefaultConfigValue);

							string  title = null;
							if (Title != null)
								title = Eval.SubstituteVars(Title);
							string  prompt = null;
							if (Prompt != null)
								prompt = Eval.SubstituteVars(Prompt);

							// Checked only after every field has been substituted; any other
							// action value throws.
							if (Action != ActionType.PROMPT_IF_EQUAL)
								throw new Exception("Action Type not supported: " + Action);

							string configValue = Config.GetInstance().GetVariable(varName);
							if (configValue == null || configValue == "")
							{
								Config.GetInstance().SetVariable(varName, defaultConfigValue);
								configValue = defaultConfigValue;
							}
							// A case-sensitive comparison; a null testValue never matches.
							bool equal = configValue.Equals(testValue);
							if (equal)
							{
								DialogResult result = UserMsg.Ask(null, prompt, title, MessageBoxButtons.YesNo,
									MessageBoxDefaultButton.Button1);
								// When the value does not match, newResponse is stored, which
								// stays null if DefaultResponse is unset.
								if (result == DialogResult.Yes)
									Config.GetInstance().SetVariable(responseConfig, "yes");
								else
									Config.GetInstance().SetVariable(responseConfig, "no");
							}
							else
								Config.GetInstance().SetVariable(responseConfig, newResponse);
							// Every path that does not throw returns true, whatever the user
							// answered.
							return true;
			}

	}
}
