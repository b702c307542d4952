using System;

namespace TestStepLib
{
   public class Evaluator
   {
   }
}
