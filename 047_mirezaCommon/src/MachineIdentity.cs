/*
 * Computes, once per process, a fingerprint of the machine from the system UUID, an instance id,
 * the machine name and the runtime version, joined with slashes and hashed with StringUtil.SHA1.
 * The static constructor builds it, and GetMachineHash only returns the cached value.
 */
using System;
using System.Management;
using System.Text;
using mireza.Common;

internal sealed class MachineIdentity
{
    private static readonly string machineHash;

    static MachineIdentity()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append(GetSystemUuid() + "/");
        builder.Append(InstanceHelper.GetInstanceId() + "/");
        builder.Append(Environment.MachineName + "/");
        builder.Append(Environment.Version);
        machineHash = StringUtil.SHA1(builder.ToString());
    }

    public MachineIdentity()
    {
    }

    internal static string GetMachineHash()
    {
        return machineHash;
    }

    private static string GetSystemUuid()
    {
        string uuid = string.Empty;
        try
        {
            using (ManagementClass productClass = new ManagementClass("Win32_ComputerSystemProduct"))
            using (ManagementObjectCollection instances = productClass.GetInstances())
            {
                // Only the first instance's UUID is read; any WMI failure leaves the empty string,
                // so the hash is still built from the other parts.
                foreach (ManagementBaseObject instance in instances)
                {
                    uuid = instance.Properties["UUID"].Value.ToString();
                    break;
                }
            }
        }
        catch
        {
        }
        return uuid;
    }
}
