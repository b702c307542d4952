using System;

namespace TestStepLib
{
   public class IOManager
   {
   }
}
