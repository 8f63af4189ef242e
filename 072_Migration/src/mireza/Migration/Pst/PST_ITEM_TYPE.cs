namespace mireza.Migration.Pst
{
    /// <summary>
    /// Outlook message classes of the PST items that are migrated. An item class matches a value
    /// exactly or extends it with a dot (e.g. IPM.Note.SMIME extends IPM.Note).
    /// </summary>
    internal static class PST_ITEM_TYPE
    {
        public const string POST = "IPM.Post";
        public const string NOTE = "IPM.Note";
        public const string CONTACT = "IPM.Contact";
        public const string RECALL = "IPM.Outlook.Recall";
        public const string APPLICATION_ACTIVATION_REQUEST = "IPM.Application.ActivationRequest";
        public const string APPLICATION_OBJECT_REQUEST = "IPM.Application.ObjectRequest";
        public const string MESSAGE_REPORT = "REPORT.IPM.Note";
        public const string DELEGATE_REPLY = "IPM.Delegate.Reply";
        public const string DELEGATE_FORWARD = "IPM.Delegate.Forward";
        public const string MEETING = "IPM.Schedule.Meeting";
        public const string MEETING_CANCELED = "IPM.Schedule.Meeting.Canceled";
        public const string MEETING_REQ = "IPM.Schedule.Meeting.Request";
        public const string MEETING_RESP = "IPM.Schedule.Meeting.Resp";
        public const string MEETING_RESP_N = "IPM.Schedule.Meeting.Resp.Neg";
        public const string MEETING_RESP_P = "IPM.Schedule.Meeting.Resp.Pos";
        public const string MEETING_RESP_T = "IPM.Schedule.Meeting.Resp.Tent";
        public const string MEETING_RESP_TN = "IPM.Schedule.Meeting.Resp.Tent.Neg";
        public const string MEETING_RESP_TP = "IPM.Schedule.Meeting.Resp.Tent.Pos";
        public const string TASK = "IPM.Task";
        public const string TASK_REQ = "IPM.TaskRequest";
    }
}
