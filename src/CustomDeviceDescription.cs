using System;

namespace TestStepLib
{
    /// <summary>
    /// Starting from this class allows an instrument app to
    /// add it's own custom device descriptors.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(StandardDeviceDescription))]
    public abstract partial class CustomDeviceDescription
    {
    }

    /// <summary>
    /// Supplied for simple products to describe a device they
    /// suport.
    /// </summary>
    public class StandardDeviceDescription : CustomDeviceDescription
    {
        /// <summary>
        /// Public fields are written by XmlSerializer; the XmlInclude on the base class lets a
        /// CustomDeviceDescription field hold this subtype.
        /// </summary>
        public string Manufacturer;
        public string ModelRegEx;    
        public StandardDeviceDescription()
        {
        }
    }
}
