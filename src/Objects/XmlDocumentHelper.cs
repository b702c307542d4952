using System;

namespace TestStepLib.Objects
{
   public static class XmlDocumentHelper
   {
      public delegate void NodeTransformDelegate(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode node);
   }
}
