using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using AgtAppUtilClass;
using System.Xml.Serialization;

namespace TestStepLib
{
    /// <summary>
    /// Contains a choice for the OneOfN control type
    /// </summary>
    public class OneOfNCombo : IDisposable
    {

        //---------------------------------------------------------------------
        // Class data members
        //---------------------------------------------------------------------
        private Evaluator mEvaluator;
        public string Description;
        public string LabelString;
        public string VariableName;
        public string DefaultValue;
        public string ALLValue;
        public bool DebugOnly;
        public bool CanEdit = true;
        /// <summary>
        /// The range test is inclusive. These defaults are the extreme doubles, so unset bounds
        /// never reject; MinValue is the most negative double, not the smallest positive one.
        /// </summary>
        public double Min = Double.MinValue;
        public double Max = Double.MaxValue;
        public Choice[] Choices;
        public ComboType Type;
        private ErrorProvider mErrorProvider;
        private string mOldValue;
        public string ReportLabelString;
        private Control mControl = new ComboBox();
        private Choice mDefaultChoice;
        public bool ResetConnectionOnChange;
        public string ValidationRegEx;
        public string ValidationErrorString;
        private System.Windows.Forms.TreeNode mTreeNode;

        [XmlIgnore]
        public TreeNode TreeNode
        {
            get { return mTreeNode; }
            set { mTreeNode = value; }
        }

        public bool AllChosen
        {
            // Compares the stored setting, not the combo text, to "ALL", ignoring case.
            get { return Config.GetInstance().GetVariable(VariableName).ToUpper().Equals("ALL"); }
        }




        /// <summary>
        /// Must be called before validation can fail or the application exits, since the validation
        /// handlers use the error provider unchecked.
        /// </summary>
        public void SetErrorProvider(ErrorProvider e)
        {
            mErrorProvider = e;
        }

        /// <summary>
        /// Assigns an evaluator to object.  This evaluator is used to
        /// update expression strings when links change.
        /// </summary>
        /// <param name="e">Evaluator to be used with object</param>
        public void SetEvaluator(Evaluator e)
        {
            // Choices must already be set; the control is rebuilt only after every choice has the
            // evaluator.
            mEvaluator = e;
            // Set the evaluator for each of the choices
            foreach (Choice c in Choices)
            {
                c.SetEvaluator(e);
            }
            SetupCtrl();
        }

        /// <summary>
        /// returns the underlying combo control for this object.
        /// </summary>
        public ComboBox GetCombo()
        {
            return (ComboBox)mControl;
        }
        public bool IsValueValid(String Value, ref string error, ref string externallyCorrectedValue)
        {
            // Only editable combos run external, range and regex validation; a fixed list just
            // checks membership.
            if (CanEdit)
            {
                try
                {
                    ValidateValue(Value, ref externallyCorrectedValue);
                }
                catch (Exception e)
                {
                    error = e.Message;
                    return false;
                }
            }
            else
            {
                // Must be one of the choices 
                bool found = false;
                // Items hold only shown choices, and the test compares Value, not the displayed
                // Name.
                foreach (Choice c in GetCombo().Items)
                {
                    if (c.Value == Value)
                        found = true;
                }
                if (!found)
                {
                    error = AteConstants.STR_DOESNT_ACCEPT_USER_DEFINED_TEXT;
                    return false;
                }
            }
            return true;

        }
        private bool mInSetValue;
        /// <summary>
        /// Sets the control to the text passed in.  If the text passed
        /// is not one of the options provided by the control's property
        /// list, the control text will be set to the nearest choice property 
        /// value.
        /// </summary>
        /// <param name="NewValue">a string containing the setting</param>
        public void SetValue(String NewValue)
        {
            // Reentrant calls, e.g. from a ComboChanged handler, are ignored without error.
            if (mInSetValue)
                return;

            mInSetValue = true;

            string error = string.Empty;
            string externallyCorrectedValue = string.Empty;
            bool isValueValid = IsValueValid(NewValue, ref error, ref externallyCorrectedValue);  

            if (isValueValid)
            {
                if(!string.IsNullOrEmpty(externallyCorrectedValue))
                    NewValue = externallyCorrectedValue;

                // Publishes first so the selection can be read back from the store, then raises
                // ComboChanged once. PublishValue runs with alertApplication false so no second
                // event fires.
                PublishValue(NewValue, false);
                mGetSelectionFromSettings();                
                OnComboChanged();
            }
            
            // Cleared before throwing, so a rejected value does not block later calls.
            mInSetValue = false;
            
            if(!isValueValid)
                throw new ArgumentException(error);
        }
        /// <summary>
        /// Sets the control item to the default
        /// </summary>
        private bool mPublishing;
        public void DefaultCtrl()
        {
            // The first Default choice across all Choices, shown or not, wins. mDefaultChoice, the
            // last shown Default found by UpdateChoices, is used only when none is flagged.
            Choice defaultChoice = mDefaultChoice;            
            foreach (Choice c in Choices)
            {
                if (c.Default)
                {
                    defaultChoice = c;
                    break;
                }
            }
            this.GetCombo().SelectedItem = defaultChoice;
            
            // Editable combos take their value from Text, so the name is written there too.
            if (this.CanEdit && defaultChoice != null)
                this.GetCombo().Text = defaultChoice.Name;           

            PublishValue(false);            
        }

