using System;

namespace TestStepLib
{
   public delegate void ValidatingControlEventHandler(object sender, ValidatingControlEventArgs e);
   public class ValidatingControlEventArgs
   {
   }
}
