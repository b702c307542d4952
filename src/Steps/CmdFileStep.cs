using System;

namespace TestStepLib.Steps
{
   public class CmdFileStep : TestStep
   {
   }
}
