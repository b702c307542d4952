using System;

namespace Agilent.Infiniium.AppFW.Remote
{
   public enum ExistingResultsAction { AskUser }
   public enum CustomPromptAction { Continue, Fail }
}
namespace Agilent.Infiniium.AppFW.Remote.Exceptions
{
   public class TestCancelledException : Exception
   {
   }
   public class RemoteException : Exception
   {
   }
}
