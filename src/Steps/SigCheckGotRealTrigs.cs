using System;
using System.Windows.Forms;
using System.Threading;
using AgtAppUtilClass;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Checks that we are getting real triggers at the current hardware trigger setting--
	/// that is, it issues a trigger and sees that we get a trigger within a certain time.
	/// Turns free running trigger OFF after doing check.
	/// </summary>
	public class SigCheckGotRealTrigs : CheckSignalStep
	{
		public long TimeToWaitMs = 2000;
		public long WaitIncrementMs = 200;
		public bool UseDigitize;

		private bool mCheckRealTrigs(Sicl IO, long WaitMs, ref bool AnyTrigs, bool ResetRegisters)
		{
			IO.Output(":TRIG:SWEEP AUTO;:RUN");
			bool TrigSinceLastQuery;
			bool WaitingForNewData;
			if (ResetRegisters)
			{
				// These first reads only clear stale event-register state, and their values are
				// discarded.
				TrigSinceLastQuery = IO.QueryBool(":TER?");
				WaitingForNewData = IO.QueryBool(":ATER?");
			}
			System.Threading.Thread.Sleep((int)WaitMs);

			TrigSinceLastQuery = IO.QueryBool(":TER?");
			WaitingForNewData = IO.QueryBool(":ATER?");

			// A real trigger needs the trigger flag set without the waiting flag. AnyTrigs is true
			// if either flag is set.
			bool GotTrigs = TrigSinceLastQuery && !WaitingForNewData;
			AnyTrigs = TrigSinceLastQuery || WaitingForNewData;
			return GotTrigs;
		}

		private bool mAttemptTrig(Sicl IO, long timeout, long increment)
		{
			bool result = false;
			long oldTimeout = IO.Timeout;
			try
			{
				IO.ClearErrorQueue();
				long elapsed = 0;

				if (UseDigitize)
				{
					IO.Timeout = timeout;
					IO.Output(":TRIG:SWEEP TRIG");	// make sure we are in TRIG sweep if we have a digitize
					IO.Output(":DIG;");
					IO.Query("*OPC?");
					result = true;
				}
				else
				{
					IO.Output(":TRIG:SWEEP AUTO;:RUN"); // make sure we free running
					bool gotTrigs = false;
					bool res = false;
					bool resetRegisters = true;
					// The status is polled in increments. With 2000/200 the loop makes up to 11
					// checks, because elapsed runs from 0 to 2000 inclusive. It also stops as soon
					// as AnyTrigs is true.
					for (; !gotTrigs && elapsed <= timeout; elapsed += increment)
					{
						res = mCheckRealTrigs(IO, increment, ref gotTrigs, resetRegisters);
						if (resetRegisters == true)
							resetRegisters = false;
						if (res)
							break;
					}
					result = res;
				}
			}
			catch (Exception e)
			{
				// On error the device is cleared and the result stays false. The finally block
				// restores the timeout either way.
				IO.DeviceClear();
			}
			finally
			{
				IO.Timeout = oldTimeout;
			}

			return result;
		}

		protected override bool ImplementCheck(Sicl IO)
		{
			if (!UseDigitize)
				IO.Output(":TRIG:SWEEP AUTO;:RUN"); // make sure we are free running (only for normal uses)
			bool result = mAttemptTrig(IO, TimeToWaitMs, WaitIncrementMs);
			// Acquisition is stopped after the check in both modes.
			IO.Output(":STOP");
			return result;
		}

		public SigCheckGotRealTrigs()
		{ }
	}
}
