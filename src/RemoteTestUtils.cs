using System;
using System.Collections.Generic;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using AgtAppUtilClass;
using static TestStepLib.Test;

namespace TestStepLib
{
    #region RemoteTestUtils class
    public class RemoteTestUtils
    {
        /// <summary>
        /// List of actions to take for existing results.
        /// </summary>
        public static ExistingResultsAction ExistingResultsAction
        {
            set { sExistingResultsAction = value; }
            get { return sExistingResultsAction; }
        }

        /// <summary>
        /// Actions for prompting user to connect device or cancel.
        /// </summary>
        public static CustomPromptAction RemoteUserConnectionPromptAction
        {
            set { sRemoteUserConnectionPromptAction = value; }
            get
            {
                // Suppressing all remote messages overrides the stored action: Continue is
                // returned whatever was set.
                if (UserMsg.RemoteSuppressAllMessages)
                {
                    return CustomPromptAction.Continue;
                }
                else
                {
                    return sRemoteUserConnectionPromptAction;
                }
            }
        }

        /// <summary>
        /// Actions for prompting signal check failure.
        /// </summary>
        public static CustomPromptAction RemoteUserSignalCheckFailAction
        {
            set { sRemoteUserSignalCheckFailAction = value; }
            get
            {
                // Same override as the connection prompt action.
                if (UserMsg.RemoteSuppressAllMessages)
                {
                    return CustomPromptAction.Continue;
                }
                else
                {
                    return sRemoteUserSignalCheckFailAction;
                }
            }
        }

        #region Methods
        /// <summary>
        /// Pull the remote exception from the innermost inner exception to the 
        /// top where the remote exception is. Pad the exceptions between
        /// service manager and remote process with remote exception information
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static Exception HandleRemoteException(Exception e)
        {
            Exception ex = e;

            // Returns null when not remote, so callers must check for null before using the
            // result.
            if (RemoteAppUtils.IsRemote == false)
            {
                return null;
            }

            //dig deep for the innermost innerexception to grab the correct remote 
            //info and call stack.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            // Only the innermost exception is checked; a RemoteException found there is returned
            // as is, keeping its own message and stack.
            RemoteException remoteException = ex as RemoteException;
            if (remoteException == null)
            {
                // This type test uses the outer exception e, not the innermost one, and the new
                // exception carries e's message.
                if (typeof(UserCancelledTestException).IsAssignableFrom(e.GetType()))
                {
                    ex = new TestCancelledException(e.Message);
                }
                else
                {
                    // if the remote process goes away before the Local side try to shut it down
                    // a running remote exception is thrown.
                    ex = new RemoteException(e.Message);
                }
            }

            return ex;
        }

        #endregion
        #region private members

        /// <summary>
        /// Until set, existing results ask the user, and connection or signal-check prompts fail.
        /// </summary>
        static ExistingResultsAction sExistingResultsAction = ExistingResultsAction.AskUser;
        static CustomPromptAction sRemoteUserConnectionPromptAction = CustomPromptAction.Fail;
        static CustomPromptAction sRemoteUserSignalCheckFailAction = CustomPromptAction.Fail;

        #endregion
    }
    #endregion
}
