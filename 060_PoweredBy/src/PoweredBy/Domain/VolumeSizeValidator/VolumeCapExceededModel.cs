/*
 * Reports whether a volume cap is exceeded (false by default), with a subtitle and message whose
 * fields are left uninitialized.
 */
#nullable enable
namespace PoweredBy.Domain.VolumeSizeValidator
{
    public class VolumeCapExceededModel
    {
        private bool _isOver = false;
        private string _subTitle;
        private string _message;

        public bool IsOver { get => _isOver; set => _isOver = value; }
        public string SubTitle { get => _subTitle; set => _subTitle = value; }
        public string Message { get => _message; set => _message = value; }
    }
}
