/*
 * Fully releases COM wrappers through Marshal.FinalReleaseComObject, which drops every reference
 * count at once rather than one. Both overloads share the same null and COM-object check and the
 * same log-then-rethrow handling; the ref overload also clears the caller's variable.
 */
using NLog;
using System;

namespace mireza.Migration.GroupWise
{
    [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
    static class ComObjectReleaseUtil
    {
        private static readonly Logger _logger = LogManager.GetLogger("GroupWiseItemExporter");

        public static void Release<T>(T obj) where T : class
        {
            try
            {
                // A null object, or one that is no COM object (the stand-ins here), is skipped; release failures are logged and rethrown.
                if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(obj);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error final release com object");
                throw;
            }
        }

        /// <summary>
        /// Takes the variable by reference so that, after a successful release, the caller can no
        /// longer reach the released wrapper; a non-COM object stays assigned.
        /// </summary>
        public static void Release<T>(ref T obj) where T : class
        {
            try
            {
                if (obj != null && System.Runtime.InteropServices.Marshal.IsComObject(obj))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(obj);
                    // The variable is cleared only after the release succeeds; if
                    // FinalReleaseComObject throws, it keeps its value.
                    obj = null;
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error final release com object");
                throw;
            }
        }
    }
}
