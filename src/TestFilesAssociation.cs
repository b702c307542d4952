using System;

namespace TestStepLib
{
   public class TestFilesAssociation
   {
   }
}
