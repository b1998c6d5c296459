// Stand-in for the SharePoint host's front door: sign-in by HTTP basic authentication for the
// users in the site file, and the document library's own pages: the upload form
// (<library>/Forms/Upload.aspx?RootFolder=...), GET of a file's URL and DELETE of it.
using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Host
{
	public class HostModule : IHttpModule
	{
		public void Init(HttpApplication application)
		{
			application.AuthenticateRequest += new EventHandler(SignIn);
			application.PostAuthenticateRequest += new EventHandler(ServeLibrary);
		}

		public void Dispose()
		{
		}

		private static void SignIn(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication)sender).Context;
			string header = context.Request.Headers["Authorization"];
			string login = null;
			if (header != null && header.StartsWith("Basic "))
			{
				string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
				// Only the login before the colon is used and the password is never compared,
				// unlike SharePoint's sign-in, which refuses a wrong password.
				login = pair.Substring(0, pair.IndexOf(':'));
			}
			SPUser user = login == null ? null : SiteFile.Current.FindUser(login);
			if (user == null)
			{
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"" + SiteFile.Current.Title + "\"");
				context.Response.Write("Sign in as one of the site's users, DOMAIN\\login.");
				((HttpApplication)sender).CompleteRequest();
				return;
			}
			context.User = new GenericPrincipal(new GenericIdentity(user.LoginName, "Basic"), new string[0]);
		}

		private static void ServeLibrary(object sender, EventArgs e)
		{
			HttpContext context = ((HttpApplication)sender).Context;
			string url = context.Request.AppRelativeCurrentExecutionFilePath.TrimStart('~', '/');
			SPList library = SiteFile.Current.LibraryOf(url);
			if (context.User == null || library == null || File.Exists(context.Request.PhysicalPath))
				return;

			SPWeb web = SPControl.GetContextWeb(context);
			if (url.Equals(library.RootFolder + "/Forms/Upload.aspx", StringComparison.OrdinalIgnoreCase))
				Upload(context, web);
			else if (context.Request.HttpMethod == "DELETE")
				SiteHost.Delete(web, url);
			else
			{
				SPFile file = web.GetFile(url);
				if (!file.Exists)
					context.Response.StatusCode = 404;
				else
				{
					// Every file is sent as application/octet-stream with an attachment header,
					// whereas SharePoint serves a document with its own content type.
					context.Response.ContentType = "application/octet-stream";
					context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + file.Name + "\"");
					context.Response.BinaryWrite(file.OpenBinary());
				}
			}
			((HttpApplication)sender).CompleteRequest();
		}

		/// <summary>
		/// GET shows the form; POST saves the chosen file in RootFolder as the signed-in user and
		/// goes back to the site.
		/// </summary>
		private static void Upload(HttpContext context, SPWeb web)
		{
			string folder = context.Request.QueryString["RootFolder"];
			if (context.Request.HttpMethod == "POST" && context.Request.Files.Count > 0 && context.Request.Files[0].ContentLength > 0)
			{
				HttpPostedFile posted = context.Request.Files[0];
				byte[] content = new byte[posted.ContentLength];
				posted.InputStream.Read(content, 0, content.Length);
				SiteHost.Upload(web, folder + "/" + Path.GetFileName(posted.FileName), content);
				context.Response.Redirect(web.Url + "/", false);
				return;
			}
			context.Response.ContentType = "text/html";
			context.Response.Write("<html><body><h3>Upload a document to " + HttpUtility.HtmlEncode(folder) + "</h3>" +
				"<form method=\"post\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"file\"> " +
				"<input type=\"submit\" value=\"Upload\"></form></body></html>");
		}
	}
}
