/*
 * Event data that carries a list of file names and a validity flag; the setters store both exactly
 * as given, with no checks.
 */
using System;
using System.Collections.Generic;

internal sealed class FileListEventArgs : EventArgs
{
	private List<string> fileNames;

	private bool isValid;

	public List<string> GetFileNames()
	{
		return this.fileNames;
	}

	public void SetFileNames(List<string> value)
	{
		this.fileNames = value;
	}

	public bool GetIsValid()
	{
		return this.isValid;
	}

	public void SetIsValid(bool value)
	{
		this.isValid = value;
	}
}
