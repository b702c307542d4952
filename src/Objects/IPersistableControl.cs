using System;

namespace TestStepLib.Objects
{
	/// <summary>
	/// A set-up control that keeps its value in a config variable (see CustomDeviceDescription).
	/// </summary>
	public interface IPersistableControl
	{
		/// <summary>Raised when a change of the control's value needs the connection reset.</summary>
		event EventHandler ResetConnection;

		/// <summary>Shows the persisted value in the control.</summary>
		void SyncWithPersistedValue( bool initializing );

		/// <summary>Sets the control back to its default value and persists it.</summary>
		void ClearSetting();

		/// <summary>Writes the control's value to its config variable.</summary>
		void PersistSetting();
	}
}
