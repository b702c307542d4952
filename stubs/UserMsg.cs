using System;

namespace AgtAppUtilClass
{
   public enum EMsgType { Info }
   public class MessageEventArgs : EventArgs
   {
   }
   public static class UserMsg
   {
   }
}
