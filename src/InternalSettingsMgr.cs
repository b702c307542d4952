using System;

namespace TestStepLib
{
   public class InternalSettingsMgr
   {
   }
}
