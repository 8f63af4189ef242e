/// <summary>
/// What a row command of the status grid does with the selected users: change their state,
/// rerun the installer, copy the user name (with or without its domain) or show the secondary
/// (slave) the user runs on.
/// </summary>
internal enum TransferAction
{
    ChangeState,
    RerunInstaller,
    CopyUserName,
    CopyUserNameWithDomain,
    ShowSlave
}