        /// <summary>
        /// Sets up the main window representation of the control
        /// </summary>
        public void SetupCtrl()
        {
            // Unhooks the handlers before disposing, so the old control's events no longer reach
            // this object.
            if (mControl != null)
            {
                ((ComboBox)mControl).SelectedValueChanged -= new EventHandler(OnComboSelectedValueChanged);
                mControl.TextChanged -= new EventHandler(OnComboTextChanged);
                mControl.LostFocus -= new EventHandler(OnComboLostFocus);
                mControl.Validating -= new CancelEventHandler(OnComboValidating);
                mControl.Validated -= new EventHandler(OnComboValidated);
                mControl.Dispose();
            }

            // Replaces any earlier control, so references taken from GetControl or GetCombo before
            // this call must be fetched again.
            mControl = new ComboBox();
            ComboBox aCombo = (ComboBox)mControl;

            // Populate control with the available choices
            UpdateChoices();
            int maxStringLength = 0;
            Graphics myGraphics = System.Drawing.Graphics.FromHwnd(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);

            // Determine the size of the control based on the text for the options
            //Pass this font like this
            System.Drawing.Font f = aCombo.Font;

            SizeF tempSize;
            foreach (Choice c in Choices)
            {
                if (c.Show)
                {
                    //Finally before calling MeasureString pass the font as a parameter
                    tempSize = myGraphics.MeasureString(c.Name, f, 1000);                    
                    if (tempSize.Width > maxStringLength)
                        maxStringLength = (int)tempSize.Width;
                }
            }
            if (!CanEdit)
                aCombo.DropDownStyle = ComboBoxStyle.DropDownList;

            // Initialize combo
            aCombo.Visible = true;
            aCombo.Location = new Point(0, 0);
            // The width is the widest shown name plus 20: a widest name of 143.6 gives a client
            // width of 163.
            aCombo.ClientSize = new Size(maxStringLength + 20, 20);
            myGraphics.Dispose();

            aCombo.CausesValidation = true;
            // The selection is restored before the handlers are attached, so it neither publishes
            // nor relabels the tree node. The final PublishValue(true) publishes once and raises
            // ComboChanged.
            mGetSelectionFromSettings();

            aCombo.SelectedValueChanged += new EventHandler(OnComboSelectedValueChanged);
            aCombo.TextChanged += new EventHandler(OnComboTextChanged);
            aCombo.LostFocus += new EventHandler(OnComboLostFocus);
            aCombo.Validating += OnComboValidating;
            aCombo.Validated += OnComboValidated;

            PublishValue(true);
        }

