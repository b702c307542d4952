using System;

namespace TestStepLib.Objects
{
   public class AppEventSink
   {
   }
}
