/*
 * Holds two Google export settings, a chat-migration flag and a chat label, each behind a property
 * tagged with a ConfigurationMap key starting "GoogleExport", storing values unchecked.
 */
using PoweredBy.Domain.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class GoogleExportAdvanced
    {
        #region Config

        #region Memory Fields
        private bool _migrateChats = false;

        /// <summary>
        /// Has no initializer, so ChatsLabel returns null until set. MigrateChats neither needs nor
        /// fills it.
        /// </summary>
        private string _chatsLabel;
        #endregion

        #region Properties
        [ConfigurationMap("GoogleExportMigrateChats")]
        public bool MigrateChats
        {
            get
            {
                return _migrateChats;
            }

            set
            {
                _migrateChats = value;
            }
        }

        [ConfigurationMap("GoogleExportChatsLabel")]
        public string ChatsLabel
        {
            get
            {
                return _chatsLabel;
            }

            set
            {
                _chatsLabel = value;
            }
        }
        #endregion

        #endregion Config
    }
}
