/*
 * Immutable pair of an installed and a recommended version; the constructor throws
 * ArgumentNullException if either is null.
 */
using System;

namespace PoweredBy.BA.Helpers;

public class PostgreUpgradeRecommendation
{
	public PostgreUpgradeRecommendation(Version installedVersion, Version recommendedVersion)
	{
		this.InstalledVersion = installedVersion ?? throw new ArgumentNullException(nameof(installedVersion));
		this.RecommendedVersion = recommendedVersion ?? throw new ArgumentNullException(nameof(recommendedVersion));
	}

	public Version InstalledVersion { get; }
	public Version RecommendedVersion { get; }
}
