/*
 * Keeps one instance id per machine. The id is cached in a static field and stored as the
 * InstanceId value under a fixed CLSID key in the 32-bit view of HKEY_LOCAL_MACHINE. GetInstanceId
 * reads the registry only while the cache is empty. WriteInstanceId stores an id only when none
 * can be found, so the first id written wins. Registry errors in both methods are logged at Trace
 * level and swallowed.
 */
using System;
using Microsoft.Win32;
using NLog;

namespace mireza.Common
{
	public class InstanceHelper
	{
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("InstanceHelper");

        private static string _instanceId;
        
        public static void WriteInstanceId(string instanceId)
        {
            if (GetInstanceId() != null)
            {
                return;
            }

            try
            {
                // The cache is set before the registry write, so in this process GetInstanceId
                // returns this id even if the write below fails.
                _instanceId = instanceId;
            }
            catch (Exception e)
            {
                _logger.Trace(e, "Failed to Write InstanceId to Environment Variable");
            }

            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey subKey = root.CreateSubKey(@"Software\Classes\CLSID\{3d5757c6-6550-4bc1-a94a-f06ec001d490}"))
                    {
                        if (subKey != null)
                        {
                            subKey.SetValue("InstanceId", instanceId);
                        }
                    }
                }
            }
            catch (Exception re)
            {
                _logger.Trace(re, "Failed to write InstanceId to Registry");
            }
        }

        public static string GetInstanceId()
        {
            try
            {
                if (string.IsNullOrEmpty(_instanceId))
                {
                    using (
                        RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (
                            RegistryKey subKey = root.OpenSubKey(
                                @"Software\Classes\CLSID\{3d5757c6-6550-4bc1-a94a-f06ec001d490}", false))
                        {
                            if (subKey != null)
                            {
                                // A value stored as a type other than string makes this cast
                                // throw; the exception is caught below and the unchanged cache is
                                // returned.
                                _instanceId = (string) subKey.GetValue("InstanceId");
                            }
                        }
                    }
                }
            }
            catch (Exception re)
            {
                _logger.Trace(re, "Failed to get InstanceId");
            }

            return _instanceId;
        }
	}
}
