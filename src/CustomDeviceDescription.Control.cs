using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TestStepLib.Objects;
using AgtAppUtilClass;
using TestStepLib.TestPlan;

namespace TestStepLib
{
	
	/// <summary> Summary description forCustomDeviceDescription.  This is a UserControl and it's height and width may be set upwards of
	///           {500, 500}.  This is by no means an upper limit, especially from a UI coding perspective.  It is, however a
	///           limit determined by ATE TestApp and Feature Test Teams.  Many years were spent helping to standardize
	///           these applications.  We try to hold more strictly to things that were agreed upon by the majority, at that
	///           time (not me alone).  It's not that various reasons are absent, EG: With the given space remaining on a resolution
	///           of 1024x768 THIS is big enough for the logging purpose of this device description.  Moreover, the current size
	///           was chosen by more than one test group, for the savings in excess of half the required disk space, and better use
	///           of the limited space involved, when it exceeded 500pixels.  Currently your Device Description's width may not
	///           exceed 500pixels.  
	/// </summary>
	
	public partial class CustomDeviceDescription : TestStepLib.CustomAppControl
	{
		/// <summary>
		/// Must not exceed the number of ErrorEnd strings (five). nErrors indexes ErrorEnd before
		/// it is compared with this limit.
		/// </summary>
		private const int			MAX_ERRORS = 5;
		
		/// <summary> Required designer variable.</summary>
		private System.ComponentModel.Container		components;

		/// <summary>
		/// Counts too-wide resizes in the designer and picks the ErrorEnd string. It cycles 0 to 4
		/// and goes back to 0 once it reaches MAX_ERRORS.
		/// </summary>
		private int				nErrors;

		public delegate void TestFilterEventHandler( object sender, TestFilterEventArgs e);
		private bool mLoadingProject;

		/// <summary>
		/// Handlers of TestFilterChanged get one shared instance. Whatever Cancel holds after the
		/// last handler has run is what RaiseTestFilterChanged returns.
		/// </summary>
		public class TestFilterEventArgs
		{
			public TestFilter	Filter;
			public bool			Cancel;
			public bool			RequireReset;

			public TestFilterEventArgs(TestFilter filter, bool applyFilter) : this(filter, applyFilter, false)
			{
			}

			/// <summary>
			/// The initializer runs before either constructor body, and both constructors assign
			/// ApplyFilter, so the argument always wins.
			/// </summary>
			public bool ApplyFilter = true;
			public TestFilterEventArgs(TestFilter filter, bool applyFilter, bool requireReset)
			{
				Filter = filter;
				ApplyFilter = applyFilter;
				RequireReset = requireReset;
			}
		}

		// Strings for user flamed application developer
		private string[] ErrorEnd = new string[] {	"Don't Try That Again!",
													"I SAID, Don't Try that again!",
													"Now your really pissing me off!",
													"I'm really going to hurt you next time!",
													"OK, YOU ASKED FOR IT!"};
		public event TestFilterEventHandler TestFilterChanged;


		// 
		// Constructor
		//
		public CustomDeviceDescription()
		{
			// This call is required by the Win.Form Designer.
			InitializeComponent();
		}

