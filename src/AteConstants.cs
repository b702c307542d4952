using System;

namespace TestStepLib
{
   /// <summary>
   /// Texts shared by the set-up controls.
   /// </summary>
   public class AteConstants
   {
      public const string STR_ACCEPTS_USER_DEFINED_TEXT = "<accepts user-defined text>";
      public const string STR_DOESNT_ACCEPT_USER_DEFINED_TEXT = "This setting does not accept user-defined text: choose one of its values.";
   }

   public class PublicAteConstants
   {
      /// <summary>Largest memory depth (points) the scope's functions may use.</summary>
      public const int MaxMemForFunctions = 16000000;
   }

   /// <summary>When the run's results and files are saved for recovery.</summary>
   public enum AutoRecoveryType { None, After_Each_Test }
}
