/*
 * Keeps a check box's state in a Config variable named after the control, writing it on every
 * change and reading it back in SyncWithPersistedValue. While syncing, the mSyncing flag stops
 * OnCheckedChanged from writing the value back or raising ResetConnection. Any change outside
 * syncing and design mode raises ResetConnection when ResetConnectionOnChange is set and a handler
 * is attached.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace TestStepLib.Objects
{
	/// <summary>
	/// A check box that keeps its state in the config variable ConfigVar (its Name) as
	/// "1.0" (checked) or "0.0". When TestPlanConfigVar is set, the box is a value of that
	/// test plan variable (see CustomDeviceDescription.TestPlanSettings).
	/// </summary>
	public class PersistentCheckBox : CheckBox, IPersistableControl
	{
		public event EventHandler ResetConnection;
		private const string CHECKED_VALUE = "1.0";
		private const string UNCHECKED_VALUE = "0.0";
		private string mTestPlanConfigVar;
		private bool mResetConnectionOnChange;
		private bool mSyncing = false;

		public void PersistSetting()
		{
			Config.GetInstance().SetVariable( ConfigVar, Checked ? CHECKED_VALUE : UNCHECKED_VALUE );
		}

		public void ClearSetting()
		{
			// The explicit persist covers a box that was already unchecked, since that assignment
			// raises no change event.
			Checked = false;
			PersistSetting();
		}

		public void SyncWithPersistedValue( bool initializing )
		{
			// When there is no stored value yet, the current state is written and becomes the
			// stored value.
			if( !Config.GetInstance().VariableExists( ConfigVar ) )
			{
				PersistSetting();
				return;
			}

			bool isChecked = Checked;
			// isChecked starts as the current state and is passed by ref to GetVariable to receive
			// the stored value.
			Config.GetInstance().GetVariable( ConfigVar, ref isChecked );
			try
			{
				// Setting Checked raises OnCheckedChanged, and the flag makes it skip persisting;
				// finally clears the flag even when a handler throws.
				mSyncing = true;
				Checked = isChecked;
			}
			finally
			{
				mSyncing = false;
			}
		}

		#region Public Properties
		[CategoryAttribute("Persistent Storage"), DescriptionAttribute("Specifies the name of a Configuration Variable to use to persist the setting.")]
		public string ConfigVar { get { return( this.Name ); } }

		[CategoryAttribute("Persistent Storage"), DescriptionAttribute("Specifies the TestPlan variable this check box is a value of (empty if it is not a TestPlan setting).")]
		public string TestPlanConfigVar { get { return mTestPlanConfigVar; } set { mTestPlanConfigVar = value; } }

		[CategoryAttribute("Framework Settings"), DescriptionAttribute("Specifies whether a change of the setting resets the connection.")]
		public bool ResetConnectionOnChange { get { return mResetConnectionOnChange; } set { mResetConnectionOnChange = value; } }
		#endregion

		#region Event Handlers
		protected override void OnCheckedChanged( EventArgs e )
		{
			base.OnCheckedChanged( e );
			// The DesignMode check keeps the form designer from writing config variables.
			if( mSyncing || DesignMode )
			{
				return;
			}

			PersistSetting();

			if( ResetConnectionOnChange && ResetConnection != null )
			{
				ResetConnection( this, new EventArgs() );
			}
		}
		#endregion
	}
}
