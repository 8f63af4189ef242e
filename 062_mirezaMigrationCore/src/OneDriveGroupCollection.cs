using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class OneDriveGroupCollection
    {
        public class D
        {
            private List<Result> results;
            private string nextResults;

            [JsonProperty("results")]
            public List<Result> Results
            {
                get { return results; }
                set { results = value; }
            }

            [JsonProperty("__next")]
            public string Next
            {
                get { return nextResults; }
                set { nextResults = value; }
            }
        }

        public class Data
        {
            private D d;

            [JsonProperty("d")]
            public D D
            {
                get { return d; }
                set { d = value; }
            }
        }

        public class Deferred
        {
            private string uri;

            [JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }
        }

        public class Deferred2
        {
            private string uri;

            [JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }
        }

        public class Metadata
        {
            private string id;
            private string uri;
            private string type;

            [JsonProperty("id")]
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            [JsonProperty("uri")]
            public string Uri
            {
                get { return uri; }
                set { uri = value; }
            }

            [JsonProperty("type")]
            public string Type
            {
                get { return type; }
                set { type = value; }
            }
        }

        public class Owner
        {
            private Deferred deferred;

            [JsonProperty("__deferred")]
            public Deferred Deferred
            {
                get { return deferred; }
                set { deferred = value; }
            }
        }

        public class Result
        {
            private Metadata metadata;
            private Owner owner;
            private Users users;
            private int id;
            private bool isHiddenInUI;
            private string loginName;
            private string title;
            private int principalType;
            private bool allowMembersEditMembership;
            private bool allowRequestToJoinLeave;
            private bool autoAcceptRequestToJoinLeave;
            private string description;
            private bool onlyAllowMembersViewMembership;
            private string ownerTitle;
            private object requestToJoinLeaveEmailSetting;

            [JsonProperty("__metadata")]
            public Metadata Metadata
            {
                get { return metadata; }
                set { metadata = value; }
            }

            [JsonProperty("Owner")]
            public Owner Owner
            {
                get { return owner; }
                set { owner = value; }
            }

            [JsonProperty("Users")]
            public Users Users
            {
                get { return users; }
                set { users = value; }
            }

            [JsonProperty("Id")]
            public int Id
            {
                get { return id; }
                set { id = value; }
            }

            [JsonProperty("IsHiddenInUI")]
            public bool IsHiddenInUI
            {
                get { return isHiddenInUI; }
                set { isHiddenInUI = value; }
            }

            [JsonProperty("LoginName")]
            public string LoginName
            {
                get { return loginName; }
                set { loginName = value; }
            }

            [JsonProperty("Title")]
            public string Title
            {
                get { return title; }
                set { title = value; }
            }

            [JsonProperty("PrincipalType")]
            public int PrincipalType
            {
                get { return principalType; }
                set { principalType = value; }
            }

            [JsonProperty("AllowMembersEditMembership")]
            public bool AllowMembersEditMembership
            {
                get { return allowMembersEditMembership; }
                set { allowMembersEditMembership = value; }
            }

            [JsonProperty("AllowRequestToJoinLeave")]
            public bool AllowRequestToJoinLeave
            {
                get { return allowRequestToJoinLeave; }
                set { allowRequestToJoinLeave = value; }
            }

            [JsonProperty("AutoAcceptRequestToJoinLeave")]
            public bool AutoAcceptRequestToJoinLeave
            {
                get { return autoAcceptRequestToJoinLeave; }
                set { autoAcceptRequestToJoinLeave = value; }
            }

            [JsonProperty("Description")]
            public string Description
            {
                get { return description; }
                set { description = value; }
            }

            [JsonProperty("OnlyAllowMembersViewMembership")]
            public bool OnlyAllowMembersViewMembership
            {
                get { return onlyAllowMembersViewMembership; }
                set { onlyAllowMembersViewMembership = value; }
            }

            [JsonProperty("OwnerTitle")]
            public string OwnerTitle
            {
                get { return ownerTitle; }
                set { ownerTitle = value; }
            }

            [JsonProperty("RequestToJoinLeaveEmailSetting")]
            public object RequestToJoinLeaveEmailSetting
            {
                get { return requestToJoinLeaveEmailSetting; }
                set { requestToJoinLeaveEmailSetting = value; }
            }
        }

        public class Users
        {
            private Deferred2 deferred;

            [JsonProperty("__deferred")]
            public Deferred2 Deferred
            {
                get { return deferred; }
                set { deferred = value; }
            }
        }
    }
}
