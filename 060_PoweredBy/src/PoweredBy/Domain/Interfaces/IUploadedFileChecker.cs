/*
 * Declares checks on an uploaded file, returning a message through an out parameter.
 */
#nullable enable
namespace PoweredBy.Domain.Interfaces;

public interface IUploadedFileChecker
{
	bool GetFileStatus( string? path, string fileName, string? acceptedTypes, string? platform, out string message );
	bool Verify( string filePath );
}
