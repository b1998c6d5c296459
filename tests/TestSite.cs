using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Host;
using PREPWorkflow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The test site: a fresh copy of the example's site file for each test, the content database
/// stand-in on the port the test settings name, and a mail catcher on 127.0.0.1:25.
/// </summary>
public static class TestSite
{
	private static readonly NameValueCollection Settings = new NameValueCollection(ConfigurationManager.AppSettings);
	public static readonly List<string> Mail = new List<string>();
	public static readonly string EventLogFolder = Path.Combine(Path.GetTempPath(), "prep-tests-eventlog");

	static TestSite()
	{
		Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
		string machineKey = Utilities.MachineKey;
		AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
		AppDomain.CurrentDomain.SetData(".appVPath", "/");
		ContentDb.ContentDbServer.Start(SiteFile.Load(SiteFilePath), 14331);
		TcpListener smtp = new TcpListener(IPAddress.Loopback, 25);
		smtp.Start();
		Thread accept = new Thread(delegate ()
		{
			while (true)
				CatchMail(smtp.AcceptTcpClient());
		});
		accept.IsBackground = true;
		accept.Start();
	}

	private static string SiteFilePath
	{
		get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"); }
	}

	private static void CatchMail(TcpClient client)
	{
		using (client)
		{
			StreamReader reader = new StreamReader(client.GetStream());
			StreamWriter writer = new StreamWriter(client.GetStream());
			writer.AutoFlush = true;
			writer.Write("220 catcher\r\n");
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string verb = line.ToUpperInvariant();
				if (verb.StartsWith("DATA"))
				{
					writer.Write("354 go on\r\n");
					string message = "";
					while ((line = reader.ReadLine()) != null && line != ".")
						message += line + "\n";
					lock (Mail)
						Mail.Add(message);
				}
				writer.Write(verb.StartsWith("QUIT") ? "221 bye\r\n" : "250 ok\r\n");
			}
		}
	}

	/// <summary>
	/// Once System.Web has started, Mono reads settings from a web configuration that an
	/// unhosted test does not have, one for each request path: the tests' settings are put there.
	/// </summary>
	private static void ApplySettings()
	{
		NameValueCollection current = ConfigurationManager.AppSettings;
		if (current.Count > 0)
			return;
		typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(current, false);
		current.Add(Settings);
	}

	/// <summary>
	/// Loads a fresh site and clears the mail and event log caught so far.
	/// </summary>
	public static void Reset()
	{
		HttpContext.Current = null;
		ApplySettings();
		SiteFile.Current = SiteFile.Load(SiteFilePath);
		lock (Mail)
			Mail.Clear();
		if (Directory.Exists(EventLogFolder))
			Directory.Delete(EventLogFolder, true);
	}

	public static SPWeb Web(string login)
	{
		return new SPSite(SiteFile.Current, SiteFile.Current.FindUser(login), "http://prep.test").OpenWeb();
	}

	/// <summary>
	/// A request to the site by a signed-in user, made the current one; its output lands in the writer.
	/// </summary>
	public static HttpContext Request(string login, string page, string query, TextWriter output)
	{
		return SignIn(login, new HttpContext(new HttpRequest("", "http://prep.test" + page, query), new HttpResponse(output)));
	}

	private static HttpContext SignIn(string login, HttpContext context)
	{
		context.User = new GenericPrincipal(new GenericIdentity(login), new string[0]);
		HttpContext.Current = context;
		ApplySettings();
		return context;
	}

	/// <summary>
	/// Renders a web part on a page of its own, as the site's page does.
	/// </summary>
	public static string Render(Control part)
	{
		if (part.Page == null)
			new TestPage().Controls.Add(part);
		StringWriter html = new StringWriter();
		part.RenderControl(new HtmlTextWriter(html));
		return html.ToString();
	}

	/// <summary>
	/// What a postback does when a link or button is clicked.
	/// </summary>
	public static void Click(Control control)
	{
		((IPostBackEventHandler)control).RaisePostBackEvent("");
	}

	/// <summary>
	/// A postback of a page holding the web part, by a signed-in user, with the posted form fields;
	/// the page runs its whole life cycle and its output is returned.
	/// </summary>
	public static string Post(string login, Control part, NameValueCollection form)
	{
		string body = "";
		foreach (string name in form)
			body += HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(form[name]) + "&";
		StringWriter output = new StringWriter();
		HttpContext context = SignIn(login, new HttpContext(new PostRequest(Encoding.UTF8.GetBytes(body), output)));
		TestPage page = new TestPage();
		page.Controls.Add(part);
		((IHttpHandler)page).ProcessRequest(context);
		return output.ToString();
	}

	private class PostRequest : SimpleWorkerRequest
	{
		private readonly byte[] body;

		public PostRequest(byte[] body, TextWriter output)
			: base("/", AppDomain.CurrentDomain.BaseDirectory, "Default.aspx", "", output)
		{
			this.body = body;
		}

		public override string GetHttpVerbName()
		{
			return "POST";
		}

		public override string GetKnownRequestHeader(int index)
		{
			if (index == HeaderContentType)
				return "application/x-www-form-urlencoded";
			return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
		}

		public override string MapPath(string path)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/'));
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return body;
		}

		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}
	}

	private class TestPage : Page
	{
		public TestPage()
		{
			EnableEventValidation = false;
		}

		public override void VerifyRenderingInServerForm(Control control)
		{
		}
	}

	public static string MailText()
	{
		lock (Mail)
			return string.Join("\n", Mail);
	}

	public static string EventLogText()
	{
		string text = "";
		if (Directory.Exists(EventLogFolder))
			foreach (string file in Directory.GetFiles(EventLogFolder, "*", SearchOption.AllDirectories))
				text += File.ReadAllText(file);
		return text;
	}
}
