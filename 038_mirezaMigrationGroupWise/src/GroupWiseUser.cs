using System;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.GroupWise
{
	/// <summary>
	/// Class for storing user information from GroupWise
	/// </summary>
	public class GroupWiseUser : IComparable
	{
		/// <summary>
		/// Given name (first name) of user
		/// </summary>
		public string GivenName { get; set; }

		/// <summary>
		/// Family name (last name) of user
		/// </summary>
		public string FamilyName { get; set; }

		/// <summary>
		/// Username of user
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// GroupWise object reference of user, used where can't identify user by username such as user with periods, for IteratorEX etc...
		/// </summary>
		public string ObjectRef { get; set; }

		/// <summary>
		/// Object type, User, Resource etc...
		/// </summary>
		public UserType ObjectType { get; set; }

		/// <summary>
		/// Compares UserName to UserName of object passed
		/// </summary>
		/// <param name="obj">The object to compare against</param>
		/// <returns>Top UserName sorting to the top</returns>
		public int CompareTo(object obj)
		{
			if (obj is GroupWiseUser)
			{
				// Throws NullReferenceException if this user's UserName is null; a null argument
				// throws ArgumentException.
				return this.UserName.CompareTo((obj as GroupWiseUser).UserName);
			}
			else
			{
				throw new ArgumentException("obj is not a GroupWiseUser object");
			}
		}

		/// <summary>
		/// Converts GroupWiseUser object to UserConfiguration object
		/// </summary>
		/// <param name="configuration">Configuration object</param>
		/// <param name="user">GroupWiseUser object to convert</param>
		/// <returns>UserConfiguration object</returns>
		public static UserConfiguration ToUserConfiguration(Configuration configuration, GroupWiseUser user)
		{
			var userConfiguration = new UserConfiguration(configuration);

			userConfiguration.ObjectType = user.ObjectType;
			userConfiguration.ExportObjectType = user.ObjectType;
			// Spaces are removed from the import name only; the export name keeps the original
			// user name.
			userConfiguration.ImportName = user.UserName.Replace(" " , "");//space messes up file path and can never match username in use...
			userConfiguration.ExportName = user.UserName;
			userConfiguration.FamilyName = user.FamilyName;
			userConfiguration.GivenName = user.GivenName;
			userConfiguration.ObjectRef = user.ObjectRef;

			// Only ordinary users get a generated 10-character password; resources and delegates
			// get an empty one.
			if (userConfiguration.ObjectType == UserType.User)
			{
				userConfiguration.Password = PasswordGenerator.Generate(10);
			}
			else
			{
				userConfiguration.Password = string.Empty;
			}
		
			// Resources migrate calendar only; resource delegates are not processed at all. Other
			// types keep the defaults of UserConfiguration.
			if (userConfiguration.ObjectType == UserType.User)
			{
				userConfiguration.ProcessCalendar = true;
				userConfiguration.ProcessContacts = true;
				userConfiguration.ProcessMail = true;
			}
			else if (userConfiguration.ObjectType == UserType.Resource)
			{
				userConfiguration.ProcessCalendar = true;
				userConfiguration.ProcessContacts = false;
				userConfiguration.ProcessMail = false;
			}
			else if (userConfiguration.ObjectType == UserType.ResourceDelegate)
			{
				// ProcessUser is only set for delegates, so every other type keeps its default.
				userConfiguration.ProcessUser = false;
				userConfiguration.ProcessCalendar = false;
				userConfiguration.ProcessContacts = false;
				userConfiguration.ProcessMail = false;
			}

			return userConfiguration;
		}

	}

   
}
