/*
 * Runs a command file against a named instrument, which is "scope" unless the DeviceName attribute
 * says otherwise. The device is looked up through SiclDevices when DeviceName is set, or at
 * perform time if it never was. The step's descriptor, after variable substitution, names the
 * file, which is resolved against the application directory and run over that device's connection.
 * SICL I/O errors are shown to the user and give false; any other exception propagates.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    public class SiclCommandFile : TestStep
    {

        [XmlAttribute("DeviceName")]
        public string DeviceName
        {
            get { return mDeviceName; }
            // Assigning the name re-resolves the device straight away, including when the XML
            // attribute is deserialized.
            set { mDeviceName = value; mUpdateDevice(); }
        }
        string mDeviceName = "scope";

        SiclDevice mDevice = null;

        void mUpdateDevice()
        {
            mDevice = SiclDevices.GetDevice(DeviceName);
        }
        
        public SiclCommandFile()
        {
        }

        public override bool  ImplementPerformStep()
        {
            // The field initializer does not go through the setter, so with no DeviceName
            // attribute the device is first resolved here.
            if (mDevice == null)
                mUpdateDevice();

            if (mDevice == null)
                throw new Exception("device not found: " + DeviceName);

            bool success = false;
 
            try
            {
                AgtAppUtilClass.Sicl sicl = IOManager.I.GetConnection(mDevice.DeviceName);
 
                // StepDescriptor holds the command file name and may contain variables to expand.
                string file = Eval.SubstituteVars(StepDescriptor);
                
                string pathFile = Utils.GetFile(Settings.GetInstance().AppDir, file);
                sicl.RunCmdFile(pathFile, null);
                success = true;
            }
            catch (Sicl.SiclIOException ex)
            {
                // Only SICL I/O failures are caught; a missing file or other error escapes the
                // step.
                UserMsg.Tell("Error Sending Commands to Device.\nError: " + ex.Message, UserMsg.EMsgType.USER_ERROR);
            }
            return success;
        }
    }
}
