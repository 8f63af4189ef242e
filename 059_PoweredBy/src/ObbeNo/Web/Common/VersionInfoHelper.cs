/*
 * Builds version strings from the executing assembly's version number and from the last write time
 * of the assembly's file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.Configuration;

namespace PoweredBy.Web.Common
{
	public static class VersionInfoHelper
	{
		public static string GetMajorVersion()
		{
			var version = GetVersion();
			var arr = version.Split('.');
			if (arr.Length > 1)
			{
				version = $"{arr[0]}.{arr[1]}";
			}
			return version;
		}

		public static string GetZenroVoVersionName()
		{
			return "ZenroVo";
		}

		public static string ApplicationInfo()
		{
			return $"{GetVersion()} {Environment.NewLine}(Published on: {PublishedOn()})";
		}

		public static string BuildInfo()
		{
			return $"{GetVersion()} ";
		}

		public static string GetVersion()
		{
			var version = Assembly.GetExecutingAssembly().GetName().Version;
			return version.ToString();
		}

		public static string PublishedOn()
		{
			try
			{
				return $"{new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime}";
			}
			catch (Exception)
			{
				// Any failure reading the file's time returns an empty string, so ApplicationInfo
				// still shows the version.
				return string.Empty;
			}
		}
	}
}
