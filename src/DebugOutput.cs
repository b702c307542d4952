using System;

namespace TestStepLib
{
   public class DebugOutput
   {
   }
}
