/*
 * Event data for a volume status change: the migration id and a copy of the cap state. The
 * constructor builds a new VolumeCapState from the given one's Status, Capped, CapSize,
 * SizeDocuments and LicenseType. Later changes to the source object therefore do not alter the
 * args. A null state throws NullReferenceException.
 */
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Domain.VolumeSizeValidator
{
    public class VolumeStatusChangedEventArgs : EventArgs
    {
        private VolumeCapState _state;
        private string _migrationId;

        public VolumeStatusChangedEventArgs(VolumeCapState state, string migrationId)
        {
            State = new VolumeCapState
            {
                Status = state.Status,
                Capped = state.Capped,
                CapSize = state.CapSize,
                SizeDocuments = state.SizeDocuments,
                LicenseType = state.LicenseType
            };

            MigrationId = migrationId;
        }

        public VolumeCapState State
        {
            get => _state;
            set => _state = value;
        }

        public string MigrationId
        {
            get => _migrationId;
            set => _migrationId = value;
        }
    }
}