		//
		//  Function:    mRecursiveGetPersistableControlList
		// 
		//  Description: This function will populate the passed in ArrayList object with all 
		//  children of the control(param1) that implement the IPersistableControl interface.  
		//  It will request subsequent(all the way down the tree) children to do the same. 
		//  The test that's done is a pretty extensive for VB Functional interface implementors, 
		//  but easier to punch out.  Checking the parent order will just take more code and 
		//  can be done in that subscriber.
		//
		private bool mRecursiveGetPersistableControlList(Control ParentCtl, System.Collections.ArrayList Persistable)
		{
			// Assume this will fail, we must walk at least one scenario
			bool found = false;

			// Populate the object with the current COMM Interface to the found members.
			System.Type[] t = ParentCtl.GetType().GetInterfaces();
			// A control that implements IPersistableControl is added, and its children are then
			// not searched. So a persistable control nested inside another one is never collected,
			// saved or cleared by this class.
			if(null != t)
			{
				foreach(System.Type tp in t)
				{
				
					// GetInterfaces also lists interfaces inherited through a base class or a
					// derived interface, so those controls match as well.
					if(tp.Equals(typeof(TestStepLib.Objects.IPersistableControl)))
					{
						found = true;
						break;
					}
				}

				if(found)
				{
					Persistable.Add(ParentCtl);
				}
			}

			// Now find subsequent interface implementors to be sure there is nothing
			// implements the persistable control several levels deeper.
			if(!found && (null != ParentCtl.Controls))
			{
				foreach(Control c in ParentCtl.Controls)
				{
					bool ret=mRecursiveGetPersistableControlList(c, Persistable);
					found |= ret;
				}
			}

			// True when this control or any control below it was added. Controls are added
			// depth-first, in Controls order.
			return found;
		}
		
		//
		//  Function:    GetPersistableControlList
		// 
		//  Description: This function will return a list of objects that implement the 
		//  IPersistableControl interface.  It currently uses mRecursiveGetPersistableControlList
		//  (), however should the user overload this control list, or create a new 
		//  CustomDeviceDescription different from ours, the virtual function is in place and 
		//  will manage the individual controls.
		//
		public virtual ArrayList GetPersistableControlList()
		{
			// Using ArrayList because it allows the aggregation of all persistable controls
			// with minimal overhead or need for code.
			ArrayList l = new ArrayList();

			bool found = false;

			// Only the children are walked, so this control itself is never in the list, even if
			// it implements IPersistableControl.
			foreach(Control c in this.Controls)
			{
				bool ret=mRecursiveGetPersistableControlList(c, l );
				found |= ret;
			}

			return l;
		}

		// 
		//  Function:    RefreshControlsFromSettings
		// 
		//  Description: This function inspects all controls that implement the 
		//  IPersistableControl interface.  It then calls the IPersistableControl's 
		//  internal overload of SyncWithPersisted value and allows that control to 
		//  manage it's own persisted value.
		//
		public virtual void RefreshControlsFromSettings()
		{
			RefreshControlsFromSettings(false);
		}
		public virtual void RefreshControlsFromSettings(bool initializing)
		{
			// Each call walks the whole control tree again, so controls added since the last call
			// are included.
			ArrayList l = GetPersistableControlList();

			foreach(Control c in l)
			{
				((IPersistableControl)c).SyncWithPersistedValue(initializing);
			}

			// This runs after every control has synced. With the base mOnNeedStartupFilter it
			// throws, so a subclass must override it, or every runtime Load fails here.
			TestFilter filter = mOnNeedStartupFilter();
			// A null filter is still raised, with ApplyFilter false.
			bool applyFilter = filter!=null;
			RaiseTestFilterChanged(filter, applyFilter);
		}

		protected virtual void ProjectLoaded()
		{
		}

		public bool LoadingProject
		{
			get
			{
				return mLoadingProject;
			}
			set
			{
				bool old = mLoadingProject;
				mLoadingProject = value;
				// ProjectLoaded runs only on a change from true to false. Setting false twice, or
				// setting true, does not call it.
				if(old && (!mLoadingProject))
				{
					ProjectLoaded();
				}
			}
		}

		//
		//  Function:    ClearAllValues
		// 
		//  Description: This function should clear all persisting values.  It's called 
		//  automatically when the Control::DesignMode = true.
		//
		public virtual void ClearAllValues()
		{
			// Get a list of all controls that will persist their data.
			ArrayList l = GetPersistableControlList();

			foreach(Control c in l)
			{
				((IPersistableControl)c).ClearSetting();
			}
		}
	
		
		//
		//  Function:    OnLostFocus
		// 
		//  Description: This function is not used by the most of the ATE applications, 
		//  however, it's likely that it will be used by the multitude of users.  It's 
		//  default behavior is to call SaveAllSettings, writing the state of all 
		//  controls to the appropriate persistance mechanism.
		//
		protected override void OnLostFocus( EventArgs e )
		{
			base.OnLostFocus( e );
			// Base first, so LostFocus handlers run before the values are written out.
			SaveAllSettings();
		}
		
