using System;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;
using System.IO;
using garretra.abcm.Datatier.DAL;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
    internal class Global
    {
        private static readonly object lockobj = new object();
        private static Stream file = null;

        /// <summary>
        /// This runs once per AppDomain. File.Create overwrites an older log with the same
        /// to-the-second name and throws if another process holds it open. After that, every use of
        /// Global fails with TypeInitializationException.
        /// </summary>
        static Global()
        {
            // If TEMP is unset, the null concatenates as nothing and the file lands at the root of
            // the current drive.
            string tempDir = System.Environment.GetEnvironmentVariable("TEMP");
            lock (lockobj)
            {
                if (Global.file == null)
                {
                    DateTime now = DateTime.Now;
                    string filename = String.Format(CultureInfo.InvariantCulture, "DatatierTrace-{0}.log",
                        now.ToString("yyyy-MM-dd HH-mm-ss"));
                    Global.file = System.IO.File.Create(tempDir + "\\" + filename);
                    // The listener joins the process-wide Trace.Listeners, so all Trace output,
                    // not only WriteToLog, goes to this file.
                    System.Diagnostics.TextWriterTraceListener tr = new TextWriterTraceListener( Global.file );
                    Trace.Listeners.Add( tr );

                    WriteToLog("************************************************************************");
                    WriteToLog("****             GARRETRA ABCM DataTier Trace Error Log                  ****");
                    WriteToLog("************************************************************************");
                }
            }
        }

        /// <summary>
        /// Check DAL.QueryExecutor.CreateModelInModelDatabase
        /// </summary>
        /// <param name="modelID">Model ID</param>
        [Conditional("DEBUG")]
        internal static void CreateModelInModelDatabase(int modelID)
        {
            // Because of Conditional("DEBUG"), calls from code built without DEBUG are dropped
            // entirely.
            try
            {
                QueryExecutor qE = QueryExecutor.Instance;
                qE.CreateModelInModelDatabase( modelID );
            }
            catch (Exception e)
            {
                // CtxRaiseError always rethrows, so the failure still reaches the caller.
                Global.CtxRaiseError( e, "Global", "::CreateModelInModelDatabase()" );
            }
        }

		/// <summary>
		/// Exception handling function
		/// </summary>
		/// <param name="ex">Thrown exception</param>
        internal static void CtxRaiseError( Exception ex, string moduleName,
            string functionName )
        {
            // Module and function names become part of the format string, so a brace in either
            // makes String.Format throw.
            string sTxt = String.Format( CultureInfo.InvariantCulture,
                    "- SOURCE: [" + moduleName + "] " + functionName
                     + " [on " + SystemInformation.ComputerName + "]" );
            ex.Source = sTxt;
            string extSource = String.Format( CultureInfo.InvariantCulture,
                " \r\n\t ***** [ {0} ]"  +
                "\r\n\t ***** [MESSAGE: {1} ]" +
                "\r\n\t ***** [STACKTRACE: {2} ]" +
                "\r\n\t *****",
                sTxt, ex.Message, ex.StackTrace );

            // The stack trace is logged before the rethrow below restarts it at this method.
            WriteToLog( extSource );
            WriteToLog( "-----------------------------------------------------------------------------------" );
            if ( ex is ServicedComponentException )
            {
                throw ( ServicedComponentException )ex;
            }
            throw ex;
        }

		/// <summary>
		/// Generates a table name according to the model id
		/// </summary>
		/// <param name="lModelId">Model Id</param>
		/// <param name="sTable">Table name</param>
		/// <returns>Table name for the requested model</returns>
        internal static string FormTableName( int lModelId, string sTable )
        {
            // Only a negative id yields the bare name; e.g. 7 and "Cube" give "M7_Cube".
            if ( lModelId < 0 )
            {
                return sTable;
            }
            return "M" + lModelId.ToString( NumberFormatInfo.InvariantInfo ) + "_" + sTable;
        }

		/// <summary>
		/// Generates a stored procedure name according to the model id
		/// </summary>
		/// <param name="lModelId">Model Id</param>
		/// <param name="strSp">Stored procedure name</param>
		/// <returns>Stored procedure name for the requested model.</returns>
        internal static string FormSPName(int lModelId, string strSp)
        {
			// Unlike FormTableName, a negative id is still prefixed, e.g. "M-1_name".
			return "M" + lModelId.ToString( NumberFormatInfo.InvariantInfo )+ 
					"_" + strSp;
		}

		internal static string GetModelSpecificName(int lModelId, string name)
		{
			return "M" + lModelId.ToString( NumberFormatInfo.InvariantInfo )+ 
				"_" + name;
		}

		//
		// resizes an array
		//
        internal static Array Resize(Array array , int newSize)
        {
            // This works on single-dimension arrays only. Shrinking drops the tail, and growing
            // leaves the new slots at the element type's default.
            Type t = array.GetType();	
            Array newArray = Array.CreateInstance(t.GetElementType(),newSize);
            for (int i=0;i < array.Length && i < newSize;i++) 
            {
                newArray.SetValue(array.GetValue(i),i);
            }
            return newArray;
        }

        /// <summary>
        /// Generates a string Invariant culture representation of any object
        /// </summary>
        /// <param name="vValue">The object to convert</param>
        /// <returns>The string representation of the object in the correct format</returns>
        internal static string garretra_CStr(object vValue)
        {
            string sResult;
            // A null value throws here. Only double, float and decimal are formatted invariantly;
            // other types use their own ToString, which may follow the current culture.
            if (vValue.GetType() == System.Type.GetType("System.Double") ||
                vValue.GetType() == System.Type.GetType("System.Single") ||
                vValue.GetType() == System.Type.GetType("System.Decimal"))
            {
                sResult = Convert.ToString(vValue, NumberFormatInfo.InvariantInfo);
            }
            else
            {
                sResult = vValue.ToString();
            }
            return sResult;
        }

        /// <summary>
        /// Converts an object to a double representation
        /// </summary>
        /// <param name="vValue">The object to convert</param>
        /// <returns>The double representation of the object</returns>
        internal static double garretra_CDbl(object vValue)
        {
            double Result;
            if (vValue.GetType() == System.Type.GetType("System.String"))
            {
                Result = Convert.ToDouble(vValue, NumberFormatInfo.InvariantInfo);
            }
            else
            {
                Result = Convert.ToDouble(vValue);
            }
            return Result;
        }

		//
		// writes a string to the current log file
		//
		internal static void WriteToLog(string msg)
		{
			int currentThreadId = System.AppDomain.GetCurrentThreadId();
			int currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
			string newLine = String.Format( CultureInfo.InvariantCulture,
				"{0} - {1} - Thread: {2} - Process: {3}", DateTime.Now.ToString(), msg, currentThreadId, currentProcessId
			);
			// Flushing after each line keeps the log complete if the process dies.
			Trace.WriteLine( newLine );
            Trace.Flush();
		}

    }
}
