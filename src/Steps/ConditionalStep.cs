using System;

namespace TestStepLib.Steps
{
   public class ConditionalStep : TestStep
   {
   }
}
