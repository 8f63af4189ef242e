/*
 * Reads one workstation health snapshot at construction and exposes parts of it as plain values.
 * These are CPU clock speeds in GHz, the logical processor count, RAM and system-drive space in
 * GB, the time zone caption and a daylight flag. Each getter converts the cached model's string
 * fields, and catches any exception, logs a warning and returns 0, false or an empty string. The
 * .NET Framework lookup instead reads the registry on every call and maps the release number to a
 * version label.
 */
namespace mireza.Common
{
	using mireza.Migration.Core.Windows.WorkstationHealth;
	using mireza.Migration.Core.Windows.WorkstationHealth.Interface;
	using mireza.Migration.Core.Windows.WorkstationHealth.Models;
	using Microsoft.Win32;
	using NLog;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using static NLog.LogManager;

	public class SystemInfoHelper
	{
		private readonly ISystemInfoReader<WorkstationHealthInfoModel> systemInfoReader;
		private static Logger logger = GetLogger("SystemInfoHelper");
		private WorkstationHealthInfoModel systemInfo;

		public SystemInfoHelper()
		{
			systemInfoReader = new WorkstationHealthReader(new List<string>());
			// The snapshot is taken only here, so later getter calls report values as of
			// construction.
			InitializeSystemInfo();
		}

		private void InitializeSystemInfo()
		{
			try
			{
				systemInfo = systemInfoReader.Read();
			}
			catch (Exception ex)
			{
				// The object is still built, and each getter that then touches the null snapshot
				// lands in its own catch and returns its default.
				logger.Warn($"Unable to read System Info. The message was: {ex.Message}");
			}
		}

		public double GetMaxClockSpeed()
		{
			double maxClockSpeed = 0;
			try
			{
				maxClockSpeed = ConvertClockSpeedToGhz(systemInfo.Cpu.MaxClockSpeed);
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Max Clock Speed. The message was: {ex.Message}");
			}

			return maxClockSpeed;
		}

		public double GetCpu()
		{
			double cpuInGhz = 0;
			try
			{
				cpuInGhz = ConvertClockSpeedToGhz(systemInfo.Cpu.CurrentClockSpeed);
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get cpu. The message was: {ex.Message}");
			}

			return cpuInGhz;
		}

		public double GetNumberOfCores()
		{
			try
			{
				// The TryParse result is ignored: text such as "8" yields 8, while null or
				// non-numeric text leaves cores at 0.
				int.TryParse(systemInfo.ComputerSystem.NumberOfLogicalProcessors, out int cores);
				return cores;
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Number Of Cores. The message was: {ex.Message}");
			}

			return 0;
		}

		public double GetMemory()
		{
			double memory = 0;
			try
			{
				// Passes both the system total and the module capacity; the larger, in GB, is
				// returned.
				memory = ConvertMemoryToGb(systemInfo.ComputerSystem.TotalPhysicalMemory, systemInfo.PhysicalMemory.Capacity);
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Memory(RAM). The message was: {ex.Message}");
			}

			return memory;
		}

		public double GetFreeSpace()
		{
			double freeSpace = 0;
			try
			{
				freeSpace = ConvertFreeSpaceToGb(systemInfo.Drives);
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Total Free Space. The message was: {ex.Message}");
			}

			return freeSpace;
		}

		public double GetTotalSpace()
		{
			double totalSpace = 0;
			try
			{
				totalSpace = ConvertTotalSpaceToGb(systemInfo.Drives);
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Total Space. The message was: {ex.Message}");
			}

			return totalSpace;
		}

		public string GetTimeZone()
		{
			string timeZone = string.Empty;
			try
			{
				timeZone = systemInfo.TimeZone.Caption;
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Time Zone. The message was: {ex.Message}");
			}

			return timeZone;
		}

		public bool IsAdjustedForDaylightSavingTimeAutomatically()
		{
			bool isAdjustedForDSTAutomatically = false;
			try
			{
				// bool.TryParse accepts "True" or "false" in any case, so "TRUE" gives true, while
				// "1", null or empty text leaves false.
				if (bool.TryParse(systemInfo.ComputerSystem.DaylightInEffect, out bool daylightInEffect))
				{
					if (daylightInEffect)
					{
						isAdjustedForDSTAutomatically = true;
					}
				}
			}
			catch (Exception ex)
			{
				logger.Warn($"Unable to get Daylight Saving Time. The message was: {ex.Message}");
			}

			return isAdjustedForDSTAutomatically;
		}