		//
		//  Function:    GetReportHeaderGroups
		// 
		//  Description: This function is used by ATE applications to query the 
		//  CustomDeviceDescription for the device header.  The device header is 
		//  later attached as a prefix to ASCII and HTML Reporting through the main 
		//  user interface.
		//
		public virtual ReportHeader.ReportHeaderGroup[] GetReportHeaderGroups()
		{
			// This is to be avoided, thereby acting as a marker to evade bad programming
			// practices.
			if (this.DesignMode)
			{
				// Callers get null, not an empty array, in the designer.
				return null;
			}

			// Collection of ReportHeaderGroups
			ArrayList Groups = new System.Collections.ArrayList();
			
			// There is always exactly one group. Its items follow the same depth-first order as
			// the persistable list.
			ReportHeader.ReportHeaderGroup g = new ReportHeader.ReportHeaderGroup ();
			g.GroupName = "Device Description";
			
			ArrayList Header = new ArrayList();

			// Populate the object with the current COMM Interface to the found members.
			bool found = false;

			foreach(Control c in this.Controls)
			{
				// GetHeaderItem may return null, and RecursiveHandleControls adds that null to
				// Header as it is.
				bool ret=RecursiveHandleControls(Header, c);
				found |= ret;
			}

			g.ReportHeaderItems = Header;
			
			Groups.Add ( g );
			return (ReportHeader.ReportHeaderGroup[])Groups.ToArray(typeof(ReportHeader.ReportHeaderGroup) ) ;
		}

		
		//
		//  Function:    OnVisibleChanged
		// 
		//  Description: Currently does nothing.  It's only use is to trap whether 
		//  self-visibility was changed.
		//
		protected override void OnVisibleChanged( System.EventArgs e )
		{
			base.OnVisibleChanged( e );
		}
		
		//
		//  Function:    RecursiveHandleControls
		// 
		//  Description: This function walks the list of controls contained in the 
		//  CustomDeviceDescription and checks each element to see if it has 
		//  the IProvideReportHeaderItem interface.  This function engages it's self 
		//  in making these decisions with each of the children that it may have (two 
		//  levels deeper).  The ArrayList object contains all the communication 
		//  structures of the found listeners.
		//
		public bool RecursiveHandleControls(System.Collections.ArrayList HeaderItems, Control c)
		{
			// Assume failure
			bool found = false;

			// Populate the object with the type interface.
			System.Type[] t = c.GetType().GetInterfaces();
			if(null != t)
			{
				foreach(System.Type tp in t)
				{
				
					// As with persistable controls, a control that provides a header item hides
					// any providers among its children.
					if(tp.Equals(typeof(TestStepLib.Objects.IProvideReportHeaderItem)))
					{
						found = true;
						break;
					}
				}

				if(found)
				{
					HeaderItems.Add(((IProvideReportHeaderItem)c).GetHeaderItem());
				}
			}

			// Now recurse children of this object to search for lower automated, listeners 
			// for one level deeper
			if(!found && (null != c.Controls))
			{
				foreach(Control c_n in c.Controls)
				{
					bool ret=RecursiveHandleControls(HeaderItems, c_n);
					found |= ret;
				}
			}

			return found;
		}
		
		//
		//  Function:    SaveAllSettings
		// 
		//  Description: Gets the settings from persistable controls and allows the 
		//  CustomDeviceDescription to persist it's data as applicable.  This function 
		//  is called by Load() and OnLostFocus().  The IPersistableControl::
		//  PersistSetting() function is called by this function.
		//
		public void SaveAllSettings()
		{
			ArrayList l = GetPersistableControlList();
			
			foreach(Control c in l)
			{
				((IPersistableControl)c).PersistSetting();
			}

			// Runs after every control has persisted, so an override sees the values just written.
			mSaveAllSettings();
		}

