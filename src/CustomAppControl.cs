using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TestStepLib
{
	/// <summary>
	/// Summary description forCustomAppControl.
	/// </summary>
	public class CustomAppControl : System.Windows.Forms.UserControl
	{
		/// <summary> Required designer variable.</summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// The Evaluator object that allows this control to assess the overall
		/// status of the plugin.
		/// </summary>
		protected Evaluator mEvaluator;

		/// <summary>
		/// The Persistable class that stores the individual Tests configuations.
		/// </summary>
		protected UserConfigs mUserConfigs;

		/// <summary>
		/// The Testlist object that provied a list of all known tests and 
		/// allows operations on the presentation thereof.
		/// </summary>
		protected TestList mTestList;

		/// <summary>
		/// Reference to In-Memory database containing all unformatted test results.
		/// </summary>
		protected ComplianceReporter mComplianceReporter;

		// 
		// Constructor
		//
		public CustomAppControl()
		{
			// This call is required by the Win.Form Designer.
			InitializeComponent();
		}

		// 
		// Function:    Initializes like Construction
		//
		// Description: This function should be overriden by the individual Apps.
		// It is the first "user" code to be called and should be used to call any 
		// Init() type function not requiring the object to have access to data 
		// or control operations.
		// 
		protected virtual void Initialize()
		{
		}

		//
		//  Function:    SetObjects
		// 
		//  Description: The class that contains the UI should override this member. 
		//  It is called once those persistance objects are created & able to 
		//  accept connection from this control.  This function simplifies the 
		//  passing of several similar objects to the control.
		//
		public void SetObjects(Evaluator e, UserConfigs uc, TestList tl, ComplianceReporter cr )
		{
			// All four references are stored before Initialize runs, so an override can use them;
			// none of them is checked for null.
			mEvaluator = e;
			mUserConfigs = uc;
			mTestList = tl;
			mComplianceReporter = cr;
			// Initialize runs from here, not from the constructor, and runs again on every
			// SetObjects call.
			Initialize();
		}

		/// <summary> Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit Dispose, not when called from the
			// finalizer.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			// Runs on both paths so the base UserControl always releases its own resources.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
