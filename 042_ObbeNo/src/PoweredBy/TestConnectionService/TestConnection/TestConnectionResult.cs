using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.MigrationInterface.Models;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// The rows of one connection test run, and whether the run has finished.
/// </summary>
public class TestConnectionResult
{
    public bool Completed { get; set; }

    public List<TestStateResult> Results { get; set; } = new List<TestStateResult>();
}

/// <summary>
/// One row of a connection test: what was tested, its state and the message shown.
/// </summary>
public class TestStateResult
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Title { get; set; }

    public TestConnectionStatus Status { get; set; }

    public string Message { get; set; }

    public TestExtraInformation ExtraInformation { get; set; }

    /// <summary>
    /// A copy that later updates of this row do not change.
    /// </summary>
    public TestStateResult Clone()
    {
        return new TestStateResult
        {
            Id = Id,
            Title = Title,
            Status = Status,
            Message = Message,
            ExtraInformation = ExtraInformation?.Clone()
        };
    }
}

/// <summary>
/// Extra facts found by a test row, such as the domain that needs a marketplace app.
/// </summary>
public class TestExtraInformation
{
    public string Domain { get; set; }

    public InformationType ExtraInformationType { get; set; }

    public TestExtraInformation Clone()
    {
        return new TestExtraInformation { Domain = Domain, ExtraInformationType = ExtraInformationType };
    }
}
