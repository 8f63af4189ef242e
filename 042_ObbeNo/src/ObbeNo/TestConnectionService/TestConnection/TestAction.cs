namespace PoweredBy.TestConnectionService.TestConnection
{
    using System;

    /// <summary>
    /// Class that model the test action to perform in the test connection
    /// </summary>
    public class TestAction
    {
        /// <summary>
        /// Gets or sets the action
        /// </summary>
        public Action? Action { get; set; }
        /// <summary>
        ///  Gets or sets the information title of then test
        /// </summary>
        public string? Title { get; set; }
        /// <summary>
        /// Gets or sets the message if the action fails
        /// </summary>
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// Gets or sets the message if the action succeeds
        /// </summary>
        public string? SuccessMessage { get; set; }
        /// <summary>
        /// Indicated if the action is a critical action
        /// If it's critical and an exception is thrown then all the test is stopped
        /// Otherwise it continues
        /// </summary>
        public bool IsCritical { get; set; }
        public TestExtraInformation? ExtraInformation { get; set; }

    }
}
