/*
 * Describes a persisted record of one internal mail message (subject, addresses, date), filed
 * under a user id. Each instance opens its own data access object lazily, the first time it is
 * needed, and uses it for every later load, save, existence check and delete. The attributes on
 * the properties describe the stored columns to that access layer.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core.MaaS.Database
{
    public class MaasInternalMail : IPersistable
    {
        private readonly Configuration _config;
        /// <summary>
        /// Created by CheckDatabaseInit on first use and never replaced, so it stays bound to
        /// whatever UserId was set at that moment.
        /// </summary>
        private IDbAccess _db;
        private string _userid;
        private string _id;
        private string _subject;
        private string _toAddresses;
        private string _fromAddress;
        private DateTime _emailDate;

        /// <summary>
        /// UserId must be assigned before CheckDatabaseInit runs, because the factory reads UserId
        /// when it creates the data access object.
        /// </summary>
        public MaasInternalMail(Configuration configuration, string userId)
        {
            UserId = userId;
            _config = configuration;
            CheckDatabaseInit();
            return;
        }
        #region Properties
        [CreateIndex(true)]
        public string UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }
        [PrimaryKey(true, false, false)]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        [LongText(true)]
        [AllowNull(true)]
        public string ToAddresses
        {
            get { return _toAddresses; }
            set { _toAddresses = value; }
        }
        [AllowNull(true)]
        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }
        public DateTime EmailDate
        {
            get { return _emailDate; }
            set { _emailDate = value; }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Deletes the record with the given id, which need not be this instance's own Id.
        /// </summary>
        public void Delete(string id)
        {
            CheckDatabaseInit();
            _db.Delete(id);
            return;
        }
        public bool Exists()
        {
            CheckDatabaseInit();
            return _db.Exists(this);
        }
        public bool Load(string id)
        {
            CheckDatabaseInit();
            return _db.Load(this, id);
        }
        public bool Save()
        {
            CheckDatabaseInit();
            return _db.Save(this);
        }
        /// <summary>
        /// The allowUpdate argument is not read; the call behaves exactly like Save().
        /// </summary>
        public bool Save(bool allowUpdate)
        {
            return Save();
        }
        /// <summary>
        /// Called at the start of every operation, so the access object is created at most once per
        /// instance. If UserId changes later, the access object still uses the old value.
        /// </summary>
        private void CheckDatabaseInit()
        {
            if (_db == null)
            {
                _db = DbAccessFactory.Create(_config, GetType(), UserId, false, false, false);
            }
        }
        #endregion Methods
    }
}
