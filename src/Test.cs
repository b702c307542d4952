using System;

namespace TestStepLib
{
   public class Test
   {
   }
}
