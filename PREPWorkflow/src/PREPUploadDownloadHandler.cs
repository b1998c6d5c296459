using System;
using System.Text;
using System.Collections;
using System.Configuration;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace PREPWorkflow
{
	/// <summary>
	/// Custom URL handler for file uploads and downloads
	///	Assumes that this code runs inside a web application, at the top web level.
	/// This is a log-in only portal, so very few users have rights to the PREP Documents library.
	/// No rights - not much to view.
	///</summary>
	public class PREPUploadDownloadHandler : IHttpHandler 
	{
		public PREPUploadDownloadHandler() 
		{
			// IsReusable returns this, so one instance may serve many requests. For that reason
			// all per-request state stays in locals.
			reuseHandler = true;
		}


		public void ProcessRequest(HttpContext context) 
		{
			string fileName		 = "";
			string ideasAuthor	 = "";
			string assignmentName= "";
			string prepAction    = "";

			try 
			{
				// Any missing query parameter is left as "".
				if (context.Request["fileName"] != null)
					fileName = context.Request["fileName"];
				if (context.Request["assignmentName"] != null)
					assignmentName = context.Request["assignmentName"];
				if (context.Request["ideasAuthorName"] != null)
					ideasAuthor = context.Request["ideasAuthorName"];
				if (context.Request["prepAction"] != null)
					prepAction = context.Request["prepAction"];

				SPWeb web = SPControl.GetContextWeb(context);
				// This allows folder creation and task updates on a GET request.
				web.AllowUnsafeUpdates = true;

				// The assignment must name an existing role, and ideasAuthor must be a member of
				// it, before the URL values are used in any path.
				PREPRole role = new PREPRole(web, assignmentName);

				// Possible malicious URL
				if (!role.Exists)
					throw new Exception("Assignment name not valid. assignmentName=" + assignmentName);

				// Possible malicious URL
				bool valid_user = false;
				foreach (SPUserInfo user in role.Users)
				{
					if (ideasAuthor == Utilities.GetLoginName(user.LoginName))
					{
						valid_user = true;
						break;
					}
				}

				if (!valid_user)
					throw new Exception("ideasAuthor on URL not authorized for this assignment. ideasAuthor=" 
						+ ideasAuthor);

				// Spaces are removed to get the folder name. For example, "PREP Documents" becomes
				// "PREPDocuments".
				string prepDocLibraryName = ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"].Replace(" ", "");	 // can't handle spaces in URL anyway
				SPFolder docLibFolder = web.Folders[prepDocLibraryName];
				SPFileCollection files = docLibFolder.Files;
				SPFolderCollection subFolders = docLibFolder.SubFolders;

				string path = "";
				string fullUserLoginName = Utilities.GetLoginName(context.User.Identity.Name);
				
				switch (prepAction)
				{
					case "checkout":	// download review document
						// Mark review task in progress
						ArrayList taskList = PREPTask.PREPTask_Collection(web.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]]);
						PREPTask task = PREPTask.GetReviewTask (taskList, assignmentName, ideasAuthor, fullUserLoginName);
						if (task.Exists)
						{
							task.SPListItemObject["Status"] = PREPFields.InProgress;
							task.SPListItemObject.Update();
						}

						SPFolder folder = web.GetFolder(prepDocLibraryName + "/" + ideasAuthor + "/" + assignmentName);
						if (folder.Exists)
						{
							// Make sure the file is there
							if (folder.Files[fileName].Exists)
							{
								// Build the User Doc URL
								path = web.Url + "/" + folder.Files[fileName].Url;

								// Send the user to the file
								context.Response.Redirect(path);
							}
						}

						break;

					case "upload":		// Upload Ideas document
						// create review folder for this user; create two level if need be
						SPFolder prepFolder = web.GetFolder(prepDocLibraryName + "/" + ideasAuthor);
						// The author folder is created first because the assignment folder is
						// nested inside it.
						if (!prepFolder.Exists)
							subFolders.Add(ideasAuthor);

						// Create assigment folder
						SPFolder assignmentFolder = web.GetFolder(prepDocLibraryName + "/" + ideasAuthor + "/" + assignmentName);
						if (!assignmentFolder.Exists)
							prepFolder.SubFolders.Add(assignmentName);

						// Build the URL to pass to NewLink.aspx
						SPList l = web.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"]];
						SPView l_view = l.DefaultView;
						// The "B" format wraps the GUID in braces, and it is then upper-cased.
						string v_param = l_view.ID.ToString("B").ToUpper(); // has to be between {}; '{4325A1FA-9368-4DD8-87F3-307C46B17CE4}'

						StringBuilder uploadURLBuilder = new StringBuilder();
						uploadURLBuilder.Append(web.Url + "/");
						uploadURLBuilder.Append(prepDocLibraryName);
						uploadURLBuilder.Append("/Forms/Upload.aspx");
						uploadURLBuilder.Append("?RootFolder=");
						uploadURLBuilder.Append(context.Server.UrlEncode(assignmentFolder.ServerRelativeUrl));
						uploadURLBuilder.Append("&Source=");
						// Source is itself a URL with its own query. Its values are encoded twice,
						// once to survive inside Source and once more for the page that Source
						// later opens.
						uploadURLBuilder.Append(SPEncode.UrlEncode(web.Url + "/" + prepFolder.ParentFolder.Url + "/Forms/AllItems.aspx"));
						uploadURLBuilder.Append(SPEncode.UrlEncode("?RootFolder=")); // 1.
						uploadURLBuilder.Append(context.Server.UrlEncode(context.Server.UrlEncode(assignmentFolder.ServerRelativeUrl))); // 1.
						uploadURLBuilder.Append(SPEncode.UrlEncode("&View=")); // 2.
						uploadURLBuilder.Append(context.Server.UrlEncode(SPEncode.UrlEncode(v_param))); // 2.
						path = uploadURLBuilder.ToString();

						// Send the user to the upload form
						context.Response.Redirect(path);
						break;

					case "download":		// download Ideas document
						SPFolder f = web.GetFolder(prepDocLibraryName + "/" + ideasAuthor + "/" + assignmentName);
						if (f.Exists)
						{
							// Make sure the file is there
							if (f.Files[fileName].Exists)
							{
								// Build the User Doc URL
								path = web.Url + "/" + f.Files[fileName].Url;

								// Send the user to the file
								context.Response.Redirect(path);
							}
						}

						break;

					default:
						throw new Exception("Incorrect action. action=" + prepAction);
				}

			}

			catch (Exception ex)
			{
				// The thread abort raised by Redirect is not logged as an error.
				if (ex.Message != "Thread was being aborted.")
				{
					SPWeb web = SPControl.GetContextWeb(context);
					try
					{
						Utilities.LogError(web, "Error in PREPUploadDownloadHandler. " + Environment.NewLine +
							"URL: " + context.Request.Url.AbsoluteUri + Environment.NewLine +
							"QueryString: " + context.Request.QueryString + Environment.NewLine, ex);
					}
					catch 
					{
						Utilities.LogError("Error in PREPUploadDownloadHandler. ", ex);
					}
					// After any real error, the user is sent to the site root.
					context.Response.Redirect(web.Url);
				}
			}
		}

		public bool IsReusable 
		{
			get {return reuseHandler;}
		}

		private bool reuseHandler;
	}
}
