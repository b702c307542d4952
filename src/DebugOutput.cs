using System;
using System.Windows.Forms;

namespace TestStepLib
{
   /// <summary>
   /// A plain window showing the library's debug text (AppDebug.SetDebug / ShowDebugOutput).
   /// </summary>
   public class DebugOutput : Form
   {
      private TextBox mText = new TextBox();

      public DebugOutput()
      {
         Text = "Debug Output";
         mText.Multiline = true;
         mText.ReadOnly = true;
         mText.ScrollBars = ScrollBars.Both;
         mText.Dock = DockStyle.Fill;
         Controls.Add(mText);
      }

      public void AddText(string text)
      {
         mText.AppendText(text + Environment.NewLine);
      }
   }
}
