using System;

namespace TestStepLib.Steps
{
   /// <summary>
   /// What a step shows the user; XmlStep also loads it from a file (root element StepInfo):
   /// a manual step the user confirms, or a command file sent to the scope.
   /// </summary>
   public class StepInfo
   {
      public enum StepType
      {
         ManualStep,
         CmdFileScope
      }

      public string StepTitle;
      public string StatusInfo;
      public StepType Type = StepType.ManualStep;
      /// <summary>
      /// The command file of a CmdFileScope step.
      /// </summary>
      public string Filename;

      public StepInfo()
      {
      }
   }
}
