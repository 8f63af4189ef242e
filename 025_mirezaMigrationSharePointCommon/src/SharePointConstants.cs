/*
 * Holds the fixed strings and numbers the SharePoint migration code shares: Teams and group member
 * names, status texts, site template ids, internal field names, format strings for field XML, list
 * queries and item permission links, SOAP request bodies for the older web services, claim
 * prefixes and size limits. Every member except FolderSeparators is const, so other assemblies get
 * these values copied into them at build time and must be rebuilt when a value here changes.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.Common
{
    public static class SharePointConstants { 

        /// <summary>Teams: the channel every team has, and the role that makes a channel member an owner.</summary>
        public const string GeneralChannelName = O365GroupConstants.DEFAULT_CHANNEL_GENERAL;
        public const string ChannelMemberOwnerKey = O365GroupConstants.CHANNEL_OWNER;

        /// <summary>Member types of a group as the source gives them (compared ignoring case).</summary>
        public const string ExchangeGroupMemberOwner = "Owner";
        public const string ExchangeGroupMemberMember = "Member";
        public const string ExchangeGroupMemberSubscribedBy = "Subscriber";

        /// <summary>Status texts shown while a team is imported.</summary>
        public const string CheckPermissionNameCompleted = "Checking permissions completed";
        public const string GroupProvisioningCheck = "Checking the group is provisioned";

        /// <summary>
        /// Nested so callers write SharePointConstants.List.SharePointListDoesNotExist; a match on
        /// this text depends on the server's wording, not on a code.
        /// </summary>
        public static class List
        {
            /// <summary>Part of the server's message for a list that is not on the site.</summary>
            public const string SharePointListDoesNotExist = "does not exist at site with URL";
        }

    
        /// <summary>
        /// Held as a string rather than an int, so it is compared as text.
        /// </summary>
        public const string EXCEEDED_MAXIMUM_FILE_STORAGE_LIMIT_ERROR_CODE = "-2147023080";

        public const string EXCEEDED_MAXIMUM_FILE_STORAGE_LIMIT_MESSAGE = "This site has exceeded its maximum file storage limit. To free up space, delete files you don't need and empty the recycle bin.";
        /// <summary>
        /// Web template ids in the name#configuration form used for site templates.
        /// </summary>
        public const string SHARE_POINT_APP_CATALOG_TEMPLATE = "APPCATALOG#0";

        public const string SHARE_POINT_GROUP_TEMPLATE = "GROUP#0";

        public const string SHARE_POINT_SEARCH_TEMPLATE = "SRCHCEN#0";

        public const string USER_ACTIVE_STATUS_KEY = "Active";
        public const string USER_EMAIL_KEY = "EMail";

        public const string IS_SITE_ADMIN = "IsSiteAdmin";

        public const string SM_TOTAL_KEY = "SMTotalFileCount";
        public const string FORWARD_SLASH = "/";

        public const char FORWARD_SLASH_CHAR = '/';
        /// <summary>
        /// Takes seven arguments for string.Format, and {1} fills both Name and StaticName; with
        /// fewer arguments Format throws a FormatException.
        /// </summary>
        public const string FIELD_TEMPLATE = "<Field ID='{0}' Name='{1}' StaticName='{1}' DisplayName='{2}' Type='{3}' ShowInEditForm='{4}' Description='{5}' ShowInVersionHistory='{6}'/>";

        /// <summary>
        /// The doubled braces are escapes, so "{{{2}}}" yields the list id inside literal braces.
        /// For example, web "W", item 5 and list "L" give
        /// "W/_layouts/user.aspx?obj={L},5,LISTITEM&amp;List=%7BL%7D", where %7B and %7D are
        /// URL-encoded braces.
        /// </summary>
        public const string SHAREPOINT2007_DOCUMENT_ITEM_PERMISSION = "{0}/_layouts/user.aspx?obj={{{2}}},{1},LISTITEM&List=%7B{2}%7D";

        /// <summary>
        /// Both arguments are joined directly after the slash, with no separator between them.
        /// </summary>
        public const string SHAREPOINT_THROTTLE_USER_AGENT = "ISV|RenriRex|ZenroVo/{0}{1}";

        /// <summary>
        /// The directory namespace is used by the role, permission and user info bodies below;
        /// GET_WEB uses the namespace on the next line.
        /// </summary>
        public const string SHAREPOINT2007_DIRECTORY_SCHEMA = "http://schemas.microsoft.com/sharepoint/soap/directory/";
        public const string SHAREPOINT2007_SCHEMA = "http://schemas.microsoft.com/sharepoint/soap/";
        /// <summary>
        /// Paths are relative to a web URL and already carry the ?op= query naming the operation.
        /// </summary>
        public const string WS_USERGROUP_GET_ROLE_COLLECTION_FROM_WEB = "/_vti_bin/UserGroup.asmx?op=GetRoleCollectionFromWeb";
        public const string WS_PERMISSIONS_GET_PERMISSION_COLLECTION = "/_vti_bin/Permissions.asmx?op=GetPermissionCollection";
        public const string WS_WEB_GET_WEB = "/_vti_bin/Webs.asmx?op=GetWeb";
        public const string WS_GET_USER_INFO = "/_vti_bin/usergroup.asmx?op=GetUserInfo";

        /// <summary>
        /// Uses the SOAP 1.2 envelope namespace and has no placeholders, so it can be sent without
        /// formatting.
        /// </summary>
        public const string GET_ROLE_COLLECTION_FROM_WEB = "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body><GetRoleCollectionFromWeb xmlns=\"http://schemas.microsoft.com/sharepoint/soap/directory/\" /></soap:Body></soap:Envelope>";
        /// <summary>
        /// {0} is the object name and {1} the object type, for example FOLDER_OBJECT_TYPE or
        /// FILE_OBJECT_TYPE.
        /// </summary>
        public const string GET_PERMISSION_COLLECTION = "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body><GetPermissionCollection xmlns=\"http://schemas.microsoft.com/sharepoint/soap/directory/\" ><objectName>{0}</objectName><objectType>{1}</objectType></GetPermissionCollection></soap:Body></soap:Envelope>";

        public const string GET_USER_INFO = "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body><GetUserInfo xmlns=\"http://schemas.microsoft.com/sharepoint/soap/directory/\"><userLoginName>{0}</userLoginName></GetUserInfo></soap:Body></soap:Envelope>";


        /// <summary>
        /// {0} is the web URL placed in webUrl.
        /// </summary>
        public const string GET_WEB = "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body><GetWeb xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\" ><webUrl>{0}</webUrl></GetWeb></soap:Body></soap:Envelope>";


        public const int FOLDER_OBJECT_TYPE = 1;
        public const int FILE_OBJECT_TYPE = 0;

        public const string ONEDRIVE_LIST_UNIQUE_SOURCE_REF_PROPERTY = "ListUniqueSourceRef";
        /// <summary>
        /// Takes one argument, placed at the start of the message.
        /// </summary>
        public const string ONEDRIVE_INVALID_MESSAGE = "{0} does not appear to have OneDrive enabled. Please check https://admin.microsoft.com/Adminportal/Home?source=applauncher#/users";
        public const string ONEDRIVE_INVALID = "Person.aspx";
        public const int ONEDRIVE_DEFAULT_LIBRARY_BASE_TEMPLATE = 700;
        public const string ONEDRIVE_ITEM_CREATED = "Created";
        public const string ONEDRIVE_ITEM_MODIFIED = "Modified";
        public const string ONEDRIVE_ITEM_AUTHOR = "Author";
        public const string ONEDRIVE_ITEM_EDITOR = "Editor";
        public const string ONEDRIVE_UNIQUE_SOURCE_REF_FIELD = "UniqueSourceRef";
        public const string ONEDRIVE_ORIGIN_ID_FIELD = "ZenroVoOriginId";
        public const string ONEDRIVE_FILE_HASH_FIELD = "FileHash";
        public const string ONEDRIVE_ITEM_DESCRIPTION = "_ExtendedDescription";
        public const string ONEDRIVE_ITEM_TITLE = "Title";
        public const string PROPERTY_VERSION = "ZenroVoVersion";
        /// <summary>
        /// Internal field names encode a space as _x0020_.
        /// </summary>
        public const string HTML_FILE_TYPE = "HTML_x0020_File_x0020_Type";
        public const string ONENOTE_NOTEBOOK = "OneNote.Notebook";
        /// <summary>
        /// Same value as ENCODED_ABS_URL; changing one does not change the other.
        /// </summary>
        public const string ONEDRIVE_ENCODED_ABSOLUTE_URL = "EncodedAbsUrl";

        /// <summary>
        /// ENTITY_TYPE_NAME and FOLDER_DOCUMENTS hold the same text but are separate constants.
        /// </summary>
        public const string ENTITY_TYPE_NAME = "Documents";
        public const string FOLDER_DOCUMENTS = "Documents";
        public const string METADATA_KEY_PERSONAL_SPACE = "PersonalSpace";
        public const string SITE_STATUS_PROVISIONING = "SPSSITEERROR";
        /// <summary>
        /// {0} fills OrderBy, {1} fills ViewFields and {2} is the page size. Scope RecursiveAll
        /// returns items in subfolders too, and Override='TRUE' makes the given order replace the
        /// view's own.
        /// </summary>
        public const string READ_LIST_ITEMS_TEMPLATE = "<View Scope='RecursiveAll'>\r\n            <Query>\r\n                <OrderBy Override='TRUE'>\r\n                {0}\r\n                </OrderBy>\r\n            </Query>\r\n            <ViewFields>\r\n                {1}\r\n            </ViewFields>\r\n            <RowLimit Paged='TRUE'>{2}</RowLimit>\r\n        </View>";
        /// <summary>
        /// Yields one FieldRef; for example, "ID" gives &lt;FieldRef Name='ID'/&gt;, and several of
        /// these can fill {0} or {1} of the list query.
        /// </summary>
        public const string FIELD_BASIC_TEMPLATE = "<FieldRef Name='{0}'/>";
        public const int ONEDRIVE_MAX_URL_LENGTH = 400;

        public const string ONEDRIVE_SHARED_WITH_DETAILS = "SharedWithDetails";
        public const string ONEDRIVE_SHARED_WITH_USERS = "SharedWithUsers";
        public const int GUEST_PERMISSION_ROLE_ID = 1073741825;
        public const string UNIQUE_ID= "UniqueId";
        public const string PARENT_UNIQUE_ID = "ParentUniqueId";
        public const string HAS_UNIQUE_ROLE_ASSIGNMENTS = "HasUniqueRoleAssignments";
        public const string FILE_X0020_SIZE = "File_x0020_Size";

        /// <summary>
        /// Both prefixes end in a bar, so an id can be appended directly to make a full claim.
        /// </summary>
        public const string C_OC_FEDERATED_DIRECTORY_CLAIM_PROVIDER = "c:0o.c|federateddirectoryclaimprovider|";
        public const string C_TC_TENANT = "c:0t.c|tenant|";
        /// <summary>
        /// Built from FORWARD_SLASH_CHAR for use with string.Split.
        /// </summary>
        public static readonly char[] FolderSeparators = { FORWARD_SLASH_CHAR };

        public const string SERVER_URL = "ServerUrl";

        public const string ITEM_ID = "Id";

        public const string SHAREPOINT_SHORT_CUT = "AddToOneDrive.MountPoint";

        public const string SHAREPOINT_URL = "url";
        public const string ENCODED_ABS_URL = "EncodedAbsUrl";

        /// <summary>
        /// "ID" differs from ITEM_ID ("Id") only in case, so the two are not interchangeable
        /// wherever names are matched with case.
        /// </summary>
        public const string TEAM_METADATA_LIST_ITEM_ID = "ID";

        /// <summary>
        /// The team metadata field names share one prefix and are used together for one metadata
        /// item.
        /// </summary>
        public const string TEAM_METADATA_SOURCE_ID = "TeamMetadataSourceId";

        public const string TEAM_METADATA_DESTINATION_ID = "TeamMetadataDestinationId";

        public const string TEAM_METADATA_ITEM_TYPE = "TeamMetadataItemType";

        public const string TEAM_METADATA_ADDITIONAL_DATA = "TeamMetadataAdditionalData";

        public const int SHAREPOINT_ITEMS_LIMIT = 5000;

    } //end class
} //end namespace