		protected virtual void mSaveAllSettings()
		{
		}

		//
		//  Function:    RegisterResetConnectionHandler
		// 
		//  Description: This function is called by the functional ATE application to 
		//  allow the RESETCONNECTION handler to register with the handlers that 
		//  inform of requests for connections from the plugin.  This function 
		//  provides the mechanism for ensuring a consistent appearance from 
		//  application to application and insures that the handler allocated by the 
		//  main user interface is called when the CustomDeviceDescription requests 
		//  an ITestAutomation connection.
		//
		public void RegisterResetConnectionHandler(EventHandler eventHandler)
		{
			// Get a list of all controls that will persist their data.
			ArrayList l = GetPersistableControlList();

			// Only controls present now are subscribed. Calling this twice subscribes the handler
			// twice, so it then runs twice per event.
			foreach(Control c in l)
			{
				((IPersistableControl)c).ResetConnection += eventHandler;
			}
		}
		
		/// <summary> Clean up after ourselves</summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					// Clean up after our stuf.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "CustomDeviceDescription";
			this.Resize += new System.EventHandler(this.CustomDeviceDescription_Resize);
			this.Load += new System.EventHandler(this.CustomDeviceDescription_Load);
			this.SizeChanged += new System.EventHandler(this.CustomDeviceDescription_SizeChanged);
			this.Leave += new System.EventHandler(this.CustomDeviceDescription_Leave);

		}
		#endregion

		// Slams the user width if it is greater than the upper (arbitrary) limit.
		private void SlamWidth()
		{
			// Applies only in the designer. Setting Size below raises Resize and SizeChanged
			// again, but by then the width is 500, so the message does not repeat.
			if(( this.Size.Width > 500 ) && this.DesignMode )
			{
				UserMsg.Tell("All CustomDeviceDescriptions must have width of <=500pixels.  See Alex Morgan if you need something different.  Yours is " + this.Size.Width + "\n" + this.ErrorEnd[this.nErrors],"See Alex");
				this.nErrors++;
				// On every fifth too-wide resize a new label is added. Labels added earlier are
				// not removed.
				if( this.nErrors >= MAX_ERRORS )
				{
					this.nErrors = 0;
					Label wiseAss = new Label();
					wiseAss.Text = "Don't Do That";
					wiseAss.BackColor = System.Drawing.Color.Black;
					wiseAss.ForeColor = System.Drawing.Color.Violet;
					wiseAss.AutoSize = false;
					wiseAss.Width = 500;
					wiseAss.Font = new Font("Arial", 42.0f);
					this.Controls.Add(wiseAss);
					wiseAss.BringToFront();
				}

				// Only the width is clamped; the height is kept.
				this.Size = new Size(500, this.Size.Height);
			}
		}

		// Handle the load event, this can be used to "kick" the setting on all controls on a need for refresh.
		private void CustomDeviceDescription_Load(object sender, System.EventArgs e)
		{
			// In the designer values are cleared and mOnNeedStartupFilter is not called. At run
			// time the controls are filled from their persisted values with initializing true.
			if( this.DesignMode )
			{
				this.ClearAllValues();	// Clean up any parameters the user may have left to initialize.
				this.SlamWidth();
			}
			else
			{
				this.RefreshControlsFromSettings(true);
			}
		}

		
		// Calls the function to wipe out the user's attempts to make his/her Device Description wider than the upper (overwhelmingly arbitrary) limit.
		private void CustomDeviceDescription_Resize(object sender, System.EventArgs e)
		{
			SlamWidth();
		}

		// Calls the function to wipe out the user's attempts to make his/her Device Description wider than the upper (overwhelmingly arbitrary) limit.
		private void CustomDeviceDescription_SizeChanged(object sender, System.EventArgs e)
		{
			SlamWidth();
		}
		protected bool RaiseTestFilterChanged(TestFilter filter)
		{
			// Applies the filter and asks for no reset.
			return RaiseTestFilterChanged(filter, true, false);
		}

