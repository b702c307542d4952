using System;

namespace TestStepLib
{
   public delegate void ValidatingControlEventHandler(object sender, ValidatingControlEventArgs e);

   /// <summary>
   /// Lets a handler check (and correct) the value entered in a OneOfNCombo: set Handled and
   /// fill info.NewValue or info.ErrorMessage.
   /// </summary>
   public class ValidatingControlEventArgs : EventArgs
   {
      public ControlValidationInfo info;
      public OneOfNCombo Combo;
      public bool Handled;

      public ValidatingControlEventArgs(ControlValidationInfo info, OneOfNCombo combo)
      {
         this.info = info;
         Combo = combo;
      }
   }
}
