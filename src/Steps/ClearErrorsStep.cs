using System;

namespace TestStepLib.Steps
{
   public class ClearErrorsStep : TestStep
   {
   }
}
