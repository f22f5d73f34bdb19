using System.Text;
using System.Collections.Generic;


namespace cyreVex.ExceptionHandler
{

    /// <summary>
    /// Stores the method hierarchy through which the exception was raised.
    /// </summary>
    internal class vaCallStackTracer
    {
        #region Members

        private List<string> ClassNames;
        private List<string> MethodNames;
        private string tracedetails = string.Empty;

        #endregion

        #region Contstructor

        public vaCallStackTracer()
        {
            ClassNames = new List<string>();
            MethodNames = new List<string>();
        }

        #endregion

        /// <summary>
        /// Adds the Class name and method name to the Call stack list variable.
        /// </summary>
        /// <param name="clsName">Class Name</param>
        /// <param name="methodName">Method Name</param>
        public void Add(string clsName, string methodName)
        {
            // The constructor already creates both lists; these checks only rebuild them if they
            // are set to null.
            if (ClassNames == null)
            {
                ClassNames = new List<string>();
            }

            if (MethodNames == null)
            {
                MethodNames = new List<string>();
            }

            // Both lists always grow together, so index i in each refers to the same trace entry.
            ClassNames.Add(clsName);
            MethodNames.Add(methodName);

        }

        /// <summary>
        /// Property to the Trace message list.
        /// </summary>
        public string GetTrace
        {
            get { return FormatTraceDetails(); }

        }

        /// <summary>
        /// Converts the call stack list into formatted string.
        /// </summary>
        /// <returns>Call stack details.</returns>
        private string FormatTraceDetails()
        {
            // The first entry is where the exception was wrapped, and later AddTrace calls follow
            // outward, for example "Svc -> Save" and then "Page -> Click".
            int iTraceCount = ClassNames.Count;
            StringBuilder sbTrace = new StringBuilder();

            // The header is written even when no entries exist, as with the business-validation
            // constructor, giving a trace with only this line.
            sbTrace.Append("Exception Trace :- \n");

            for (int i = 0; i < iTraceCount; i++)
            {

                sbTrace.AppendLine(ClassNames[i].ToString() + " -> " + MethodNames[i].ToString());
            }

            return sbTrace.ToString();
        }
    }
}
