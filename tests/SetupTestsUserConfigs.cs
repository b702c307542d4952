/*
 * Tests OneOfNCombo user configurations as an application reads them from XML: defaults and shown
 * choices chosen by expressions over config variables, the value published as a config variable,
 * numeric-range, regular-expression and fixed-choice checks, a validating handler,
 * connection-reset events and the written example. mLoad gives every variable name a fresh numeric
 * suffix, so tests sharing the Config singleton never read each other's variables. Tests that look
 * up a combo first set the condition variables, then call SetEvaluator, then GetConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AgtAppUtilClass;
using TestStepLib;
using Xunit;

namespace TestStepLib.Tests
{
   public class SetupTestsUserConfigs
   {
      /// <summary>
      /// Static so the suffix keeps rising across the instances xUnit makes for each test.
      /// </summary>
      private static int sCount;

      /// <summary>User configurations read from XML as an application reads them; variables get a fresh suffix.</summary>
      private static UserConfigs mLoad(string combos, out string n)
      {
         // Each # in the XML becomes the suffix: on the third load S6Rate# reads S6Rate3.
         n = (++sCount).ToString();
         string file = Path.Combine(TestDirs.NewDir(), "userconfigs.xml");
         File.WriteAllText(file, "<Configurations><Configs>" + combos.Replace("#", n) + "</Configs></Configurations>");
         return (UserConfigs)Utils.GetObjectFromFile(typeof(UserConfigs), file);
      }

      /// <summary>
      /// Four choices: 1.5 always; 3 is the default when S6Gen is 0; 6 is the default and is shown
      /// only when S6Gen is 1; ALL stands for the ALLValue list. A change asks for a connection
      /// reset.
      /// </summary>
      private const string RATE =
         "<OneOfNCombo><LabelString>Rate</LabelString><VariableName>S6Rate#</VariableName><ALLValue>1.5,3,6</ALLValue>" +
         "<ResetConnectionOnChange>true</ResetConnectionOnChange><Choices>" +
         "<Choice name=\"1.5 Gb/s\" value=\"1.5\" />" +
         "<Choice name=\"3 Gb/s\" value=\"3\" default=\"S6Gen# == 0\" />" +
         "<Choice name=\"6 Gb/s\" value=\"6\" default=\"S6Gen# == 1\" show=\"S6Gen# == 1\" />" +
         "<Choice name=\"All rates\" value=\"ALL\" /></Choices></OneOfNCombo>";

      private static List<string> mItems(OneOfNCombo combo)
      {
         List<string> names = new List<string>();
         foreach (Choice c in combo.GetCombo().Items)
            names.Add(c.Name);
         return names;
      }

      [Fact]
      public void ConfigurationFromXmlPublishesItsDefaultAndTheChosenValue()
      {
         string n;
         UserConfigs configs = mLoad(RATE, out n);
         Config config = Config.GetInstance();
         // S6Gen 0 makes 3 Gb/s the default and hides 6 Gb/s.
         config.SetVariable("S6Gen" + n, "0");
         configs.SetEvaluator(new Evaluator());

         // GetConfig accepts the name with the _cfg_ prefix here and without it in the other
         // tests; an unknown name gives null.
         OneOfNCombo rate = configs.GetConfig("_cfg_S6Rate" + n);
         Assert.Equal(new[] { "1.5 Gb/s", "3 Gb/s", "All rates" }, mItems(rate));
         // The default is published at once, and GetUserReadableValue gives its choice name.
         Assert.Equal("3", config.GetVariable("S6Rate" + n));
         Assert.Equal("3 Gb/s", configs.GetUserReadableValue("S6Rate" + n));

         rate.SetValue("ALL");
         Assert.Equal("ALL", config.GetVariable("S6Rate" + n));
         // Choosing ALL stores ALL and puts the ALLValue list in a companion variable ending in
         // _Current.
         Assert.Equal("1.5,3,6", config.GetVariable("S6Rate" + n + "_Current"));
         Assert.Null(configs.GetConfig("S6Unknown"));
      }

      [Fact]
      public void ShowAndDefaultAreExpressionsOfConfigVariables()
      {
         string n;
         UserConfigs configs = mLoad(RATE, out n);
         Config.GetInstance().SetVariable("S6Gen" + n, "0");
         configs.SetEvaluator(new Evaluator());
         OneOfNCombo rate = configs.GetConfig("S6Rate" + n);

         // With S6Gen now 1, UpdateChoices shows 6 Gb/s and DefaultCtrl applies the new default,
         // 6.
         Config.GetInstance().SetVariable("S6Gen" + n, "1");
         rate.UpdateChoices();
         rate.DefaultCtrl();

         Assert.Contains("6 Gb/s", mItems(rate));
         Assert.Equal("6", Config.GetInstance().GetVariable("S6Rate" + n));

         // no choice is the default: the default empties the typed text
         UserConfigs none = mLoad(RATE, out n);
         Config.GetInstance().SetVariable("S6Gen" + n, "2");
         none.SetEvaluator(new Evaluator());
         // 4 matches no choice and is still accepted as typed text, since the combo is editable
         // unless CanEdit is false; with S6Gen at 2 neither default condition holds.
         none.GetConfig("S6Rate" + n).SetValue("4");
         none.GetConfig("S6Rate" + n).DefaultCtrl();
         Assert.Equal("", Config.GetInstance().GetVariable("S6Rate" + n));
      }

      [Fact]
      public void ValuesOutsideTheNumericRangeOrTheRegularExpressionAreRefused()
      {
         string n;
         UserConfigs configs = mLoad(
            "<OneOfNCombo><VariableName>S6Amp#</VariableName><Min>0</Min><Max>2</Max><Type>Numeric</Type>" +
            "<Choices><Choice name=\"1 V\" value=\"1\" default=\"true\" /></Choices></OneOfNCombo>" +
            "<OneOfNCombo><VariableName>S6Lane#</VariableName><ValidationRegEx>^L[0-9]$</ValidationRegEx>" +
            "<ValidationErrorString>Lane is L0 to L9</ValidationErrorString>" +
            "<Choices><Choice name=\"Lane 0\" value=\"L0\" default=\"true\" /></Choices></OneOfNCombo>", out n);
         configs.SetEvaluator(new Evaluator());
         OneOfNCombo amp = configs.GetConfig("S6Amp" + n);
         OneOfNCombo lane = configs.GetConfig("S6Lane" + n);

         amp.SetValue("1.5");
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Amp" + n));
         // 2.5 is above Max 2 and big is no number; each throws ArgumentException and leaves the
         // last good 1.5.
         Assert.Contains("outside of valid range", Assert.Throws<ArgumentException>(() => amp.SetValue("2.5")).Message);
         Assert.Contains("invalid numerical", Assert.Throws<ArgumentException>(() => amp.SetValue("big")).Message);
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Amp" + n));

         lane.SetValue("L7");
         // A failed pattern check throws with exactly the ValidationErrorString.
         Assert.Equal("Lane is L0 to L9", Assert.Throws<ArgumentException>(() => lane.SetValue("7")).Message);
         Assert.Equal("L7", Config.GetInstance().GetVariable("S6Lane" + n));
      }

      [Fact]
      public void FixedChoiceComboTakesOnlyItsShownValues()
      {
         string n;
         UserConfigs configs = mLoad(RATE.Replace("<Choices>", "<CanEdit>false</CanEdit><Choices>"), out n);
         Config.GetInstance().SetVariable("S6Gen" + n, "0");
         configs.SetEvaluator(new Evaluator());
         OneOfNCombo rate = configs.GetConfig("S6Rate" + n);

         rate.SetValue("1.5");
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Rate" + n));
         // S6Gen 0 hides 6 Gb/s, so 6 is refused although the XML lists it.
         Assert.Equal(AteConstants.STR_DOESNT_ACCEPT_USER_DEFINED_TEXT, Assert.Throws<ArgumentException>(() => rate.SetValue("6")).Message);
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Rate" + n));
      }

      [Fact]
      public void ValidatingHandlerMayCorrectOrRejectAValue()
      {
         string n;
         UserConfigs configs = mLoad(RATE.Replace("<Choices>", "<Type>Numeric</Type><Choices>"), out n);
         Config.GetInstance().SetVariable("S6Gen" + n, "0");
         configs.SetEvaluator(new Evaluator());
         OneOfNCombo rate = configs.GetConfig("S6Rate" + n);
         // The handler marks every value handled, replaces max with 1.5 through NewValue, and
         // refuses -1 by setting ErrorMessage, which becomes the ArgumentException's message.
         rate.Validating += delegate(object sender, ValidatingControlEventArgs e)
         {
            e.Handled = true;
            if (e.info.EntryValue == "max")
               e.info.NewValue = "1.5";
            else if (e.info.EntryValue == "-1")
               e.info.ErrorMessage = "no negative rate";
         };

         rate.SetValue("max");
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Rate" + n));
         Assert.Equal("no negative rate", Assert.Throws<ArgumentException>(() => rate.SetValue("-1")).Message);
         Assert.Equal("1.5", Config.GetInstance().GetVariable("S6Rate" + n));
      }

      [Fact]
      public void ChangeOfAResettingComboAsksForAConnectionReset()
      {
         string n;
         // The copy gets its own variable name, and turning every true into false switches its
         // ResetConnectionOnChange off.
         UserConfigs configs = mLoad(RATE + RATE.Replace("S6Rate#", "S6Other#").Replace("true", "false"), out n);
         Config.GetInstance().SetVariable("S6Gen" + n, "0");
         configs.SetEvaluator(new Evaluator());
         int resets = 0, otherResets = 0;
         configs.GetConfig("S6Rate" + n).ResetConnection += delegate { resets++; };
         configs.GetConfig("S6Other" + n).ResetConnection += delegate { otherResets++; };

         configs.GetConfig("S6Rate" + n).SetValue("1.5");
         configs.GetConfig("S6Other" + n).SetValue("1.5");

         // Only the resetting combo raises ResetConnection; its count is checked as positive, not
         // exact.
         Assert.True(resets > 0);
         Assert.Equal(0, otherResets);
      }

      [Fact]
      public void WrittenExampleReadsBack()
      {
         string file = Path.Combine(TestDirs.NewDir(), "example.xml");
         // The example holds one configuration with four choices, and reading the file back must
         // give the same shape.
         new UserConfigs().WriteExample(file);

         UserConfigs read = (UserConfigs)Utils.GetObjectFromFile(typeof(UserConfigs), file);

         Assert.Single(read.Configs);
         Assert.Equal(4, read.Configs[0].Choices.Length);
         Assert.Contains("<Configurations", File.ReadAllText(file));
      }
   }
}
