/*
 * Builds a list of named Graph connection checks. Each check is a tuple of display text, an action
 * that throws on failure, and a flag. The reader is created and the MFA conditions are worked out
 * once, when the list is built, and any setup error is kept. The returned delegates capture those
 * locals and throw only when they are invoked later. The group check is added only when a test
 * group email is set.
 */
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.O365Group;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection
{
	public class Office365MfaTestConnection
	{
		private readonly IConfigurationResolver m_configurationResolver;

		/// <summary>
		/// Throws at once if the resolver is null.
		/// </summary>
		public Office365MfaTestConnection(IConfigurationResolver configurationResolver)
		{
			ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
			this.m_configurationResolver = configurationResolver;
		}

		public List<Tuple<string, Action, bool>> GraphConnectionTests()
		{
			List<Tuple<string, Action, bool>> tests = new List<Tuple<string, Action, bool>>();
			mireza.Migration.SharePoint.Common.Interfaces.IGraphServiceReader graphServiceReader = null;
			Exception setupException = null;
			bool userTestFails = false;
			bool groupTestFails = false;
			try
			{
				// Setup runs when the list is built, not when a test runs, so a failure here is
				// stored for the delegates.
				graphServiceReader = new GraphServiceFactory().CreateServiceReader(m_configurationResolver);
				bool isMfaEnabled = graphServiceReader.IsMfaEnabled;
				bool hasAppPassword = !string.IsNullOrWhiteSpace(m_configurationResolver.AppPassword);
				bool hasTestGroup = !string.IsNullOrWhiteSpace(m_configurationResolver.TestGroupEmail);
				// The user test is marked to fail when MFA is on and there is no app password, but
				// only if the SharePoint test is set to run.
				if (isMfaEnabled && !hasAppPassword && m_configurationResolver.CheckIsSharePointTestShouldRun)
				{
					userTestFails = true;
				}
				// With MFA on, any configured test group makes the group test fail.
				if (isMfaEnabled && hasTestGroup)
				{
					groupTestFails = true;
				}
			}
			catch (Exception ex)
			{
				// Kept instead of thrown, so the list is still returned and each delegate can
				// rethrow it.
				setupException = ex;
			}
			tests.Add(Tuple.Create<string, Action, bool>(ApplicationText.Test_User_Display, delegate
			{
				if (graphServiceReader == null || userTestFails)
				{
					if (userTestFails)
					{
						throw new Exception(string.Format(ApplicationText.MFA_Tenant_With_Secret_Invalid_Description, ApplicationText.Test_SharePoint_Connection));
					}
					if (setupException != null)
					{
						// An invalid-grant error gets extra guidance added to its message; any
						// other setup error is rethrown unchanged.
						if (!(setupException is mireza.Migration.SharePoint.Common.Authentication.InvalidGrantException))
						{
							throw setupException;
						}
						throw new Exception($"{setupException.Message} {ApplicationText.Error_Invalid_Grant_User}");
					}
				}
				graphServiceReader?.TestConnection(m_configurationResolver.IsExport);
			}, false));
			if (!string.IsNullOrWhiteSpace(m_configurationResolver.TestGroupEmail))
			{
				tests.Add(Tuple.Create<string, Action, bool>(ApplicationText.Test_Group_Display, delegate
				{
					// This check never calls TestConnection. It passes whenever the reader exists
					// and the group flag is false.
					if (graphServiceReader == null || groupTestFails)
					{
						if (groupTestFails)
						{
							throw new Exception(string.Format(ApplicationText.MFA_Tenant_Invalid_For_Group_Description, ApplicationText.Test_SharePoint_Connection));
						}
						if (setupException != null)
						{
							if (!(setupException is mireza.Migration.SharePoint.Common.Authentication.InvalidGrantException))
							{
								throw setupException;
							}
							throw new Exception(setupException.Message + " " + string.Format(ApplicationText.Error_Invalid_Grant_Admin, ApplicationText.Test_Group_Connection));
						}
					}
				}, true));
			}
			return tests;
		}
	}
}
