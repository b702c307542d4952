using System;

namespace TestStepLib
{
   public class AteConstants
   {
   }
   public class PublicAteConstants
   {
   }
   public enum AutoRecoveryType { After_Each_Test }
}
