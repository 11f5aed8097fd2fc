/*
 * Carries search criteria for audit entries: an optional time window, text filters on user,
 * source, category and message, a sort field, and a sort direction that defaults to descending.
 */
using System;

// ReSharper disable once CheckNamespace
namespace ModuleShared;

public class AuditSearchParams
{
    public DateTime? StartTimestamp { get; set; }
    public DateTime? EndTimestamp { get; set; }
    public string User { get; set; }
    public string Source { get; set; }
    public string Category { get; set; }
    public string MessageContains { get; set; }
    public string SortField { get; set; }
    public bool SortDescending { get; set; } = true;
}
