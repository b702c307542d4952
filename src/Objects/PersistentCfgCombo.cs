/*
 * A combo box that stores its current value in a configuration variable named after the control,
 * and stores user-typed values in a per-control choices file in the test config directory. Its
 * list is the designer-set choices followed by values loaded from the file, with duplicates
 * removed. Text commits on Leave, on Enter or during a sync, through mProcessNewValue: unseen text
 * is written to the file, the list is rebuilt, and SelectionChanged then lets ChoiceChanged
 * listeners cancel. On cancel the persisted value is restored; otherwise the config variable is
 * written and ResetConnection may fire. The flags mValueChanged, mCancelled, mInit and
 * mSuppressEvents gate these steps.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.IO;

using AgtAppUtilClass;

namespace TestStepLib.Objects
{
	public class PersistentCfgCombo : ComboBox, IPersistableControl, IProvideReportHeaderItem
	{
	

        public event EventHandler ResetConnection;
		/// <summary>
		/// Placeholder text; IsEmpty matches it case-insensitively and PersistSetting stores it as
		/// an empty string.
		/// </summary>
		private const string SELECT_OR_TYPE="(SELECT OR TYPE)";
		/// <summary>
		/// Set on key down unless the key is Backspace, Up, Down or Delete; cleared on key up and
		/// after one completion.
		/// </summary>
		private bool mEnableAutoComplete = false;
		public  string RemoteLabel { get {return mRemoteLabel;} set { mRemoteLabel = value; } }
		public  string RemoteDescription { get {return mRemoteDescription;} set { mRemoteDescription = value; } }
		public  bool ResetConnectionOnChange { get {return mResetConnectionOnChange;} set { mResetConnectionOnChange = value; } }
		/// <summary>
		/// True only after the choices file has been read; while the file is missing, Reload is
		/// retried on each text change and drop-down.
		/// </summary>
		private bool mInit = false;
		/// <summary>
		/// Set by every text change and cleared only when PersistSetting writes; gates both
		/// PersistSetting and mProcessNewValue.
		/// </summary>
		private bool mValueChanged = false;
		/// <summary>
		/// Holds the outcome of the last ChoiceChanged; while true, PersistSetting will not write.
		/// </summary>
		private bool mCancelled = false;
		private string mRemoteLabel;
		private string mRemoteDescription;
		private bool mResetConnectionOnChange;
		private string mReportFieldName;
		private bool mDebugOnly;
		/// <summary>
		/// While above zero, SelectionChanged returns at once, so restoring the persisted text does
		/// not fire ChoiceChanged again.
		/// </summary>
		private int mSuppressEvents = 0;

		public void PersistSetting()
		{
			if( mValueChanged && false == mCancelled )
			{
				string valToPersist = this.Text;
				if( IsEmpty() == true )
				{
					valToPersist = "";
				}

				Config.GetInstance().SetVariable( ConfigVar, valToPersist);

				mValueChanged = false;
			}
		}

		public bool IsEmpty()
		{
			return( this.Text == null || this.Text == "" || this.Text.ToUpper().Equals( SELECT_OR_TYPE ));
		}

		/// <summary>
		/// Example: ReportFieldName "Port" with text "COM3" gives the item ("Port", "COM3"); blank
		/// text or no field name gives null.
		/// </summary>
		public ReportHeader.ReportHeaderItem GetHeaderItem()
		{
			// Do not report empty values.
			if( IsEmpty() == true )
			{
				return null;
			}
			else if( this.ReportFieldName != null && this.ReportFieldName != "" )
			{
				return new ReportHeader.ReportHeaderItem( ReportFieldName, this.Text );
			}

			return null;
		}
		/// <summary>
		/// Example: Choices {"A","B"} with DefaultChoiceIndex 1 sets "B"; an index of -1 or 2 sets
		/// the placeholder. Setting Text marks the value changed, so PersistSetting writes unless
		/// the last change was cancelled.
		/// </summary>
		public void ClearSetting()
		{
			if( DefaultChoiceIndex >= 0 && Choices.Length > DefaultChoiceIndex )
			{
				this.Text = Choices[DefaultChoiceIndex];
			}
			else
			{
				this.Text = SELECT_OR_TYPE;
			}
			PersistSetting();
		}

		private void mSyncWithPersistedValue()
		{
			SyncWithPersistedValue( false );
		}

		/// <summary>
		/// When not initializing and the stored value is not in the list, an editable box adopts it
		/// and commits it through mProcessNewValue, while a fixed list writes its own text back to
		/// config. In both cases, an item equal to the stored value then becomes the text.
		/// </summary>
		public void SyncWithPersistedValue( bool initializing )
		{
			string strVal = Config.GetInstance().GetVariable( ConfigVar );
		
			if( Items.Count==0 )
				LoadComboBox();

			if( !initializing && !mContains(strVal ))
			{
				if( mCanEdit())
				{
					Text = strVal;
					if( Text != strVal )
					{
						Text = strVal;
					}
					mProcessNewValue();
				}
				else
				{
					Config.GetInstance().SetVariable( ConfigVar, this.Text);
				}
			}

			foreach( Object o in this.Items )
			{
				if( o.ToString() == strVal )
					this.Text = strVal;
			}	
		}

		/// <summary>
		/// Only the DropDown style counts as editable; every other style is treated as a fixed
		/// list.
		/// </summary>
		private bool mCanEdit()
		{
			return( DropDownStyle==ComboBoxStyle.DropDown);
		}

		/// <summary>
		/// The file is read only until it has loaded once; the items are rebuilt on every call.
		/// </summary>
		public void LoadComboBox()
		{
			if( mInit == false )
				Reload();
			mLoadItems();
		}

		/// <summary>
		/// Canned values come first, then user values, skipping nulls and repeats; canned {"A","B"}
		/// with file {"B","C"} gives A, B, C.
		/// </summary>
		private void mLoadItems()
		{
			Items.Clear();

			ArrayList arrItems = new ArrayList();

			foreach( string o in mCannedValues)
			{
				if( o != null && !arrItems.Contains( o ) )
				{
					arrItems.Add(o);
				}
			}

			foreach( string o in mValues)
			{
				if( o != null && !arrItems.Contains( o ) )
				{
					arrItems.Add(o);
				}
			}

			this.Items.AddRange(arrItems.ToArray() );
		}
		#region Public Properties
		[CategoryAttribute("Framework Settings"), DescriptionAttribute("Specifies a descriptive name for this setting in the HTML report.")]
		public string ReportFieldName { get { return mReportFieldName; } set { mReportFieldName = value; } }
		
		/// <summary>
		/// Renaming the control changes both the config variable and the choices file name.
		/// </summary>
		[CategoryAttribute("Persistent Storage"), DescriptionAttribute("Specifies the name of a Configuration Variable to use to persist the setting.")]
		public string ConfigVar { get { return( this.Name ); } }
		
		// Holds the name of a file to store and load choices from.
		private string ChoiceFile
		{
			get
			{
				string name;
				// Both branches yield the control name, because ConfigVar returns Name; "cboPort"
				// becomes cboPort.choices.txt in the test config directory.
				if( ConfigVar!=null && ConfigVar != "" )
				{
					name = ConfigVar + ".choices.txt";
				}
				else
				{
					name = this.Name + ".choices.txt";
				}

				return( Path.Combine( Settings.GetInstance().GetTestConfigDir(), name ));
			}
		}
		/// <summary>
		/// User-entered values mirror the choices file; canned values come from Choices and are
		/// never written to the file.
		/// </summary>
		private ArrayList mValues = new ArrayList();
		private ArrayList mCannedValues = new ArrayList();
		[CategoryAttribute("Persistent Storage"), DescriptionAttribute("Index of Default choice")]
		public int DefaultChoiceIndex 
        { 
            get {return( mDefaultChoiceIndex );} 
            set {mDefaultChoiceIndex = value;} 
        }
		
		private int mDefaultChoiceIndex = -1;
		[CategoryAttribute("Persistent Storage"), DescriptionAttribute("Sets the list of choices")]
		public string[] Choices { get { return((string []) mCannedValues.ToArray( typeof( string ))); } set { mCannedValues = new ArrayList( value ); } }

		/// <summary>
		/// Example: an editable box with Choices {"A","B"} yields {accepts-user-text marker, "A",
		/// "B"}.
		/// </summary>
		public string [] RemoteChoiceList
		{
			get
			{
				// If box is editable, create a new list that starts with an "accepts user string" entry
				if ( mCanEdit() )
				{
					string[] AccAllowableValues = new string[Choices.Length + 1];
					
					AccAllowableValues[0] = AteConstants.STR_ACCEPTS_USER_DEFINED_TEXT;
					for ( int ii = 0; ii < Choices.Length; ii++ )
					{
						AccAllowableValues[ii+1] = Choices[ii];
					}
					return AccAllowableValues;
				}
				else
					return Choices;
			}
		}

		public bool DebugOnly { get { return mDebugOnly; } set { mDebugOnly = value; } }

		/// <summary>
		/// Any value is valid when editable; otherwise the value must exactly equal a canned
		/// choice, and file values do not count.
		/// </summary>
		public bool IsValueValid( string value )
		{
			if ( mCanEdit() )
				return true;

			foreach ( string s in Choices )
			{
				if ( s == value )
				return true;
			}
			return false;
		}

		#endregion
		#region Constructor/Destructor
		public PersistentCfgCombo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			if(mDefaultChoiceIndex >= 0 && mDefaultChoiceIndex <= Choices.Length)
			{
				this.SelectedIndex = mDefaultChoiceIndex;
			}
			this.SelectedIndexChanged += new EventHandler(SelectionChanged);
		}

		/// <summary>
		/// Also called directly by mProcessNewValue, so typed text goes through the same cancel and
		/// persist path as a list selection.
		/// </summary>
		private void SelectionChanged( object sender, EventArgs e )
		{
			if( mSuppressEvents > 0 )
				return;

			// Preset so that if a listener throws, the rejected value stays unpersisted and the
			// persisted one is restored.
			mCancelled = true;
			try
			{
				mCancelled = FireChoiceChanged();
			}
			catch
			{
				mCancelSelectionChanged();
				throw;
			}

            if (mCancelled)
            {
                mCancelSelectionChanged();
                return;
            }

            PersistSetting();

            if (ResetConnectionOnChange && ResetConnection != null)
			{
				ResetConnection(this, new EventArgs() );
			}
		}

		/// <summary>
		/// The decrement sits in finally so an exception from the sync cannot leave events
		/// suppressed for good.
		/// </summary>
		private void mCancelSelectionChanged()
		{
			try
			{
				mSuppressEvents++;
				mSyncWithPersistedValue();
			}
			finally
			{
				mSuppressEvents--;
			}
		}

		/// <summary>
		/// With no listeners the change is accepted; all listeners share one args object, so
		/// whoever sets Cancel last decides.
		/// </summary>
		protected bool FireChoiceChanged()
		{
			if( ChoiceChanged != null )
			{
				CancelEventArgs args = new CancelEventArgs();
				ChoiceChanged( this, args );
				return args.Cancel;
			}
			return false;
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave (e);
			mProcessNewValue();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Rebuilt on each open so values added or deleted since the last open appear.
		/// </summary>
		protected override void OnDropDown(EventArgs e)
		{
			if( !mInit ) Reload();
			base.OnDropDown (e);
			mLoadItems();
		}

		/// <summary>
		/// Only file values can be removed; canned choices stay. The file is rewritten and the list
		/// rebuilt.
		/// </summary>
		private void mRemoveChoice( string value )
		{
			if( mValues.Contains( value ) )
			{
				mValues.Remove( value );
				mSaveCurrentUserChoices();
				LoadComboBox();
			}
		}

		/// <summary>
		/// Only the argument is trimmed, so " A" matches item "A" but not item " A".
		/// </summary>
		private bool mContains(string value )
		{
            foreach (Object o in this.Items)
            {
                if (o.ToString() == value.Trim())
                    return true;
            }
            return false;
		}
	
		/// <summary>
		/// If the file exists, only the new line is appended; otherwise the whole user list is
		/// written, creating the file. The placeholder check here is case-sensitive.
		/// </summary>
		protected void SaveChoices()
		{
			if( Text.Trim() == "" || Text.Trim() == SELECT_OR_TYPE) return;
			
			if ( File.Exists( ChoiceFile ) )
			{
				if( mContains( Text ) ) return;

				FileStream fs = null;
				try
				{
					mValues.Add( Text );

					fs = new FileStream( ChoiceFile, FileMode.Append );
					StreamWriter sw = new StreamWriter( fs );

					sw.WriteLine( this.Text );

					sw.Close();
					fs.Close();

					// Raised only on the append path, not when the file is first created.
					OnChoicesSaved( new EventArgs() );
				}
				catch( Exception e )
				{
					throw ( new Exception( "Could not save the value: " + Text + " in the control: " + Name, e ));
				}
				finally
				{
					if( fs != null ) fs.Close();
				}
			}
			else
			{
				if( !mContains(Text))
					mValues.Add( Text );

				try
				{
					mSaveCurrentUserChoices();
				}
				catch( Exception e )
				{
					throw ( new Exception( "Could not save the list to file: " + ChoiceFile + " in the control: " + Name, e ));
				}			
			}
		}

		/// <summary>
		/// An empty list deletes the file, so a later Reload sees it missing and keeps the
		/// in-memory list.
		/// </summary>
		private void mSaveCurrentUserChoices()
		{
			if( mValues.Count == 0 )
			{
				if( File.Exists( ChoiceFile ) )
				{
					File.Delete( ChoiceFile );
				}
				return;
			}

			IEnumerator ii = mValues.GetEnumerator();
			FileStream fs = new FileStream( ChoiceFile, FileMode.Create );
			try
			{
				StreamWriter sw = new StreamWriter( fs );

				while( ii.MoveNext() )
				{
					string v = (string) ii.Current;
					if( v != null ) sw.WriteLine( v );
				}
				sw.Close();
			}
			finally
			{
				fs.Close();
			}
		}

		/// <summary>
		/// Replaces the user list with the file's lines. A missing file is ignored silently; other
		/// errors are shown to the user.
		/// </summary>
		private void Reload()
		{
			FileStream fs = null;
			try
			{
				// If we are in the designer, bail
				if( DesignMode ) return; 

				fs = new FileStream( ChoiceFile, FileMode.Open, FileAccess.Read );
				// Reset the list when we reload.
				mValues = new ArrayList();
				StreamReader sr = new StreamReader( fs );

				while( sr.Peek() != -1 )
				{
					string text = sr.ReadLine();
					mValues.Add( text );
				}
				sr.Close();
				fs.Close();

				mInit = true;
			}
			catch( FileNotFoundException )
			{
			}
			catch( Exception e )
			{
				UserMsg.Tell( "Could not read the saved choices from " + ChoiceFile + ": " + e.Message, UserMsg.EMsgType.Error );
			}
			finally
			{
				if( fs != null ) fs.Close();
			}
		}

		#endregion
		#region Events
		public event EventHandler ChoicesSaved;

		public event CancelEventHandler ChoiceChanged;

		[Description("Raises the Choices Saved event when the user saves an item to the list.")]
		protected virtual void OnChoicesSaved( EventArgs e )
		{
			if( ChoicesSaved != null ) ChoicesSaved( this, e );
		}
		#endregion
		#region Event Handlers
		/// <summary>
		/// Autocomplete runs only for non-empty text when enabled and not remote. Typing "CO" with
		/// items {"COM1","COM3"} sets "COM1" and selects "M1".
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			mValueChanged = true;

			// If we haven't loaded the list, do it now.
			if( !mInit ) Reload();

			string typedText = this.Text;
			if( typedText == null || typedText == "" || !mEnableAutoComplete || RemoteAppUtils.IsRemote )
			{
				base.OnTextChanged (e);
				return;
			}

			// Complete the typed text with the first item that starts with it
			IEnumerator ii = Items.GetEnumerator();
			bool notFound = true;
			while( ii.MoveNext() && notFound )
			{
				string completeString = (string) ii.Current;
				if( completeString != null 
					&& completeString.IndexOf( typedText ) == 0 )
				{
					// Cleared before Text is set, because that assignment re-enters this method,
					// which must then return early.
					mEnableAutoComplete = false;
					Text = completeString;
					SelectionStart = typedText.Length;
					SelectionLength = completeString.Length - typedText.Length;
					notFound = false;
				}
			} 

			base.OnTextChanged (e);		// Do last so AutoComplete will work
		}



		protected override void OnKeyDown(KeyEventArgs e)
		{
			mEnableAutoComplete = !IsAutoCompleteDisablingKey( e.KeyValue );

			// Delete with the list open removes the current text from the user choices and is not
			// passed to the base control.
			if( e.KeyValue == (int) Keys.Delete )
			{
				if( DroppedDown ) mRemoveChoice( Text );
			}
			else
			{
				base.OnKeyDown (e);
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			mEnableAutoComplete = false;
			if ( e.KeyValue == (int) Keys.Delete )
			{
				if ( DroppedDown )
				{
					// Keep a default item so the box is not left empty after a delete.
					if ( Items.Count <= 0 ) Items.Add( SELECT_OR_TYPE);
					// After a delete, the first item (or the placeholder) becomes the text.
					Text = Items[0].ToString();
				}
			}
			else
			{
				base.OnKeyUp (e);
			}
		}

		
		private bool IsAutoCompleteDisablingKey (int key)
		{
			if ((key == (int)Keys.Back) || (key == (int)Keys.Up) ||
				 (key == (int)Keys.Down) || (key == (int)Keys.Delete))
				return true;
			else
				return false;
		}

		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData){
			

			// Enter commits a changed value and returns true, so the key is consumed and not
			// processed further.
			if (msg.WParam.ToInt32() == (int)Keys.Enter){
				if( mValueChanged )
				{
					mProcessNewValue();
				}
				return true;
			}
			else 
			{
				return base.ProcessCmdKey (ref msg, keyData);
			}

		}


		/// <summary>
		/// Unseen text is saved and the list rebuilt before SelectionChanged, so listeners already
		/// find it among the items.
		/// </summary>
		private void mProcessNewValue()
		{
			if( mValueChanged )
			{
				if ( !mContains(Text) )
				{
					SaveChoices();
					LoadComboBox();
				}
				SelectionChanged( this, new EventArgs() );
			}
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		private System.ComponentModel.IContainer components;
		#endregion
	}
}
