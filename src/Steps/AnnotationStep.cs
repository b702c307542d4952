using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using AgtAppUtilClass;

namespace TestStepLib.Steps
{
    /// <summary>
    /// An annotation step can turn the display of annotations on or off.  Either 1 or 2
    /// annotations can be displayed at one time.  The contents of the annotation can also
    /// be altered.  Only Command or Query should be specified, as neither @ReportCommand
    /// nor @ReportQuery will be used.
    /// </summary>
	public class AnnotationStep : TestStep
	{
        [XmlElement("Num")]
        public string mNum = "1";

        [XmlElement("Grid")]
        public string mGrid = "1";

        [XmlElement("Display")]
        public string mDisplay = "true";

        [XmlElement("XPosition")]
        public string mXPos = "0.0";

        [XmlElement("YPosition")]
        public string mYPos = "0.0";
	
		public AnnotationStep()
		{
		}

        /// <summary>
        /// Each field goes through TranslateParam, so any of them may hold a variable reference;
        /// the step descriptor supplies the annotation text. Returns true only if every SCPI write
        /// completed without throwing.
        /// </summary>
        public override bool ImplementPerformStep()
        {
            bool displayStatus = true;
            int gridStatus = 1;
            string annText = string.Empty;
            int numAnnotation = 1;
            double xpos = 0.0, ypos = 0.0;

            TranslateParam(mDisplay, ref displayStatus );
            TranslateParam(mGrid, ref gridStatus);
            TranslateParam(this.StepDescriptor, ref annText );
            TranslateParam(mNum, ref numAnnotation );

            TranslateParam(mXPos, ref xpos);
            TranslateParam(mYPos, ref ypos);

            // NOTE: the maximum number of annotations depends on the scope model (up to 12).
            if (numAnnotation <= 0 || numAnnotation > 12)
                throw new Exception("Annotation# must be between 1 and 12");

            AgtAppUtilClass.Sicl scope = TestStepLib.IOManager.I.Scope;

            try
            {
                // For annotation 3 this yields ":DISPlay:ANN3", the prefix for every command
                // below.
                string scpi = ":DISPlay:ANN" + numAnnotation;
                // set the display on/off first otherwise SCPI complains
                if (!displayStatus)
                {
                    scope.Output(scpi + ":DISPlay OFF");
                }
                else
                {
                    // Embedded double quotes are doubled, as a SCPI quoted string requires, so the
                    // text a "b" is sent as "a ""b""".
                    scope.Output(scpi + ":TEXT \"" + annText.Replace("\"", "\"\"") + "\"");
                    scope.Output(scpi + ":GRID " + gridStatus);
                    // Invariant culture keeps the decimal point a period on any PC locale, so 0.5
                    // is sent as "0.5" and never as "0,5".
                    scope.Output(scpi + ":XPOSition " + xpos.ToString(CultureInfo.InvariantCulture));
                    scope.Output(scpi + ":YPOSition " + ypos.ToString(CultureInfo.InvariantCulture));
                    // Display is switched on only after the text, grid and position are set.
                    scope.Output(scpi + ":DISPlay ON");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // If GetConnection failed, an exception would have been thrown,
            // so we only return true after setting this annotation succeeded
            return true;
        }
	}
}
