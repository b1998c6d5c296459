using System;
using Microsoft.SharePoint;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.Data.SqlTypes;


namespace PREPWorkflow
{
	/// <summary>
	/// Summary description for PREPRole.
	/// </summary>
	public class PREPRole
	{
		private int _ID;
		private string _Name;
		private string _Description;
		private ArrayList _Users;
		private bool _Exists;

		public PREPRole()
		{

		}

		/// <summary>
		/// Reads the role and its members straight from the site database under an impersonated
		/// account. On any failure Exists stays false and Users may stay null.
		/// </summary>
		public PREPRole(SPWeb PREPWeb, string PREPRole_Key)
		{
		
			/// new PREPRole uses ADO to call sproc on web that gets a GroupID for a Site
			/// and all roles defined on that web

			// get site guid
			SqlGuid siteguid = PREPWeb.Site.ID;

			// get web guid
			SqlGuid webguid = PREPWeb.ID;

			// set flag to false in case role name is not found
			this._Exists = false;

			string userName = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Username"]);
			string domainName = ConfigurationSettings.AppSettings["PREPWorkflow.Domain"] ;
			string passWord = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Password"]);

			// impersonate a farm account for reading clear text connection
			// (to get around AD security issues for sql connections - see KB 915460)
			PREPImpersonation impUser = null;
			SqlConnection con = null;
			try
			{
				// impersonate account defined in web.config
				impUser = new PREPImpersonation(userName, domainName, passWord);
				impUser.Impersonate();

				// get the encrypted connection string from web.config (on server)
				string connectionString = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Connection"]);

				// get sql connection
				con = new SqlConnection(connectionString);

				// sproc proc_SecGetWebGroupByTitle gets a group ID for a group name on a site and web
				SqlCommand roleIdCmd = new SqlCommand("proc_SecGetWebGroupByTitle", con);
				roleIdCmd.CommandType = CommandType.StoredProcedure;
				roleIdCmd.Parameters.Add("@SiteId", siteguid);
				roleIdCmd.Parameters.Add("@WebId", webguid);
				roleIdCmd.Parameters.Add("@Title", PREPRole_Key);
				
				// open the connection, get reader
				con.Open();
				// CloseConnection makes closing the reader also close the connection, so both
				// readers below free their connections.
				SqlDataReader dr = roleIdCmd.ExecuteReader(CommandBehavior.CloseConnection);

				// no valid role record found
				if(!dr.HasRows)
				{
					dr.Close();
					this._Exists = false;
					// Impersonation must end on every path; the catch below ends it if a later
					// step throws.
					impUser.UnImpersonate();
					return;
				}

				//get id, name description
				while (dr.Read())
				{
					// If several groups share the title, the last row wins.
					if (!dr.IsDBNull(0))  this._ID = dr.GetInt32(0);
					if (!dr.IsDBNull(1))  this._Name = dr.GetString(1);
					if (!dr.IsDBNull(2))  this._Description =  dr.GetString(2);
					this._Exists = true;
				}
				dr.Close();

				//  ***  now get the members for this role 
				// get connection
				con = new SqlConnection(connectionString);

				//create command proc_SecListWebGroupMembership
				//  takes siteId, webId and groupid as params
				SqlCommand roleMemCmd = new SqlCommand("proc_SecListWebGroupMembership", con);
				roleMemCmd.CommandType = CommandType.StoredProcedure;
				roleMemCmd.Parameters.Add("@SiteId", siteguid);
				roleMemCmd.Parameters.Add("@WebId", webguid);
				roleMemCmd.Parameters.Add("@GroupId", this._ID);
				
				// open the connection, get reader
				con.Open();
				dr = roleMemCmd.ExecuteReader(CommandBehavior.CloseConnection);
				
				ArrayList users = new ArrayList();

				while (dr.Read())
				{
					SPUserInfo user = new SPUserInfo();
					// Member columns are read by position 2 to 5 from the stored procedure's
					// result; any change to its column order would break this.
					if (!dr.IsDBNull(2))  user.Name = dr.GetString(2);
					if (!dr.IsDBNull(3))  user.LoginName = dr.GetString(3);
					if (!dr.IsDBNull(4))  user.Email =  dr.GetString(4);
					if (!dr.IsDBNull(5))  user.Notes =  dr.GetString(5);
					users.Add(user);
				}
				dr.Close();

				this._Users = users;

				// end impersonation
				impUser.UnImpersonate();

			}
			catch(Exception e)
			{
				// free the open connection and end impersonation on the error path too
				if (con != null) con.Close();
				if (impUser != null) impUser.UnImpersonate();
				Utilities.LogError(PREPWeb, "Error in PREPRole(SPWeb PREPWeb, string PREPRole_Key)", e);
			}

		}
		public static void SendMailToMembers(SPWeb PREPWeb,  string roleName, string subject, string message)
		{
			PREPRole prepRole = new PREPRole(PREPWeb, roleName);
			// Users is null when the role lookup failed or found no role, and then no mail is sent.
			if (prepRole.Users == null) return;
			foreach(SPUserInfo user in prepRole.Users)
				Utilities.SendEmail(subject, message, user.Email);
		}

		#region Public Properties

		public int ID
		{
			set {_ID = value;}
			get {return _ID;}
		}

		public string Name
		{
			set {_Name = value;}
			get {return _Name;}
		}
		
		public string Description
		{
			set {_Description = value;}
			get {return _Description;}
		}
		
		public ArrayList Users
		{
			set {_Users = value;}
			get {return _Users;}
		}
		
		public bool Exists
		{
			get {return _Exists;}
		}
		#endregion
	}
}
