namespace PoweredBy.DataAccess.Models;

public class ItemToSendEmailOnCompleteMigrationEntry
{
}
