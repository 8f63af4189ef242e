/*
 * Implements INotifyDataErrorInfo for view models. Subclasses override ValidateInternal to return
 * error messages keyed by property name. Validate swaps in that dictionary, raises ErrorsChanged
 * for each property that had errors or now has them, then rebuilds SummaryError and notifies
 * HasErrors. AddError instead sets one message directly in the current dictionary.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using PoweredBy.BA.Helpers;

namespace PoweredBy.BA;

public class ValidatableViewModelBase : NotifyPropertyChanged, INotifyDataErrorInfo
{
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public IEnumerable GetErrors(string propertyName)
    {
        var errors = Volatile.Read(ref _validationErrors);
        // Returns null for an empty name or for a property with no errors.
        if (string.IsNullOrEmpty(propertyName) || !errors.ContainsKey(propertyName)) return null;
        return errors[propertyName];
    }

    public bool HasErrors => Volatile.Read(ref _validationErrors).Count > 0;

    private string? _summaryError;

    public string? SummaryError
    {
        get { return _summaryError; }
        private set
        {
            _summaryError = value;
            OnPropertyChanged(this.GetPropertyName(_ => _.SummaryError));
        }
    }

    private Dictionary<string, ICollection<string>> _validationErrors = new Dictionary<string, ICollection<string>>();

    public void Validate()
    {
        var errors = ValidateInternal();
        var oldProperties = _validationErrors.Keys;
        var newProperties = errors.Keys;
        // Including the old keys clears errors that no longer apply. For old {A} and new {B}, the
        // event is raised for both B and A.
        List<string> propertiesToRaiseErrorsChanged = newProperties.Union(oldProperties).Distinct().ToList();
        // Publishes the new dictionary for the Volatile.Read calls in GetErrors and HasErrors.
        Volatile.Write(ref _validationErrors, errors);
        propertiesToRaiseErrorsChanged.ForEach(RaiseErrorsChanged);
        OnErrorsChanged();
    }

    private void OnErrorsChanged()
    {
        var errors = _validationErrors.SelectMany(e => e.Value).ToArray();
        // SummaryError joins every message with newlines and is an empty string when there are no
        // errors.
        SummaryError = string.Join(Environment.NewLine, errors);
        OnPropertyChanged(this.GetPropertyName(_ => _.HasErrors));
    }

    private void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    protected readonly object _syncRoot = new object();

    protected virtual Dictionary<string, ICollection<string>> ValidateInternal()
    {
        return new Dictionary<string, ICollection<string>>();
    }

    protected void AddError(string propertyKey, string message)
    {
        // Replaces any existing messages for the key with this one, changing the current
        // dictionary in place.
        _validationErrors[propertyKey] = new List<string> { message };
        RaiseErrorsChanged(propertyKey);
        OnErrorsChanged();
    }
}
