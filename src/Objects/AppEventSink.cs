using System;

namespace TestStepLib.Objects
{
   /// <summary>
   /// Base class of the application event sinks a plug-in assembly provides: CustomTypes
   /// creates one instance of each subclass it finds when it loads the assemblies.
   /// </summary>
   public abstract class AppEventSink
   {
   }
}
