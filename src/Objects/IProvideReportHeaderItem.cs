using System;

namespace TestStepLib.Objects
{
   public interface IProvideReportHeaderItem
   {
   }
}
