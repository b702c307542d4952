// Stand-in for the vendor's message boxes (AgtAppUtilClass.UserMsg): messages are printed to the
// console, and a question is answered with its default button.
using System;
using System.Windows.Forms;

namespace AgtAppUtilClass
{
   /// <summary>What a question to the user shows.</summary>
   public class MessageEventArgs : EventArgs
   {
      public string Caption;
      public string Message;
      public MessageBoxButtons Buttons = MessageBoxButtons.OK;
      public MessageBoxDefaultButton DefaultButton = MessageBoxDefaultButton.Button1;
      public string Url;
   }

   public static class UserMsg
   {
      public enum EMsgType { Info, INFO, Error, MT_ERROR, USER_ERROR, Stat_Msg }

      /// <summary>When set (remote control), nothing is shown.</summary>
      public static bool RemoteSuppressAllMessages;

      public static void Tell(string msg, EMsgType type)
      {
         Tell(msg, type.ToString(), type);
      }

      public static void Tell(string msg, string caption)
      {
         Tell(msg, caption, EMsgType.Info);
      }

      public static void Tell(string msg, string caption, EMsgType type)
      {
         if (!RemoteSuppressAllMessages)
            Console.WriteLine("[" + type + "] " + caption + ": " + msg);
      }

      public static DialogResult Ask(MessageEventArgs args)
      {
         DialogResult[] answers = mAnswers(args.Buttons);
         int index = args.DefaultButton == MessageBoxDefaultButton.Button2 ? 1
            : args.DefaultButton == MessageBoxDefaultButton.Button3 ? 2 : 0;
         DialogResult answer = answers[index < answers.Length ? index : 0];
         if (!RemoteSuppressAllMessages)
         {
            Console.WriteLine("[Ask] " + args.Caption + ": " + args.Message
               + (string.IsNullOrEmpty(args.Url) ? "" : " (" + args.Url + ")")
               + " [" + string.Join("/", answers) + "] -> " + answer);
         }
         return answer;
      }

      public static DialogResult Ask(IWin32Window owner, string msg, string caption,
         MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
      {
         MessageEventArgs args = new MessageEventArgs();
         args.Message = msg;
         args.Caption = caption;
         args.Buttons = buttons;
         args.DefaultButton = defaultButton;
         return Ask(args);
      }

      private static DialogResult[] mAnswers(MessageBoxButtons buttons)
      {
         switch (buttons)
         {
            case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
            case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
            case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
            case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
            case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
            default: return new[] { DialogResult.OK };
         }
      }
   }
}
