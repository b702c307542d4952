using System;
using System.Collections;
using AgtAppUtilClass;

namespace TestStepLib
{
   /// <summary>
   /// Hands out the I/O connections of the run: one Sicl per address. The scope is at the
   /// ScopeAddress setting; other instruments are found by name through SiclDevices.
   /// </summary>
   public class IOManager
   {
      private static IOManager sInstance = new IOManager();
      private Hashtable mConnections = new Hashtable();

      public static IOManager I
      {
         get { return sInstance; }
      }

      public Sicl Scope
      {
         get { return mGetConnectionAt(Settings.GetInstance().GetScopeAddress()); }
      }

      public Sicl GetConnection()
      {
         return Scope;
      }

      public Sicl GetConnection(string deviceName)
      {
         if (deviceName == null || deviceName == string.Empty)
            return Scope;
         SiclDevice device = SiclDevices.GetDevice(deviceName);
         if (device == null)
            throw new Exception("device not found: " + deviceName);
         return mGetConnectionAt(device.Address);
      }

      private Sicl mGetConnectionAt(string address)
      {
         Sicl connection = (Sicl)mConnections[address];
         if (connection == null)
         {
            connection = new Sicl(address);
            mConnections[address] = connection;
         }
         return connection;
      }
   }
}
