using System;

namespace TestStepLib.Steps
{
   public class ComplianceLimits
   {
   }
}
