/*
 * Holds a volume cap reading for display: whether the account is capped, whether it is over, a
 * message, and the used share as a float. Both string fields start uninitialized.
 */
#nullable enable
namespace PoweredBy.Domain.VolumeSizeValidator
{
    public class VolumeCapProgressModel
    {
        private bool _capped;
        private bool _isOver;
        private string _message;
        private float _usedPercentage;

        public bool Capped { get => _capped; set => _capped = value; }
        public bool IsOver { get => _isOver; set => _isOver = value; }
        public string Message { get => _message; set => _message = value; }
        public float UsedPercentage { get => _usedPercentage; set => _usedPercentage = value; }
    }
}
