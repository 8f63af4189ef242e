/*
 * Outcome codes for MSI generation; Ok shares Success's value, so both compare equal.
 */
namespace PoweredBy.Common.Models
{
    public enum GenerateCloudConfigMsiStatus
    {
        Success,
        WixNotFound,
        Failed,

        /// <summary>
        /// The name other callers give Success.
        /// </summary>
        Ok = Success
    }
}
