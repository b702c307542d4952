/*
 * Serializable record of a reported descriptor and value, whose image path is left out of the XML.
 */
using System.Xml.Serialization;  //for XmlSerializerAttribute

namespace TestStepLib.Steps
{
   public class ReportStep
   {
      public string ActualDescriptor;
      public string ActualValue;
      public bool NeedImage;
      [XmlIgnore]
      public string Imagefile = "";
   }
}
