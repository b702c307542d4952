/*
 * Holds report header values as name/value items sorted into named groups, in a form XmlSerializer
 * writes as ReportHeaderGroups containing ReportHeaderItems. AddHeader finds or appends the group,
 * then overwrites an item with the same name or appends a new one. Names therefore stay unique
 * within a group as long as items are added only through AddHeader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib
{
   /// <summary>
   /// The header of a report: named values (device description, versions, date)
   /// in named groups.
   /// </summary>
   public class ReportHeader
   {
      /// <summary>
      /// group of the headers added without a group
      /// </summary>
      public const string DEFAULT_GROUP = "General";

      public class ReportHeaderGroup
      {
         public string GroupName;
         /// <summary>
         /// The ArrayList is untyped, so XmlArrayItem with typeof(ReportHeaderItem) tells the
         /// serializer the element type.
         /// </summary>
         [XmlArray("ReportHeaderItems"), XmlArrayItem("ReportHeaderItem", typeof(ReportHeaderItem))]
         public ArrayList ReportHeaderItems = new ArrayList();

         public ReportHeaderGroup()
         {
         }
      }

      public class ReportHeaderItem
      {
         public string Name;
         public string Value;

         /// <summary>
         /// XmlSerializer needs the parameterless constructors to rebuild items and groups when
         /// loading.
         /// </summary>
         public ReportHeaderItem()
         {
         }

         public ReportHeaderItem(string name, string value)
         {
            Name = name;
            Value = value;
         }
      }

      [XmlArray("ReportHeaderGroups"), XmlArrayItem("ReportHeaderGroup")]
      public List<ReportHeaderGroup> ReportHeaderGroups = new List<ReportHeaderGroup>();

      public ReportHeader()
      {
      }

      /// <summary>
      /// Sets header name to value in the group (made when missing).
      /// </summary>
      public void AddHeader(string groupName, string name, string value)
      {
         // Group names match by exact, case-sensitive string equality, and a null groupName
         // matches a group whose name is null.
         ReportHeaderGroup group = ReportHeaderGroups.Find(delegate (ReportHeaderGroup g) { return g.GroupName == groupName; });
         if (group == null)
         {
            group = new ReportHeaderGroup();
            group.GroupName = groupName;
            ReportHeaderGroups.Add(group);
         }

         foreach (ReportHeaderItem item in group.ReportHeaderItems)
         {
            if (item.Name == name)
            {
               // Only the first item with the name is updated; groups and items keep their
               // insertion order.
               item.Value = value;
               return;
            }
         }
         group.ReportHeaderItems.Add(new ReportHeaderItem(name, value));
      }

      public void AddHeader(string name, string value)
      {
         AddHeader(DEFAULT_GROUP, name, value);
      }
   }
}
