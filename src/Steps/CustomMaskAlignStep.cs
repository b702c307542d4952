using System;

namespace TestStepLib.Steps
{
   public class CustomMaskAlignStep : TestStep
   {
   }
}
