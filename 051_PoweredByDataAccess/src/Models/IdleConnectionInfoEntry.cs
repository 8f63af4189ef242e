/*
 * Describes one idle database connection: process id, user, application, idle duration and query
 * text.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class IdleConnectionInfoEntry
{
    public int Pid { get; set; }
    public string UserName { get; set; }
    public string ApplicationName { get; set; }
    public TimeSpan IdleTime { get; set; }
    public string Query { get; set; }
}
