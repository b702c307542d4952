/*
 * Declares two empty marker interfaces with no members.
 */
using System;

namespace TestStepLib.Steps
{
   public interface IStep
   {
   }
   public interface IStepReportable
   {
   }
}
