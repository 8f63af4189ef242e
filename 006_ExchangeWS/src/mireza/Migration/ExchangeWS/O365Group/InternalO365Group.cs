/*
 * Extends Core.InternalSystemGroup with group-specific state: a Guid, visibility, mail options, a
 * SharePoint URL and links to a Team and a Core.SharePointDocumentLibrary. It has no JSON
 * attributes and no logic; every member is a plain get/set over a private field.
 */
using System;

namespace mireza.Migration.Core  // the newer callers (029, 025) find it with Core's other O365 group classes
{
    public class InternalO365Group : Core.InternalSystemGroup
    {
        /// <summary>
        /// Guid.Empty until a caller assigns it.
        /// </summary>
        private Guid _groupId;
        private string _visibility;
        private bool _allowExternalSenders;
        private bool _autoSubscribeNewMembers;
        private string _sharePointUrl;
        /// <summary>
        /// The only field with an initializer: CreateAsTeam reads true on every new instance until
        /// a caller sets it to false.
        /// </summary>
        private bool _createAsTeam = true;
        /// <summary>
        /// This and _sharePointDocumentLibrary stay null until assigned; nothing here creates them.
        /// </summary>
        private Team _team;
        private Core.SharePointDocumentLibrary _sharePointDocumentLibrary;

        public Guid GroupId
        {
            get => _groupId;
            set => _groupId = value;
        }

        public string Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        public bool AllowExternalSenders
        {
            get => _allowExternalSenders;
            set => _allowExternalSenders = value;
        }

        public bool AutoSubscribeNewMembers
        {
            get => _autoSubscribeNewMembers;
            set => _autoSubscribeNewMembers = value;
        }

        public string SharePointUrl
        {
            get => _sharePointUrl;
            set => _sharePointUrl = value;
        }

        public bool CreateAsTeam
        {
            get => _createAsTeam;
            set => _createAsTeam = value;
        }

        public Team Team
        {
            get => _team;
            set => _team = value;
        }

        public Core.SharePointDocumentLibrary SharePointDocumentLibrary
        {
            get => _sharePointDocumentLibrary;
            set => _sharePointDocumentLibrary = value;
        }
    }
}
