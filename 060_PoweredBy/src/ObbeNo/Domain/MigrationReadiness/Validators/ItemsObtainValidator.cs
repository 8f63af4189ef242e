/*
 * Collects domain items through the injected collector and reports them as a successful
 * items-obtain result, with the message built by the caller's formatter. The base Validate calls
 * ObtainItems through ValidatorFunc, so an exception from the collector or the formatter becomes a
 * Failed result there instead of propagating.
 */
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core.DomainItems;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

public class ItemsObtainValidator : BaseValidator
{
    private readonly IDomainItemsCollector _domainItemsCollector;
    private readonly Func<DomainItemsResult, string> _formatResultMessageFunc;

    public ItemsObtainValidator(
        IDomainItemsCollector domainItemsCollector,
        Func<DomainItemsResult, string> formatResultMessageFunc,
        string testTitle
    )
    {
        _domainItemsCollector = domainItemsCollector ??
                                throw new ArgumentNullException(nameof(domainItemsCollector));
        _formatResultMessageFunc = formatResultMessageFunc ??
                                   throw new ArgumentNullException(nameof(formatResultMessageFunc));
        TestTitle = testTitle;

        Order = 1;
    }

    protected override Func<BaseValidateResult> ValidatorFunc => ObtainItems;

    public override ValidatorType ValidatorType => ValidatorType.ItemsObtain;

    /// <summary>
    /// Public, so it can also be called directly; called that way, no event is raised and TestTitle
    /// is not set on the result, because only the base Validate adds them.
    /// </summary>
    public ItemsObtainValidateResult ObtainItems()
    {
        var domainItemsResult = _domainItemsCollector.GetDomainItems();
        return new ItemsObtainValidateResult
        {
            Message = _formatResultMessageFunc.Invoke(domainItemsResult),
            Items = domainItemsResult,
            Success = true,
            Status = TestStatus.Success,
            Id = Id
        };
    }
}
