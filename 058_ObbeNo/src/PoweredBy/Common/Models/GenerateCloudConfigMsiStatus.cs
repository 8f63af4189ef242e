namespace PoweredBy.Common.Models
{
    public enum GenerateCloudConfigMsiStatus
    {
        Success,
        WixNotFound,
        Failed
    }
}
