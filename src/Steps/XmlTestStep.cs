using System;

namespace TestStepLib.Steps
{
   public class XmlTestStep : TestStep
   {
   }
}
