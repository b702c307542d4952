using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using AgtAppUtilClass;

namespace TestStepLib.Objects
{
   /// <summary>
   /// Small helpers to rework an XmlDocument (used to bring old report files up to date).
   /// </summary>
   public static class XmlDocumentHelper
   {
      public delegate void NodeTransformDelegate(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode node);

      /// <summary>
      /// Calls transform on each node of the list (taken before any is changed).
      /// </summary>
      public static void TransformNodeList(XmlDocument xmlDoc, XmlNodeList nodes, NodeTransformDelegate transform)
      {
         foreach (XmlNode node in mSnapshot(nodes))
            transform(xmlDoc, node);
      }

      /// <summary>
      /// Appends an empty element named name to parent.
      /// </summary>
      public static XmlNode CreateChildElement(XmlDocument xmlDoc, XmlNode parent, string name)
      {
         return parent.AppendChild(xmlDoc.CreateElement(name));
      }

      /// <summary>
      /// Appends an element named name holding the text value to parent.
      /// </summary>
      public static XmlNode CreateChildElementWithValue(XmlDocument xmlDoc, XmlNode parent, string name, string value)
      {
         XmlNode child = CreateChildElement(xmlDoc, parent, name);
         child.InnerText = value;
         return child;
      }

      /// <summary>
      /// Text of the child element name, or empty when there is none.
      /// </summary>
      public static string GetChildElementText(XmlNode node, string name)
      {
         XmlNode child = node.SelectSingleNode(name);
         if (child == null)
            return String.Empty;
         return child.InnerText;
      }

      /// <summary>
      /// The child element name as a number, NaN when missing or not a number.
      /// </summary>
      public static double GetDoubleChildElementValue(XmlNode node, string name)
      {
         double value;
         if (double.TryParse(GetChildElementText(node, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return value;
         return Double.NaN;
      }

      /// <summary>
      /// The child element name written as a number with SI prefix and units
      /// (as Utils.FormatSci + Units, the units taken from the sibling Units element),
      /// NaN when it is not a number.
      /// </summary>
      public static double GetDoubleChildElementValueFromDoubleWithUnits(XmlNode node, string name)
      {
         string text = GetChildElementText(node, name);
         string units = GetChildElementText(node, "Units");
         double value;
         try
         {
            if (double.TryParse(Utils.UnformatSci(text, units), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
               return value;
         }
         catch (Exception)
         {
            // text that is no number (an ActualText result)
         }
         return Double.NaN;
      }

      /// <summary>
      /// Appends to node a copy of its child element fromName, named toName.
      /// </summary>
      public static void CopyChildNode(XmlDocument xmlDoc, XmlNode node, string fromName, string toName)
      {
         XmlNode child = node.SelectSingleNode(fromName);
         if (child != null)
            node.AppendChild(mCopyRenamed(xmlDoc, child, toName));
      }

      /// <summary>
      /// Appends to destination a copy of each node xpath selects from source.
      /// </summary>
      public static void CopyNodeListTo(XmlDocument xmlDoc, XmlNode source, string xpath, XmlNode destination)
      {
         foreach (XmlNode node in mSnapshot(source.SelectNodes(xpath)))
            destination.AppendChild(node.CloneNode(true));
      }

      /// <summary>
      /// Appends to destination a copy, named newName, of each node xpath selects from source.
      /// </summary>
      public static void CopyNodeListAndRenameTo(XmlDocument xmlDoc, XmlNode source, string xpath, string newName, XmlNode destination)
      {
         foreach (XmlNode node in mSnapshot(source.SelectNodes(xpath)))
            destination.AppendChild(mCopyRenamed(xmlDoc, node, newName));
      }

      private static XmlNode mCopyRenamed(XmlDocument xmlDoc, XmlNode node, string newName)
      {
         XmlElement copy = xmlDoc.CreateElement(newName);
         if (node.Attributes != null)
         {
            foreach (XmlAttribute attribute in node.Attributes)
               copy.Attributes.Append((XmlAttribute)attribute.CloneNode(true));
         }
         foreach (XmlNode child in node.ChildNodes)
            copy.AppendChild(child.CloneNode(true));
         return copy;
      }

      private static List<XmlNode> mSnapshot(XmlNodeList nodes)
      {
         List<XmlNode> list = new List<XmlNode>();
         foreach (XmlNode node in nodes)
            list.Add(node);
         return list;
      }
   }
}
