using Microsoft.Kiota.Abstractions;

/// <summary>Which statuses a Graph request retries on besides 429 (Too Many Requests).</summary>
internal enum RetryPolicyType
{
    /// <summary>Also retry on 5xx server errors.</summary>
    Handler500
}

/// <summary>
/// Request option asking that a Graph request be retried when throttled (429), with the retry
/// policy given by <see cref="PolicyType"/>.
/// </summary>
internal sealed class UseHttpRetryForStatusTooManyRequestsOption : IRequestOption
{
    public UseHttpRetryForStatusTooManyRequestsOption(RetryPolicyType policyType)
    {
        PolicyType = policyType;
    }

    public RetryPolicyType PolicyType { get; }
}
