using mireza.Migration.Core;

namespace mireza.Migration.ExchangeWS.PowerShell
{
    /// <summary>
    /// The Power Shell Commands.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// CMDLET: Creates the power shell session.
        /// </summary>
        /// <value>The new session command.</value>
        public const string NewSession = "New-PSSession -ConfigurationName Microsoft.Exchange " +
            "-ConnectionUri {0} " +
            "-credential (New-object -TypeName System.Management.Automation.PSCredential -argumentlist '{1}'," +
                "(ConvertTo-SecureString '{2}' -AsPlainText -Force))" +
            " -Authentication {3}" +
            " -AllowRedirection {4}";

        /// <summary>
        /// CMDLET: Gets the exchange user details.
        /// </summary>
        /// <value>The get exchange user.</value>
        public const string GetUser = "Get-User {0}";

        /// <summary>
        /// CMDLET: Gets the exchange user mailbox details.
        /// </summary>
        /// <value>The get user mailbox.</value>
        public const string GetMailbox = "Get-Mailbox {0}";

        /// <summary>
        /// CMDLET: Gets All exchange user mailboxes with necessary details.
        /// </summary>
        /// <value>The get user mailbox.</value>
        public const string GetAllMailboxDetails = "Get-Mailbox | select " +
            "@{Name=\"FirstName\";Expression={(Get-User $_.UserPrincipalName).FirstName}}," +
            "@{Name=\"LastName\";Expression={(Get-User $_.UserPrincipalName).LastName}}," +
            "RecipientTypeDetails,UserPrincipalName,PrimarySmtpAddress";
        /// <summary>
        /// CMDLET: Sets the exchange user details.
        /// </summary>
        /// <value>The get exchange user mailbox.</value>
        public const string SetUser = "Set-User -Identity {0} {1}";

        /// <summary>
        /// CMDLET: Creates the exchange user mailbox in Office 365 and via Office 365 password.
        /// Mailbox database will be determined automatically, unless its specfied
        /// 
        /// {0} -Name of the user (typically UserPrincipalName or fullname)
        /// {1} -The unique Id of the user in Office 365
        /// {2} -The default password that the user will use. This Must contain a capital letter, lower case letter and a number.
        /// <code>
        ///  New-Mailbox -Name "user.name" -MicrosoftOnlineServicesID User.Name@contoso.com -Password
        ///  (ConvertTo-SecureString -string 'P@ssword1' -AsPlainText -Force)
        /// 
        /// New-Mailbox -Name "StaffMailbox01" -Database "MBD1" -MicrosoftOnlineServicesID User.Name@contoso.com -Password (ConvertTo-SecureString -string 'P@ssword1' -AsPlainText -Force) 
        /// </code>
        /// </summary>
        /// <value>The create user mailbox.</value>
        public const string CreateMailboxWithNewId365 =
            "New-Mailbox -Name '{0}' -MicrosoftOnlineServicesID {1} -Password (ConvertTo-SecureString -string '{2}' -AsPlainText -Force)";

        /// <summary>
        /// CMDLET: Creates the exchange user mailbox in Office 365 and via an existing Office 365 UserPrincipalName
        /// Mailbox database will be determined automatically, unless its specfied
        /// 
        /// {0} -Name of the user (typically UserPrincipalName or fullname)
        /// {1} -The unique Id of the user in Office 365
        /// <code>
        ///  New-Mailbox -Name "user.name" -MicrosoftOnlineServicesID User.Name@contoso.com -Password  -UseExistingMicrosoftOnlineServicesID
        /// 
        /// New-Mailbox -Name "StaffMailbox01" -Database "MBD1" -MicrosoftOnlineServicesID User.Name@contoso.com -UseExistingMicrosoftOnlineServicesID
        /// </code>
        /// </summary>
        /// <value>The create user mailbox.</value>
        public const string CreateMailboxWithExistingId365 =
            "New-Mailbox -Name '{0}' -MicrosoftOnlineServicesID {1} -UseExistingMicrosoftOnlineServicesID";

        /// <summary>
        /// CMDLET: Creates the exchange user mailbox in Office 365 and via Office 365 password.
        /// Mailbox database will be determined automatically, unless its specfied
        /// 
        /// {0} - Name of the user (typically UserPrincipalName or fullname)
        /// {1} -The unique Id of the user in Office 365
        /// {2} -The default password that the user will use. This Must contain a capital letter, lower case letter and a number.
        /// <code>
        ///  New-Mailbox -Name "user.name" -UserPrincipalName User.Name@contoso.com -Password
        ///  (ConvertTo-SecureString -string 'P@ssword1' -AsPlainText -Force)
        /// 
        /// New-Mailbox -Name "StaffMailbox01" -Database "MBD1" -UserPrincipalName User.Name@contoso.com -Password (ConvertTo-SecureString -string 'P@ssword1' -AsPlainText -Force) 
        /// </code>
        /// </summary>
        /// <value>The create user mailbox.</value>
        public const string CreateMailboxWithNewId =
            "New-Mailbox -Name '{0}' -UserPrincipalName '{1}' -Password (ConvertTo-SecureString -string '{2}' -AsPlainText -Force)";

        /// <summary>
        /// CMDLET: Enables the exchange user mailbox.
        /// 
        /// {0} - Identity of the user (typically UserPrincipalName or fullname)
        /// </summary>
        /// <value>The enable user mailbox.</value>
        public const string EnableMailbox = "Enable-Mailbox -Identity '{0}'";
    }
}
