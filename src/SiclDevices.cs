using System;

namespace TestStepLib
{
   /// <summary>
   /// The configured instruments, by name: the scope at setting ScopeAddress, any other
   /// device NAME at setting NAMEAddress.
   /// </summary>
   public class SiclDevices
   {
      public const string SCOPE = "scope";

      public static SiclDevice GetDevice(string name)
      {
         string address = string.Equals(name, SCOPE, StringComparison.OrdinalIgnoreCase)
            ? Settings.GetInstance().GetScopeAddress()
            : Settings.GetInstance().GetSetting(name + "Address");
         if (address == null || address == string.Empty)
            return null;
         return new SiclDevice(name, address);
      }
   }

   public class SiclDevice
   {
      public string DeviceName;
      public string Address;

      public SiclDevice(string deviceName, string address)
      {
         DeviceName = deviceName;
         Address = address;
      }
   }
}
