namespace PoweredBy.BA.Helpers;

/// <summary>
/// The same class carries both measured values and required thresholds, so both must use the same
/// units.
/// </summary>
public class SystemInfo
{
    public double CPU { get; set; }

    public double Memory { get; set; }

    public double NumberOfCores { get; set; }

    public double FreeSpace { get; set; }
}

public class SystemInfoModel
{
    public SystemInfoModel(SystemInfo systemInfo)
    {
        CPU = new SystemInfoParameter { Value = systemInfo.CPU };
        Memory = new SystemInfoParameter { Value = systemInfo.Memory };
        NumberOfCores = new SystemInfoParameter { Value = systemInfo.NumberOfCores };
        FreeSpace = new SystemInfoParameter { Value = systemInfo.FreeSpace };
    }

    public SystemInfoParameter CPU { get; set; }

    public SystemInfoParameter Memory { get; set; }

    public SystemInfoParameter NumberOfCores { get; set; }

    public SystemInfoParameter FreeSpace { get; set; }
}

/// <summary>
/// IsEnough is false until CheckIfSystemRequiredValueEnough runs, so a parameter reads as not
/// enough before it is checked.
/// </summary>
public class SystemInfoParameter
{
    private bool _isEnough;

    // Gets or sets the value.
    public double Value { get; set; }

    // Gets a flag indicating whether the value is enough.
    public bool IsEnough => _isEnough;

    // Gets a flag indicating whether the value is not enough.
    public bool IsNotEnough => !_isEnough;

    /// <summary>
    /// Indicates whether system required value is enough or not.
    /// </summary>
    /// <param name="requiredValue">Value required by system.</param>
    /// <param name="useCofficient">Whether to apply the coefficient.</param>
    /// <returns>Result indicating system validity requirement.</returns>
    public bool CheckIfSystemRequiredValueEnough(double requiredValue, bool useCofficient = true)
    {
        if (useCofficient)
        {
            // Allows 2% below the requirement. Example: a requirement of 16 becomes 15.68, so a
            // measured 15.9 passes.
            requiredValue *= 0.98;
        }

        _isEnough = Value >= requiredValue;
        return _isEnough;
    }
}
