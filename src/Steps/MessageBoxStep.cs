using System;
using System.Windows.Forms;
using AgtAppUtilClass;
using Agilent.Infiniium.AppFW.Remote;
using static TestStepLib.Test;

namespace TestStepLib.Steps
{
	public class MessageBoxStep : TestStep
	{
		//Output MessageBox type to user to select (requires user input)
		public string Title;
		public string Message;
		public string Url; //used for showing a help file.
        public string Buttons="OK";
		public string DefaultButton="";
		//Output normal/warning/error message type to user (does not require user input)
		public string MessageType="Error";

		//MessageBox type
		public MessageBoxStep() : base()
		{ }

		//Called from TestExecutive
		public override bool ImplementPerformStep()
		{
			// Evaluate message and caption. Note that variables are allowed in the message and caption.
			string strCaption = Eval.SubstituteVars(Title);
			string strMsg = Eval.SubstituteVars(Message);
			string strButtons = Eval.SubstituteVars(Buttons);

			// Check if the buttons parameter is valid.
			MessageBoxButtons msgBoxBut = MessageBoxButtons.OK;
				// Assign a value to avoid uninitialized variable error even though msgBoxBut will always
				// be explicitly assigned since we either successfully assign msgBoxBut the right value
				// or abort the test from within the try/catch block. (Case 66604)
			try
			{
				// Enum.Parse also accepts numeric strings, so "1" gives OKCancel; an undefined
				// number parses without throwing and is caught by the default case below.
				msgBoxBut = (MessageBoxButtons) Enum.Parse(typeof(MessageBoxButtons), strButtons, true);
					// true for ignoring case
			}
			catch(System.ArgumentException )
			{
				UserMsg.Tell("Unknown message box button type: " + strButtons, "Bad parameter", UserMsg.EMsgType.Error);
				throw new AbortTestException(null, "");
			}

			// Select a default button when none was given.
			string strDefaultButton = Eval.SubstituteVars(DefaultButton);

			// When no default button is given, this picks one per button set, e.g. OKCancel gets
			// Button2 (Cancel) and YesNoCancel gets Button3.
			switch (msgBoxBut)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					if(strDefaultButton=="")
						strDefaultButton="Button1";
					break;
				case MessageBoxButtons.OK:
					if(strDefaultButton=="")
						strDefaultButton="Button1";
					break;
				case MessageBoxButtons.OKCancel:
					if(strDefaultButton=="")
						strDefaultButton="Button2";
					break;
				case MessageBoxButtons.RetryCancel:
					if(strDefaultButton=="")
						strDefaultButton="Button2";
					break;
				case MessageBoxButtons.YesNo:
					if(strDefaultButton=="")
						strDefaultButton="Button2";
					break;
				case MessageBoxButtons.YesNoCancel:
					if(strDefaultButton=="")
						strDefaultButton="Button3";
					break;
				default:
					UserMsg.Tell("MessageBoxStep used an unknown message box button type: " + strButtons, "Bad parameter", UserMsg.EMsgType.Error);
					throw new AbortTestException(null, "");
			}

			// Check if the default button parameter is valid.
			MessageBoxDefaultButton msgBoxDefBut = MessageBoxDefaultButton.Button1;
				// Assign a value to avoid uninitialized variable error even though msgBoxDefBut will always
				// be explicitly assigned since we either successfully assign msgBoxDefBut the right value
				// or abort the test from within the try/catch block. (Case 66604)
			try
			{
				// Parsing only checks the name, so Button3 on a two-button set is not rejected
				// here.
				msgBoxDefBut = (MessageBoxDefaultButton) Enum.Parse(typeof(MessageBoxDefaultButton), strDefaultButton, true);//true for ignoring case
			}
			catch(System.ArgumentException )
			{
				UserMsg.Tell("MessageBoxStep used an unknown message box default button: " + strDefaultButton, "Bad parameter", UserMsg.EMsgType.Error);
				throw new AbortTestException(null, "");
			}

			string sType = Eval.SubstituteVars(MessageType);

			UserMsg.EMsgType umtype;
			try
			{
				// MessageType is checked for every button set, so a bad type aborts the test even
				// when a question is asked.
				umtype = (UserMsg.EMsgType) Enum.Parse(typeof(UserMsg.EMsgType), sType, true);//true for ignoring case
			}
			catch(System.ArgumentException )
			{
				UserMsg.Tell("MessageBoxStep used an unknown message type: " + sType, "Bad parameter", UserMsg.EMsgType.Error);
				throw new AbortTestException(null, "");
			}

			DialogResult res = DialogResult.None;

			// With plain OK the step only shows the message; the default button and Url are not
			// used, and res stays None.
			if(msgBoxBut==MessageBoxButtons.OK)
			{
				
				UserMsg.Tell( strMsg, strCaption, umtype);
			}
			else
			{
				MessageEventArgs mbData = new MessageEventArgs();
				mbData.Caption= strCaption;
				mbData.Message= strMsg;
				mbData.Buttons = msgBoxBut;
				mbData.DefaultButton= msgBoxDefBut;
				mbData.Url = Url;

				res = UserMsg.Ask(mbData);
			}

			// Save the which button the user pressed.
			Config.GetInstance().SetVariable("MessageBoxStepResult", res.ToString());

			// Every bad parameter aborts by throwing, so reaching here always means success.
			return true;
		}
	}

}
