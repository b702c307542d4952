using System;

namespace AgtAppUtilClass
{
   public class Sicl
   {
      public delegate void ErrorCallback(int err, string msg);
   }
}
