/*
 * Holds a folder id together with its owner's email address, as two settable properties with no
 * checks.
 */
namespace mireza.Migration.Google
{
    internal class GoogleDriveMigratedFolder
    {
        public GoogleDriveMigratedFolder()
        {
        }

        public string Id { get => _Id; set => _Id = value; }
        public string OwnerEmail { get => _OwnerEmail; set => _OwnerEmail = value; }

        private string _Id;
        private string _OwnerEmail;
    }
}
