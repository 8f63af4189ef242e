/*
 * Counts of mail and drive scan items for a domain.
 */
namespace PoweredBy.DataAccess.Models;

public class DomainScanItemsInfo
{
    public int MailScanCount { get; set; }
    public int DriveScanCount { get; set; }
}
