using System;

namespace TestStepLib
{
   public class TestList
   {
   }
}
