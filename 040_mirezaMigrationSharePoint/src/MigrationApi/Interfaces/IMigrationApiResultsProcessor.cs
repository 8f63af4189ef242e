/*
 * Declares a results pipeline: Initialise takes a list URL, Add takes ResultsJob items,
 * IsAddingCompleted reports whether adding has ended, and Close takes an exception-check callback.
 */
using System;
using System.Collections.Concurrent;
using mireza.Migration.SharePoint.MigrationApi.Models;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IMigrationApiResultsProcessor
    {
        void Close(Action checkExceptions);

        void ThrowIfError();

        void Initialise(string listUrl);

        void Clear();

        void Add(ResultsJob resultsJob);

        bool IsAddingCompleted();
    }
}
