/*
 * Assigns the value of an expression to an evaluator variable, given a text of the form name =
 * expression. Any failure is reported through AppDebug and gives a false result instead of an
 * exception.
 */
using System;
using System.Text.RegularExpressions;

namespace TestStepLib.Steps
{
   /// <summary>
   /// Computes an expression into a variable: Expression is "var = expr".
   /// </summary>
   public class ComputeStep : TestStep
   {
      public string Expression;

      public ComputeStep()
      {
      }

      public override bool ImplementPerformStep()
      {
         bool success = false;
         try
         {
            // Group 1 is the name (letters, digits and underscore) and group 2 is all the text
            // after the first '='. For example, "x = 2*y" gives x and 2*y.
            Match m = Regex.Match(Expression, @"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$");
            if (!m.Success)
            {
               throw new Exception("invalid assignment expression: \n" + Expression);
            }
            string variable = m.Groups[1].Value;
            double value = Eval.Evaluate(m.Groups[2].Value);
            AppDebug.Trace(", Assigning " + variable + "= " + m.Groups[2].Value + " (" + value + ")");
            Eval.SetVar(variable, value);
            success = true;
         }
         catch (Exception e)
         {
            AppDebug.DoException(e, "Error Computing " + Expression);
         }
         return success;
      }
   }
}
