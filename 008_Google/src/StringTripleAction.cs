/// <summary>
/// Applies one stored user setting: the user's alias, the setting's extra information and its value.
/// </summary>
internal delegate void StringTripleAction(string userAlias, string extraInfo, string value);
