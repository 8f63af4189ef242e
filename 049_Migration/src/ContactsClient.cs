/*
 * Wraps a GData contacts service whose request factory comes from the base class helper, built
 * from the user principal name, the Google-account flag, the contacts feed scope and a send scope.
 * Timeout reads and writes that factory's timeout in place, so it needs the factory to be a
 * GDataRequestFactory.
 */
using mireza.Migration.Core;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Message = Google.Apis.Gmail.v1.Data.Message;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using mireza.Migration.Google;

internal sealed class ContactsClient : ServiceBase, IGMailService
{
    private Service _service;

    public ContactsClient(Configuration configuration, string userPrincipalName, bool isGoogleAccount) : base(configuration)
    {
        Service = new ContactsService(AppName);
        Service.RequestFactory = CreateRequestFactory(userPrincipalName, isGoogleAccount, "https://www.google.com/m8/feeds/", "email.send");
    }

    public Service Service
    {
        get
        {
            return _service;
        }
        set
        {
            _service = value;
        }
    }

    /// <summary>
    /// A value below -1, such as -5, is stored as int.MaxValue; -1 and above are stored unchanged.
    /// </summary>
    public int Timeout { get { return ((GDataRequestFactory)Service.RequestFactory).Timeout; } set { if (value > int.MaxValue || value < -1) { ((GDataRequestFactory)Service.RequestFactory).Timeout = int.MaxValue; return; } ((GDataRequestFactory)Service.RequestFactory).Timeout = value; } }
}
