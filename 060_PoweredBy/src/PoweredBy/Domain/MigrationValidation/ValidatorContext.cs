using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Represents a validator context used in validating struct 
/// </summary>
public class ValidatorContext
{
    private readonly Dictionary<ValidatorContextKey,object> _contextObjects = new ();

    /// <summary>
    /// Set value at key
    /// </summary>
    /// <param name="key">Key to set to</param>
    /// <param name="value">Value to set at</param>
    /// <typeparam name="T">Type of the value being set</typeparam>
    public void Set<T>(ValidatorContextKey key, T value) where T : class
    {
        _contextObjects[key] = value;
    }

    /// <summary>
    /// Get value at the key
    /// </summary>
    /// <param name="key">Key to get the value from</param>
    /// <typeparam name="T">Type of the value being fetched</typeparam>
    /// <returns>Returns the found value, null if no value is found</returns>
    public T? Get<T>(ValidatorContextKey key) where T : class
    {
        // A value stored under another type comes back as null, the same as a missing key.
        return _contextObjects.TryGetValue(key, out var obj) ? obj as T : null;
    }

    /// <summary>
    /// Retrieves the value at the specified <paramref name="key"/>. 
    /// If it does not exist, <paramref name="value"/> is executed and its result is attached to the context.
    /// </summary>
    /// <param name="key">Key to get the value from</param>
    /// <param name="value">Function to produce the value if it doesn't exist</param>
    /// <typeparam name="T">Type of the value being fetched</typeparam>
    /// <returns>Returns existing value, or the value produced by <paramref name="value"/></returns>
    public T GetOrAdd<T>(ValidatorContextKey key, Func<T> value) where T : class
    {
        // A stored value of the wrong type reads as null, so the factory runs and the new value
        // overwrites the old one under the same key.
        T? existingValue = Get<T>(key);
        if (existingValue == null)
        {
            // The factory runs at most once per key while its result is non-null; a null result is
            // stored but the factory runs again on the next call.
            existingValue = value();
            Set(key, existingValue);
        }

        return existingValue;
    }
    
    /// <summary>
    /// Attempts to retrieve the value at the specified key from the context.
    /// </summary>
    /// <param name="key">The key of the value to retrieve.</param>
    /// <param name="result">When the method returns, contains the retrieved value if the key exists and the cast is successful; otherwise, null.</param>
    /// <typeparam name="T">The expected type of the value.</typeparam>
    /// <returns>true if the key exists in the context; otherwise, false.</returns>
    public bool TryGet<T>(ValidatorContextKey key, out T? result) where T : class
    {
        if (_contextObjects.TryGetValue(key, out var value))
        {
            // Returns true whenever the key exists, even if the cast fails and result is null, so
            // callers must check result as well.
            result = value as T;
        
            return true;
        }

        result = null;
        return false;
    }
}