		private double ConvertClockSpeedToGhz(string cpuInMhz)
		{
			if (double.TryParse(cpuInMhz, out double cpuInGhz))
			{
				// Treats the text as MHz: "2400" becomes 2.4, and "2399" also rounds to 2.4.
				// Unparsable text returns 0 because TryParse set it.
				cpuInGhz = Math.Round(cpuInGhz / 1000, 1);
			}

			return cpuInGhz;
		}

		private double ConvertMemoryToGb(string totalPhysicalMemoryInByte, string memoryCapacityInByte)
		{
			if (double.TryParse(totalPhysicalMemoryInByte, out double totalPhysicalMemoryGb))
			{
				totalPhysicalMemoryGb = ConvertToGb(totalPhysicalMemoryGb);
			}

			if (double.TryParse(memoryCapacityInByte, out double memoryCapacityGb))
			{
				memoryCapacityGb = ConvertToGb(memoryCapacityGb);
			}

			// If the capacity parses to 16.0 and the total to 15.9, 16.0 is returned; if neither
			// parses, 0 is returned.
			if (memoryCapacityGb > totalPhysicalMemoryGb)
			{
				return memoryCapacityGb;
			}

			return totalPhysicalMemoryGb;
		}

		private double ConvertFreeSpaceToGb(List<LogicalDriveInfoModel> drives)
		{
			double freeSpaceGb = 0;
			// Only the first drive flagged IsSystem is used. With no such drive the result is 0,
			// and a null list throws into the caller's catch.
			var systemDrive = drives.FirstOrDefault(logicalDrive => logicalDrive.IsSystem);
			if (systemDrive != null)
			{
				freeSpaceGb = ConvertToGb(systemDrive.TotalFreeSpace);
			}

			return freeSpaceGb;
		}

		private double ConvertTotalSpaceToGb(List<LogicalDriveInfoModel> drives)
		{
			double totalSpaceGb = 0;
			var systemDrive = drives.FirstOrDefault(logicalDrive => logicalDrive.IsSystem);
			if (systemDrive != null)
			{
				totalSpaceGb = ConvertToGb(systemDrive.TotalSize);
			}

			return totalSpaceGb;
		}

		/// <summary>
		/// To convert bytes to gigabytes divide bytes by 1,073,741,824 and round to one decimal place.
		/// </summary>
		private double ConvertToGb(double bytes)
		{
			return Math.Round(bytes / 1073741824, 1);
		}

		public string GetNetFrameworkVersion()
		{
			// Opens the 32-bit registry view of HKLM. A missing subkey makes ndpKey null, and the
			// null-conditional read then produces the not-detected text. Registry errors are not
			// caught here.
			using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				object releaseKey = ndpKey?.GetValue("Release");
				return releaseKey != null ? CheckFor45DotVersion((int)releaseKey) : "4.5 or later is not detected";
			}
		}

		// Checking the version using >= will enable forward compatibility.
		internal static string CheckFor45DotVersion(int releaseKey)
		{
			// Thresholds run from highest to lowest, so the first match wins: 394900 fails the
			// 461808, 461308 and 460798 checks and returns "4.6.2".
			if (releaseKey >= 461808)
			{
				return "4.7.2 or later";
			}

			if (releaseKey >= 461308)
			{
				return "4.7.1";
			}

			if (releaseKey >= 460798)
			{
				return "4.7";
			}

			if (releaseKey >= 394802)
			{
				return "4.6.2";
			}

			if (releaseKey >= 394254)
			{
				return "4.6.1";
			}

			if (releaseKey >= 393295)
			{
				return "4.6";
			}

			if (releaseKey >= 379893)
			{
				return "4.5.2";
			}

			if (releaseKey >= 378675)
			{
				return "4.5.1";
			}

			if (releaseKey >= 378389)
			{
				return "4.5";
			}

			// This code should never execute. A non-null release key should mean that 4.5 or later is installed.
			return "4.5 or later is not detected";
		}
	}
}
