using System;
using mireza.Migration.Google;

/// <summary>
/// Invokes an action and wraps its errors with a readable description
/// </summary>
internal sealed class ActionInvoker
{
    /// <summary>
    /// Any exception from the action, including an ApplicationException, is replaced by an
    /// ApplicationException whose message is the description looked up from the original message;
    /// the original exception is not attached.
    /// </summary>
    internal static void InvokeWrapped(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            throw new ApplicationException(GDataErrorMessage.TryGetErrorDescription(ex.Message));
        }
    }
}
