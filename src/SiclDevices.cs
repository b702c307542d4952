using System;

namespace TestStepLib
{
   public class SiclDevices
   {
   }
   public class SiclDevice
   {
   }
}