        /// <summary>
        /// Updates the choices list to reflect the latest visibility
        /// status of each of the choices.
        /// </summary>
        public void UpdateChoices()
        {
            UpdateChoices(false);
        }
        /// <summary>
        /// Updates the choices list to reflect the latest visibility
        /// status of each of the choices.  
        /// </summary>
        /// <param name="PromptOnValueChanged"></param>
        public void UpdateChoices(bool PromptOnValueChanged)
        {
            ComboBox aCombo = (ComboBox)mControl;
            Choice selectedChoice = aCombo.SelectedItem as Choice;
            aCombo.Items.Clear();
            Choice firstChoice = null;

            foreach (Choice c in Choices)
            {
                if (c.Show)
                {
                    aCombo.Items.Add(c);
                    // A later shown Default overrides an earlier one. mDefaultChoice is never
                    // cleared, so with no shown Default it keeps its previous choice.
                    if (c.Default == true)
                        mDefaultChoice = c;
                    if (firstChoice == null)
                        firstChoice = c;
                }
            }
            // Keeps the earlier selection if it is still shown; otherwise the first shown choice
            // is selected. The user is told only when asked and when a selection existed.
            if (selectedChoice != null && selectedChoice.Show)
                aCombo.SelectedItem = selectedChoice;
            else
            {
                aCombo.SelectedItem = firstChoice;
                if (PromptOnValueChanged && selectedChoice != null && firstChoice != null)
                {
                    UserMsg.Tell("The setting '" +
                        selectedChoice.Name +
                      "' is no longer valid for the control '" + this.ReportLabelString +
                      "'.  The setting will be forced to '" + firstChoice.Name + "'", UserMsg.EMsgType.INFO);
                }
                return;
            }

        }
        /// <summary>
        /// Sets the control to the value set in the Settings
        /// </summary>
        private void mGetSelectionFromSettings()
        {
            Config c = Config.GetInstance();
            Choice sel = mDefaultChoice;
            string setting = null;
            bool valFound = false;

            // First try to find the value of this variable in option collection
            if ((setting = c.GetVariable(this.VariableName)) != null)
            {
                // Matches against all Choices, hidden ones included.
                foreach (Choice aChoice in Choices)
                    if (aChoice.Value == setting)
                    {
                        valFound = true;
                        sel = aChoice;
                        break;
                    }
            }
            // An editable combo with a default keeps an unmatched non-empty setting as free text;
            // otherwise the match, or the default, is selected.
            if (this.CanEdit && mDefaultChoice != null && !valFound && setting != null && setting != "")
                this.GetCombo().Text = setting;
            else
                this.GetCombo().SelectedItem = sel;
        }



        private bool mComboTextChanged = false;