		protected virtual TestFilter mOnNeedStartupFilter()
		{
			throw new NotImplementedException("You must Override CustomDeviceDescription::mOnNeedStartupFilter().  This newly required function returns a TestFilter object that describes the tests that should be available on application startup.");
		}

		protected void RaiseConfigureDevices()
		{
			if (ConfigureDevicesClicked != null)
			{
				ConfigureDevicesClicked(this, new EventArgs());
			}
		}

		/// <summary>
		/// Kept private so outside code can subscribe through NeedConfigureDevices, while only this
		/// class and subclasses (via RaiseConfigureDevices) can raise it.
		/// </summary>
		private event EventHandler ConfigureDevicesClicked;
		public event EventHandler NeedConfigureDevices
		{
			add
			{
				ConfigureDevicesClicked += value;
			}
			remove
			{
				ConfigureDevicesClicked -= value;
			}
		}
		
		protected bool RaiseTestFilterChanged(TestFilter filter, bool ApplyFilter)
		{
			return RaiseTestFilterChanged(filter, ApplyFilter, false);
		}

		protected bool RaiseTestFilterChanged(TestFilter filter, bool ApplyFilter, bool RequireReset)
		{
			bool cancel = false;

			// With no subscriber, no event args are made and the result is false (not cancelled).
			if (TestFilterChanged != null)
			{
				TestFilterEventArgs e = new TestFilterEventArgs(filter, ApplyFilter, RequireReset);
				TestFilterChanged(this, e);
				cancel = e.Cancel;
			}

			return cancel;
		}

		private void CustomDeviceDescription_Leave(object sender, System.EventArgs e)
		{}

		/// <summary>
		/// A new list on each get. It holds only PersistentCheckBoxes with a non-empty
		/// TestPlanConfigVar, in persistable-list order.
		/// </summary>
		public List<PersistentCheckBox> TestPlanCheckBoxes
		{
			get
			{
				List<PersistentCheckBox> checkBoxes = new List<PersistentCheckBox>();

				ArrayList persistableControls = GetPersistableControlList();
				foreach (Object o in persistableControls)
				{
					if (o is PersistentCheckBox)
					{
						PersistentCheckBox checkBox = (PersistentCheckBox) o;
						if (!String.IsNullOrEmpty(checkBox.TestPlanConfigVar))
						{
							checkBoxes.Add(checkBox);
						}
					}
				}
				return checkBoxes;
			}
		}

		public IEnumerable<PermutationTerm> TestPlanSettings
		{
			get
			{
				List<PermutationTerm> result = new List<PermutationTerm>();

				foreach (PersistentCheckBox checkBox in TestPlanCheckBoxes)
				{
					// One term per test-plan check box, whatever its state.
					result.Add(new PermutationTerm(checkBox.TestPlanConfigVar, checkBox.ConfigVar));
				}

				return result;
			}
		}

		public IEnumerable<PermutationTerm> SelectedTestPlanSettings
		{
			get
			{
				List<PermutationTerm> result = new List<PermutationTerm>();

				foreach (PersistentCheckBox checkBox in TestPlanCheckBoxes)
				{
					// Only ticked boxes. Disabled ones count if ticked.
					if (checkBox.Checked)
					{
						result.Add(new PermutationTerm(checkBox.TestPlanConfigVar, checkBox.ConfigVar));
					}
				}

				return result;
			}
		}

		public IEnumerable<PermutationTerm> EnabledTestPlanSettings
		{
			get
			{
				List<PermutationTerm> result = new List<PermutationTerm>();

				foreach (PersistentCheckBox checkBox in TestPlanCheckBoxes)
				{
					// Control.Enabled is also false when a parent is disabled, so boxes inside a
					// disabled container are left out.
					if (checkBox.Enabled)
					{
						result.Add(new PermutationTerm(checkBox.TestPlanConfigVar, checkBox.ConfigVar));
					}
				}

				return result;
			}
		}
	}
}
