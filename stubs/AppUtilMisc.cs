using System;

namespace AgtAppUtilClass
{
   public static class RemoteAppUtils
   {
   }
   public static class Debugger
   {
   }
   public static class AnalysisFunctions
   {
   }
}
