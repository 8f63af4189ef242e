/*
 * Releases COM wrappers with Marshal.FinalReleaseComObject, skipping null, and logs any failure as
 * a warning before rethrowing it. The ref overload also clears the caller's variable.
 */
using System;
using NLog;
using System.Reflection;
using System.Runtime.InteropServices;

namespace mireza.Migration.GroupWise
{

    [Obfuscation(Feature = "virtualization", Exclude = false)]
    internal static class ComObjectReleaseUtil
    {

        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseItemExporter");

        public static void Release<T>(T obj) where T : class
        {
            try
            {
                if(obj != null) 
                { 
                    // Drops the wrapper's reference count to zero however often it was marshaled;
                    // a non-COM object raises ArgumentException here.
                    Marshal.FinalReleaseComObject(obj);
                }
                
            }
            catch (Exception exc)
            {
                _logger.Warn(exc, "Error final release com object");
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
        
        public static void Release<T>(ref T obj) where T : class
        {
            try
            {

                if(obj != null) 
                { 
                    Marshal.FinalReleaseComObject(obj);
                    // Clearing the variable stops callers from touching the dead wrapper, which
                    // would throw InvalidComObjectException.
                    obj = null;
                }

            }
            catch (Exception exc)
            {
                _logger.Warn(exc, "Error final release com object");
                throw;
            }
        }
    }
}
