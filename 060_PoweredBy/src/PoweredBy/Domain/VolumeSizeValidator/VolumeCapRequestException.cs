/*
 * Exception for volume cap requests that can carry a VolumeCapRequestError. ErrorType keeps the
 * enum's default unless the error-type constructor is used, and that constructor sets no message.
 */
namespace PoweredBy.Domain.VolumeSizeValidator;

[Serializable]
public class VolumeCapRequestException : Exception
{
    private readonly VolumeCapRequestError _errorType;
    public VolumeCapRequestException() { }
    public VolumeCapRequestException(string message) : base(message) { }
    public VolumeCapRequestException(string message, Exception innerException) : base(message, innerException) { }
    public VolumeCapRequestException(VolumeCapRequestError errorType) { _errorType = errorType; }
    public VolumeCapRequestError ErrorType => _errorType;
}
