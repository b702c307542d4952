using System;

namespace TestStepLib
{
   public class ResultStat
   {
   }
}
