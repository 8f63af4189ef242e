/*
 * Computes one key per process from machine and user details: the static constructor joins the
 * product UUID, InstanceHelper's instance id, user name, machine name, processor count, OS version
 * and runtime version with slashes and hashes the result with StringUtil.SHA1. GetMachineKey
 * returns that cached value, so a change in any part after start-up is not seen until the next
 * run.
 */
using System;
using System.Management;
using Microsoft.Win32;
using mireza.Common;

internal sealed class MachineFingerprint
{
    private static string mac;

    static MachineFingerprint()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(GetProductUuid() + "/");
        sb.Append(InstanceHelper.GetInstanceId() + "/");
        sb.Append(Environment.UserName + "/");
        sb.Append(Environment.MachineName + "/");
        sb.Append(Environment.ProcessorCount + "/");
        sb.Append(Environment.OSVersion + "/");
        sb.Append(Environment.Version);
        mac = StringUtil.SHA1(sb.ToString());
    }

    public MachineFingerprint()
    {
    }

    internal static string GetMachineKey()
    {
        return mac;
    }

    /// <summary>
    /// Takes the UUID of the first Win32_ComputerSystemProduct instance from WMI; any failure is
    /// swallowed and leaves an empty string, so the joined input then starts with a slash.
    /// </summary>
    private static string GetProductUuid()
    {
        string hwAddress = string.Empty;
        try
        {
            using (var classInstance = new System.Management.ManagementClass("Win32_ComputerSystemProduct"))
            {
                using (var instances = classInstance.GetInstances())
                {
                    foreach (var instanceBase in instances)
                    {
                        ManagementObject instance = (ManagementObject)instanceBase;
                        hwAddress = instance.Properties["UUID"].Value.ToString();
                        break;
                    }
                }
            }
        }
        catch
        {
        }
        return hwAddress;

    }
}
