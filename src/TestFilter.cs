using System;

namespace TestStepLib
{
   /// <summary>
   /// Describes the tests to make available; a CustomDeviceDescription hands it to the
   /// application through its TestFilterChanged event.
   /// </summary>
   public class TestFilter
   {
   }
}
