using System;

namespace TestStepLib.Steps
{
   /// <summary>
   /// The scope's command-file step: sends the command file named by StepDescriptor
   /// (the "action" attribute) to the scope, the default device of SiclCommandFile.
   /// XmlStep makes one for a StepInfo of type CmdFileScope.
   /// </summary>
   public class CmdFileStep : SiclCommandFile
   {
      public CmdFileStep()
      {
      }
   }
}
