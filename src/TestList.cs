/*
 * Holds the tests of one file and finds one of them by ID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib
{
   /// <summary>
   /// The tests of a test-list file.
   /// </summary>
   public class TestList
   {
      [XmlArray("Tests"), XmlArrayItem("Test", typeof(Test))]
      public List<Test> Tests = new List<Test>();

      public Test GetTest(int id)
      {
         // Linear scan: the first test whose header ID matches wins, and null is returned when
         // none does.
         foreach (Test test in Tests)
         {
            if (test.Header.ID == id)
               return test;
         }
         return null;
      }
   }
}
