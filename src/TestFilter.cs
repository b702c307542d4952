using System;

namespace TestStepLib
{
   public class TestFilter
   {
   }
}
