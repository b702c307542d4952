using System;

namespace TestStepLib
{
   public class DataFormatConverter
   {
      public enum eDataFormat { LegacyVersionNoTrials, LegacyVersionMultiTrials }
   }
}
