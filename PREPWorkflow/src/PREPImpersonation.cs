/*
 * Wraps Windows impersonation: the three-argument constructor builds an identity from credentials,
 * Impersonate switches to it, and UnImpersonate reverts. Each step logs and swallows its own
 * errors.
 */
using System.Security.Principal;


namespace PREPWorkflow
{
	/// <summary>
	/// Summary description for PREPImpersonation.
	/// </summary>
	public class PREPImpersonation
	{
		// Variables
		private WindowsIdentity id = null;
		private WindowsImpersonationContext context = null;

		/// <summary>
		/// Summary description for Constructor
		/// </summary>
		public PREPImpersonation()
		{
		}

		public PREPImpersonation(string user, string domain, string password)
		{
			try
			{
				id = BaseEventSink.CreateIdentity(user, domain, password);
			}
			catch(System.Exception e)
			{
				Utilities.LogError("Impersonation Error. ", e);
			}
		}

		public void Impersonate()
		{
			try
			{
				// If the constructor failed, id is null; the error is only logged and the caller
				// keeps its own identity.
				context = id.Impersonate();
			}
			catch(System.Exception e)
			{
				Utilities.LogError("Impersonation Error. ", e);
			}
		}

		public void UnImpersonate()
		{
			try
			{
				// Stays null unless Impersonate succeeded; that error is logged, not thrown.
				context.Undo();
			}
			catch(System.Exception e)
			{
				Utilities.LogError("Impersonation Error. ", e);
			}
		}

	}

}
