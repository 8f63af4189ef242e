/*
 * Identity of a signed-in API user, holding the customer and user ids and a name.
 */
using System;
using System.Web;
using System.Security.Principal;

namespace PoweredBy.Web.ZenroVoApi
{
	public class UserIdentity : IIdentity
	{
		/// <summary>
		/// Every identity built by this constructor reports IsAuthenticated as true.
		/// AuthenticationType stays null until it is set.
		/// </summary>
		public UserIdentity(Guid customerId, Guid userId, string name)
		{
			this.CustomerId = customerId;
			this.UserId = userId;
			this.Name = name;
			this.IsAuthenticated = true;
		}

		private Guid _customerId;
		
		public Guid CustomerId
		{
			get
			{
				return this._customerId;
			}
			set
			{
				this._customerId = value;
			}
		}

		private Guid _userId;
		
		public Guid UserId
		{
			get
			{
				return this._userId;
			}
			set
			{
				this._userId = value;
			}
		}

		private string _name;
		
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}
		
		private string _authenticationType;
		
		public string AuthenticationType
		{
			get
			{
				return this._authenticationType;
			}
			set
			{
				this._authenticationType = value;
			}
		}

		private bool _isAuthenticated;
		
		/// <summary>
		/// The setter is public, so code holding the identity can mark it unauthenticated after
		/// construction.
		/// </summary>
		public bool IsAuthenticated
		{
			get
			{
				return this._isAuthenticated;
			}
			set
			{
				this._isAuthenticated = value;
			}
		}
	}
}
