/*
 * Plain data holder with ten settable members, nine strings and one string list. It has no
 * persistence base and no logic, and every property is virtual.
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;

    public class InternalEntryPoint
    {
        private string _accessCode;

        /// <summary>
        /// Not initialized, so EntryPointFeatures is null until assigned; code that iterates it
        /// must check for null first.
        /// </summary>
        private IList<string> _entryPointFeatures;

        private string _entryPointType;

        private string _label;

        private string _meetingCode;

        private string _passcode;

        private string _password;

        private string _pin;

        private string _regionCode;

        private string _uri;

        /// <summary>
        /// Unlike the InternalBase-derived types alongside it, this class inherits no Id, Save or
        /// Load.
        /// </summary>
        public InternalEntryPoint() { }

        /// <summary>
        ///  The access code required to access an entry point.
        /// </summary>
        public virtual string AccessCode
        {
            get { return _accessCode; }
            set { _accessCode = value; }
        }

        public virtual IList<string> EntryPointFeatures
        {
            get { return _entryPointFeatures; }
            set { _entryPointFeatures = value; }
        }

        public virtual string EntryPointType
        {
            get { return _entryPointType; }
            set { _entryPointType = value; }
        }

        public virtual string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public virtual string MeetingCode
        {
            get { return _meetingCode; }
            set { _meetingCode = value; }
        }

        public virtual string Passcode
        {
            get { return _passcode; }
            set { _passcode = value; }
        }

        public virtual string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public virtual string Pin
        {
            get { return _pin; }
            set { _pin = value; }
        }

        public virtual string RegionCode
        {
            get { return _regionCode; }
            set { _regionCode = value; }
        }

        public virtual string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }
    }
}
