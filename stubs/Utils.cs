using System;

namespace AgtAppUtilClass
{
   public static class Utils
   {
   }
}
