/*
 * Result of one PowerShell run: a success flag, an optional error message and the script's
 * returned output. All three are set once in the constructor through private setters, so the
 * result is read-only from outside.
 */
namespace mireza.Migration.MigrationProcess.Powershell
{
    public class PowershellExecuteResult
    {
        #region Fields

        private bool _success;
        private string _errorMessage;
        private string _message;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Only success is required: new PowershellExecuteResult(false, msg) leaves Message null,
        /// and (true) leaves both strings null.
        /// </summary>
        public PowershellExecuteResult(bool success, string errorMessage = null, string returnedOutput = null)
        {
            this.SetSuccess(success);
            this.SetErrorMessage(errorMessage);
            this.SetMessage(returnedOutput);
        }

        #endregion

        #region Public Properties

        public bool Success => this._success;

        private void SetSuccess(bool success)
        {
            this._success = success;
        }

        public string ErrorMessage => this._errorMessage;

        private void SetErrorMessage(string errorMessage)
        {
            this._errorMessage = errorMessage;
        }

        /// <summary>
        /// Holds the script output passed as returnedOutput, not an error text.
        /// </summary>
        public string Message => this._message;

        private void SetMessage(string returnedOutput)
        {
            this._message = returnedOutput;
        }

        #endregion
    }
}
