using System;

namespace TestStepLib
{
   public class GeneratedFileSaveStatus
   {
   }
}
