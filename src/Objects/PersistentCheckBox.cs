using System;

namespace TestStepLib.Objects
{
   public class PersistentCheckBox : System.Windows.Forms.CheckBox
   {
   }
}
