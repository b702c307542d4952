/*
 * Evaluates step-parameter expressions with NCalc, resolving names first from the evaluator's own
 * variable table and then from Config variables. Evaluate and GetVar reduce results to doubles,
 * with true as 1 and false as 0. SubstituteVars replaces each $(expr) in text by its value,
 * formatted with the invariant culture. The two paths feed each other: an expression containing $(
 * is substituted first, and each embedded expression is evaluated the same way. Each newly
 * constructed Evaluator becomes the static Instance, replacing any earlier one.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace TestStepLib
{
   /// <summary>
   /// Holds the variables of a test run and evaluates the expressions of step parameters.
   /// A name is looked up in the evaluator's own table first, then among the Config variables.
   /// Text may embed expressions as $(expr), replaced by their values (SubstituteVars).
   /// </summary>
   public class Evaluator
   {
      private static Evaluator sInstance = null;
      private Hashtable mVariables = new Hashtable();

      public Evaluator()
      {
         // The most recently constructed evaluator becomes the shared instance.
         sInstance = this;
      }

      public static Evaluator Instance
      {
         get
         {
            // An instance is created here only when none has been constructed yet.
            if (sInstance == null)
               sInstance = new Evaluator();
            return sInstance;
         }
      }

      public void SetVar(string name, double value)
      {
         // An existing value is overwritten, and own variables shadow Config variables of the same
         // name.
         mVariables[name] = value;
      }

      public double GetVar(string name)
      {
         // An unknown name throws ArgumentException from mLookup, and a Config value that is not
         // numeric throws FormatException.
         return mToDouble(mLookup(name), name);
      }

      /// <summary>
      /// Evaluates an expression (numbers, variables, operators, functions); true is 1, false 0.
      /// </summary>
      public double Evaluate(string expr)
      {
         return mToDouble(mEvaluateObject(expr), expr);
      }

      /// <summary>
      /// Replaces each $(expr) in the text by the value of expr.
      /// </summary>
      public string SubstituteVars(string text)
      {
         if (text == null)
            return null;
         StringBuilder result = new StringBuilder();
         int pos = 0;
         int start;
         while ((start = text.IndexOf("$(", pos)) >= 0)
         {
            int depth = 0;
            // The scan starts at the '(' of "$(", so depth becomes 1 there and the loop stops at
            // its matching ')'; in "a$(x*(2+1))b" depth rises to 2 and returns to 0 at the last
            // ')', giving the expression x*(2+1).
            int end = start + 1;
            for (; end < text.Length; end++)
            {
               if (text[end] == '(') depth++;
               else if (text[end] == ')' && --depth == 0) break;
            }
            // The end of the text was reached without finding the matching ')'.
            if (end >= text.Length)
               throw new FormatException("Unbalanced $( in: " + text);
            result.Append(text, pos, start - pos);
            result.Append(mFormat(mEvaluateObject(text.Substring(start + 2, end - start - 2))));
            // The search resumes after the closing ')', so text produced by a substitution is not
            // scanned again.
            pos = end + 1;
         }
         result.Append(text, pos, text.Length - pos);
         return result.ToString();
      }

      public double StringToDouble(string text)
      {
         return Evaluate(text);
      }

      public int StringToInt(string text)
      {
         // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
         return (int)StringToDouble(text);
      }

      private object mEvaluateObject(string expr)
      {
         // Embedded $(...) parts are replaced by their values before NCalc parses the expression.
         if (expr.Contains("$("))
            expr = SubstituteVars(expr);
         NCalc.Expression e = new NCalc.Expression(expr, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
         e.EvaluateParameter += delegate(string name, NCalc.Handlers.ParameterEventArgs args)
         {
            // Every NCalc parameter name is resolved through mLookup, so an unknown name makes the
            // evaluation throw.
            args.Result = mLookup(name);
         };
         return e.Evaluate();
      }

      private object mLookup(string name)
      {
         if (mVariables.ContainsKey(name))
            return mVariables[name];
         Config config = Config.GetInstance();
         if (config != null && config.VariableExists(name))
         {
            string value = config.GetVariable(name);
            double d;
            // A Config value that parses with the invariant culture becomes a double; anything
            // else stays a string.
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
               return d;
            return value;
         }
         throw new ArgumentException("Unknown variable: " + name);
      }

      private static double mToDouble(object value, string expr)
      {
         if (value is bool)
            return (bool)value ? 1 : 0;
         if (value is string)
         {
            double d;
            if (double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
               return d;
            throw new FormatException("Not a number: " + expr + " = " + value);
         }
         return Convert.ToDouble(value, CultureInfo.InvariantCulture);
      }

      private static string mFormat(object value)
      {
         if (value is bool)
            return (bool)value ? "1" : "0";
         // Numbers are formatted with the invariant culture, so the decimal separator is always
         // '.'.
         if (value is IFormattable)
            return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
         return value == null ? string.Empty : value.ToString();
      }
   }
}
