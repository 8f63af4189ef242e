/*
 * WPF command that opens a save-file dialog when built with isSaveDialog true, otherwise a folder
 * browser, and passes the chosen path to setValue only when the user confirms; cancelling leaves
 * the value untouched. fileOptions can configure the save dialog before it shows, the command
 * parameter is ignored, and CanExecute is always true.
 */
using System;
using System.Windows.Forms;
using System.Windows.Input;

namespace PoweredBy.BA.Helpers;

internal class PathSelectionDialogCommand : ICommand
{
	private readonly Action<string> _setValue;
	private readonly bool _browseFile;
	private readonly Action<FileDialog> _fileOptions;

	public PathSelectionDialogCommand(Action<string> setValue, bool isSaveDialog = false, Action<FileDialog> fileOptions = null)
	{
		_setValue = setValue;
		_browseFile = isSaveDialog;
		_fileOptions = fileOptions;
	}

	public event EventHandler CanExecuteChanged
	{
		add => CommandManager.RequerySuggested += value;
		remove => CommandManager.RequerySuggested -= value;
	}

	public bool CanExecute(object parameter) => true;

	public void Execute(object parameter)
	{
		if (_browseFile)
		{
			ShowFileDialog();
		}
		else
		{
			ShowFolderDialog();
		}
	}

	private void ShowFolderDialog()
	{
		using (var dialog = new FolderBrowserDialog())
		{
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				_setValue(dialog.SelectedPath);
			}
		}
	}

	private void ShowFileDialog()
	{
		using (var dialog = new SaveFileDialog())
		{
			_fileOptions?.Invoke(dialog);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				_setValue(dialog.FileName);
			}
		}
	}
}
