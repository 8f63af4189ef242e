namespace PoweredBy.Common
{
    /// <summary>
    /// Kinds of portal actions the audit records: the audit key is "Audit_" and the member name
    /// (Audit_View, Audit_License_Apply_Action...).
    /// </summary>
    public enum AuditAction
    {
        View,
        Edit,
        LOAD_PLATFORM_RESOURCES,
        License_Apply_Action,
        License_Check_License_Action,
        License_Get_Info_Action
    }
}
