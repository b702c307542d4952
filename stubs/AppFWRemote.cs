// Stand-in for the remote-control types of the vendor's application framework (the host program,
// not rebuilt here): the actions a remote client chooses, and the exceptions sent back to it.
using System;

namespace Agilent.Infiniium.AppFW.Remote
{
   /// <summary>What to do when a test to run already has results.</summary>
   public enum ExistingResultsAction { AskUser }

   /// <summary>Answer a remote client gives in place of a user prompt.</summary>
   public enum CustomPromptAction { Continue, Fail }
}

namespace Agilent.Infiniium.AppFW.Remote.Exceptions
{
   /// <summary>The test run was cancelled (reported to the remote client).</summary>
   public class TestCancelledException : Exception
   {
      public TestCancelledException(string message) : base(message)
      {
      }
   }

   /// <summary>An error reported to the remote client.</summary>
   public class RemoteException : Exception
   {
      public RemoteException(string message) : base(message)
      {
      }
   }
}
