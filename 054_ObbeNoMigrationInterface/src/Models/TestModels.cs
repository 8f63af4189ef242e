/*
 * Serializable data shapes for connection testing. A start model holds a task id, and a result
 * model holds the test type, a completion flag, an overall status, a list of per-test results and
 * a not-found flag. Each per-test result has an id, name, status, message and extra information
 * such as the domain and multi-factor settings.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.MigrationInterface.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using PoweredBy.Common;
using PoweredBy.Common.Models;

namespace MelveVia.Grpc.Common.Models.TestConnection;

[Serializable]
public class ConnectionTestResultModel
{
    public ConnectionTestResultModel()
    {

    }

    public TestConnnectionType TestConnectionType { get; set; }
    public bool Completed { get; set; }
    public Status Status { get; set; }
    /// <summary>
    /// The constructor does not initialize Results, so it stays null until assigned.
    /// </summary>
    public List<TestResultModel> Results { get; set; }
    public bool TestNotFound { get; set; }
}

[Serializable]
public class TestResultModel
{
    public TestResultModel()
    {

    }

    public int Id { get; set; }

    public string Name { get; set; }

    public TestStatus Status { get; set; }

    public string Message { get; set; }

    public TestExtraInformationModel ExtraInformation { get; set; }
}

[Serializable]
public class TestStartModel
{
    public TestStartModel()
    {

    }
    public string TaskId { get; set; }
}

[Serializable]
public class TestExtraInformationModel
{
    public TestExtraInformationModel()
    {

    }

    public String Domain { get; set; }
    public InformationType InformationType { get; set; }
    public bool MfaEnabled { get; set; }
    public bool AppPasswordSet { get; set; }
}
