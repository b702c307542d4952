using System;

namespace TestStepLib.Objects
{
   public interface IPersistableControl
   {
   }
}