        /// <summary>
        /// Checks the validity of the user input when the 
        /// combo's value changes
        /// </summary>
        public void OnComboValidating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // While the application exits, validation is skipped and the error cleared, so a
                // bad entry cannot block closing.
                if (!AppDebug.Exiting)
                {
                    string val = GetComboText();
                    string externallyCorrectedValue = string.Empty;
                    ValidateValue(val, ref externallyCorrectedValue);
                    if (!string.IsNullOrEmpty(externallyCorrectedValue))
                        GetControl().Text = externallyCorrectedValue;
                }
                else
                {
                    mErrorProvider.SetError(GetCombo(), null);
                }
            }
            catch (Exception ex)
            {
                // Cancel keeps focus in the combo and the text is selected for retyping. Resetting
                // the pending flag keeps lost focus from publishing the rejected text.
                e.Cancel = true;
                GetCombo().Select(0, GetCombo().Text.Length);
                AgtAppUtilClass.Utils.Beep(500, 500);
                mErrorProvider.SetError(GetCombo(), ex.Message);
                mComboTextChanged = false;
            }
        }


        /// <summary>
        /// Retrieves a given value of a control given its label.
        /// </summary>
        /// <returns>a string containing the name associated for the value</returns>
        public String GetComboValue(string text)
        {
            ComboBox aCombo = GetCombo();

            string value = text;
            // Search through the options to find the choice that matches 
            // the given label
            foreach (Choice c in aCombo.Items)
            {
                // The first choice whose Name matches wins; unknown text comes back unchanged.
                if (c.Name == text)
                {
                    value = c.Value;
                    break;
                }
            }
            return value;
        }

        /// <summary>
        /// Retrieves a given value of a control given its label.
        /// </summary>
        /// <returns>a string containing the name associated for the value</returns>
        public String GetComboText(string Value)
        {
            ComboBox aCombo = GetCombo();

            string text = Value;
            // Search through the options to find the choice that matches 
            // the given value
            foreach (Choice c in aCombo.Items)
            {
                // The first choice whose Value matches wins; unknown values come back unchanged.
                if (c.Value == Value)
                {
                    text = c.Name;
                    break;
                }
            }
            return text;
        }

        /// <summary>
        /// Retrieves the value of the selected control
        /// </summary>
        /// <returns>a string containing the selected value</returns>
        public String GetComboValue()
        {
            ComboBox aCombo = (ComboBox)mControl;
            // This stays "UNDEFINED" for a non-editable combo with nothing selected.
            string value = "UNDEFINED";
            if (aCombo.SelectedItem != null)
            {
                Choice c = (Choice)aCombo.SelectedItem;
                value = c.Value;
            }
            // An editable combo maps its text from a choice name to that choice's value; the text
            // "Invalid Number" keeps the selected choice's value instead.
            if (CanEdit)
            {
                if (aCombo.SelectedItem == null && this.Type == ComboType.Numeric)
                {
                    try
                    {
                        // Free numeric text is normalized with the "g" format using the current
                        // culture, so "1e3" becomes "1000" and "0.50" becomes "0.5". Text that
                        // will not parse falls back to the name lookup, which returns the text
                        // itself when no choice has that name.
                        value = String.Format("{0:g}", Double.Parse(aCombo.Text));
                    }
                    catch (Exception)
                    {
                        value = GetComboValue(aCombo.Text);
                    }
                }
                else if (aCombo.Text != "Invalid Number")
                    value = GetComboValue(aCombo.Text);
            }
            return value;
        }

        /// <summary>
        /// Retrieves the text in the combo box - could be invalid
        /// </summary>
        /// <returns>a string containing the combo's text</returns>
        public String GetComboText()
        {
            ComboBox aCombo = (ComboBox)mControl;
            return aCombo.Text;
        }

        /// <summary>
        /// Checks if the text entered is valid.
        /// </summary>
        /// <param name="value">A string containing the text of the control</param>
        /// <exception cref="Exception">Invalid number text</exception>
        /// <exception cref="object">Value is outside of valid range</exception>
        /// <exception cref="object">Regular Expression Failed</exception>
        private void ValidateValue(string value, ref string externallyCorrectedValue)
        {
            // Allow external classes an opportunity to check this setting
            // in case it has external dependancies
            bool externallyHandled = mHandleExternalValidation(value, ref externallyCorrectedValue);

            // When an external handler claims the value, the range and regex checks are skipped
            // entirely.
            if (!externallyHandled)
            {
                if (Type == ComboType.Numeric)
                {
                    try
                    {
                        double Val = double.Parse(value);
                        if (Val > Max || Val < Min)
                            throw new Exception("Value is outside of valid range.  Min= " + Min + ", Max= " + Max);

                    }
                    catch (FormatException)
                    {
                        throw new Exception("\"" + value + "\" is an invalid numerical expression -- Please enter a valid number");
                    }
                }
                if ((ValidationRegEx != null) && (ValidationRegEx != ""))
                {
                    Regex r = new Regex(ValidationRegEx);
                    // The match is unanchored, so the pattern "\d+" accepts "abc1"; use ^ and $ to
                    // test the whole text. This also applies to Numeric combos after the range
                    // check.
                    Match m = r.Match(value);
                    if (!m.Success)
                        throw new Exception(ValidationErrorString);
                }
            }
        }
        /// <summary>
        /// clears out error strings that might have already been set from a
        /// failed check every time a change is made to the value
        /// </summary>
        private void OnComboValidated(object sender, EventArgs e)
        {
            mErrorProvider.SetError(GetCombo(), "");
        }
        /// <summary>
        /// Publishes the selected combo's value to the options list
        /// </summary>
        /// <param name="alertApplication">Determines if the IUMsg should be broadcast to the application</param>
        /// <returns>true if the value has been published successfully, false if failed</returns>
        private bool PublishValue(bool alertApplication)
        {
            return PublishValue(GetComboValue(), alertApplication);
        }
        /// <summary>
        /// Publishes the selected combo's value to the options list
        /// </summary>
        /// <param name="value">The value to apply</param>
        /// <param name="alertApplication">Determines if the IUMsg should be broadcast to the application</param>
        /// <returns>true if the value has been published successfully, false if failed</returns>
        private bool PublishValue(string Value, bool alertApplication)
        {
            bool retVal = true;
            // Guards against reentry, since SetVariable raises ConfigChanged and the revert below
            // changes the selection. A nested call returns true without publishing.
            if (!mPublishing)
            {
                mPublishing = true;
                // calling SetVariable will take care of validation only.
                retVal = Config.GetInstance().SetVariable(VariableName, Value);

                if (retVal)
                {
                    string currentValue = Value;
                    // When "ALL" is chosen and ALLValue is set, the "_Current" companion stores
                    // ALLValue instead. VariableName "Lane", Value "all" and ALLValue "1,2" give
                    // Lane = "all" and Lane_Current = "1,2".
                    if(Value.ToUpper().Equals("ALL") && AllChosen && !string.IsNullOrEmpty(ALLValue))       
                        currentValue = ALLValue;
                                        
                    Config.GetInstance().SetVariable(VariableName + "_Current", currentValue, true);
                    mOldValue = currentValue;
                }
                else
                {
                    // A rejected write puts the combo back to the stored setting.
                    mGetSelectionFromSettings();
                }
                if (alertApplication)
                {
                    OnComboChanged();
                }
                mPublishing = false;
            }
            return retVal;
        }

        /// <summary>
        /// This is to be used by derived classes to update links when
        /// a change has been made
        /// </summary>
        public void OnComboChanged()
        {
            // ResetConnection is raised before ComboChanged.
            if (ResetConnectionOnChange)
            {
                OnResetConnection();
            }

            if (ComboChanged != null)
                ComboChanged(this, new EventArgs());
        }

        /// <summary>
        /// Raises the ResetConnection event
        /// </summary>
        public void OnResetConnection()
        {
            if (ResetConnection != null)
                ResetConnection(this, new EventArgs());
        }

        public event ValidatingControlEventHandler Validating;

        /// <summary>
        /// If an external class needs to check and/or override the validation of the text
        /// </summary>
        private bool mHandleExternalValidation(string valueToCheck, ref string externallyCorrectedValue)
        {
            bool externallyHandled = false;
            if (Validating != null)
            {
                ControlValidationInfo info = new ControlValidationInfo(valueToCheck);    // Initialize the entryValue
                ValidatingControlEventArgs eArgs = new ValidatingControlEventArgs(info, this);
                // Every subscribed handler runs on the same args, so Handled, NewValue and
                // ErrorMessage hold whatever the last writer left.
                Validating(this, eArgs);
                externallyHandled = eArgs.Handled;

                // One of the event handlers has handled this event.
                if (externallyHandled)
                {
                    // NewValue and ErrorMessage are honored only when Handled is set; an error
                    // reaches the caller as an exception.
                    if (eArgs.info.ValueChanged)
                        externallyCorrectedValue = eArgs.info.NewValue;

                    if (eArgs.info.HasError)
                        throw new Exception(eArgs.info.ErrorMessage);
                }
            }
            return externallyHandled;
        }

       

        public event EventHandler ComboChanged;
        public event EventHandler ResetConnection;


        /// <summary>
        /// On the undocmented behavior that ComboChanged events are being 
        /// fired multiple times when the OneOfNCombo is in the OneOfN state, 
        /// we have traced that behavior to the SetVariable(..) method being 
        /// called even when the variable value is the same as before.
        /// </summary>
        /// <param name="sender">The Combo that fired this event</param>
        /// <param name="e">The EventArgs</param>
        private void OnComboSelectedValueChanged(object sender, EventArgs e)
        {
            OnComboTextChanged(sender, e);
            // SetValue publishes on its own, so selection changes it makes are not published
            // twice.
            if (!mInSetValue)   // SetValue publishes its value itself
                PublishValue(true);
            // The selection was just published, so losing focus has nothing pending.
            mComboTextChanged = false;
        }

        /// <summary>
        /// Called when the combo changes value
        /// </summary>
        /// <param name="sender">The Combo that fired this event</param>
        /// <param name="e">The EventArgs</param>
        private void OnComboTextChanged(object sender, EventArgs e)
        {
            // Without a tree node no text change is tracked, so typed text is not published on
            // lost focus.
            if (TreeNode == null)
                return;
            string ctrlText = " (" + GetComboText() + ")";
            // The tree label reads "Label (text)", e.g. "Rate (5)". mComboTextChanged is set only
            // when the label actually changes.
            if (TreeNode.Text.Contains(ctrlText))
            {
                // The appropriate text is already set
                return;
            }

            TreeNode.Text = LabelString + ctrlText;
            mComboTextChanged = true;
        }

        /// <summary>
        /// On the undocmented behavior that ComboChanged events are being 
        /// fired multiple times when the OneOfNCombo is in the OneOfN state, 
        /// we have traced that behavior to the SetVariable(..) method being 
        /// called even when the variable value is the same as before.
        /// </summary>
        /// <param name="sender">The Combo that fired this event</param>
        /// <param name="e">The EventArgs</param>
        private void OnComboLostFocus(object sender, EventArgs e)
        {

            // Typed text is published once, when focus leaves.
            if (mComboTextChanged)
            {
                PublishValue(true);
                mComboTextChanged = false;
            }

        }
        /// <summary>
        /// returns the underlying control for this object.
        /// </summary>
        public Control GetControl()
        {
            return this.mControl;
        }

        /// <summary>
        /// Empty implementation in this class
        /// </summary>
        public void Dispose()
        {
        }
        /// <summary>
        /// Given a value, look up the choice's name
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string GetChoiceNameOfValue(string value)
        {
            // Searches all Choices, hidden ones too, unlike GetComboText, which sees only listed
            // items; unknown values come back unchanged.
            foreach (Choice c in Choices)
            {
                if (c.Value == value)
                {
                    return c.Name;
                }
            }
            return value;
        }     
    }
}
