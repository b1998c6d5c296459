// Stand-in for the SharePoint host: the site as the host keeps it (users, groups, lists, folders,
// files, alerts), held in memory and loaded from a plain XML site file. The content database
// stand-in in stubs/ContentDb reads the same file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

[assembly: InternalsVisibleTo("ContentDb")]
[assembly: InternalsVisibleTo("PREPTests")]

namespace Microsoft.SharePoint.Host
{
	public class GroupData
	{
		public int ID;
		public string Title;
		public string Description;
		public List<SPUser> Members = new List<SPUser>();
	}

	public class SiteFile
	{
		public Guid SiteId;
		public Guid WebId;
		public string Title;
		public List<SPUser> Users = new List<SPUser>();
		public List<GroupData> Groups = new List<GroupData>();
		internal List<SPList> Lists = new List<SPList>();
		internal List<string> Folders = new List<string>();
		internal List<SPFile.Data> Files = new List<SPFile.Data>();
		internal List<SPAlert> Alerts = new List<SPAlert>();

		private static SiteFile current;

		/// <summary>
		/// The site the host serves: the file named by the setting SharePoint.SiteFile, relative
		/// to the application folder, unless a site was set here.
		/// </summary>
		public static SiteFile Current
		{
			get
			{
				if (current == null)
					current = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SharePoint.SiteFile"]));
				return current;
			}
			set { current = value; }
		}

		public static SiteFile Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			XmlElement root = doc.DocumentElement;
			SiteFile site = new SiteFile();
			site.SiteId = new Guid(root.GetAttribute("ID"));
			site.WebId = new Guid(root.GetAttribute("WebID"));
			site.Title = root.GetAttribute("Title");

			foreach (XmlElement u in root.SelectNodes("User"))
				site.Users.Add(new SPUser(site, u.GetAttribute("Login"), u.GetAttribute("Name"), u.GetAttribute("Email"), u.GetAttribute("Notes"), u.GetAttribute("Admin") == "true"));

			foreach (XmlElement g in root.SelectNodes("Group"))
			{
				GroupData group = new GroupData();
				group.ID = int.Parse(g.GetAttribute("ID"));
				group.Title = g.GetAttribute("Title");
				group.Description = g.GetAttribute("Description");
				foreach (XmlElement m in g.SelectNodes("Member"))
					group.Members.Add(site.FindUser(m.GetAttribute("Login")));
				site.Groups.Add(group);
			}

			foreach (XmlElement l in root.SelectNodes("List"))
			{
				SPList list = site.AddList(l.GetAttribute("Title"), (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), l.GetAttribute("Template")));
				foreach (XmlElement f in l.SelectNodes("Field"))
					list.Fields.Add(f.GetAttribute("Name"), f.GetAttribute("DisplayName"));
				if (l.HasAttribute("Url"))
				{
					list.RootFolder = l.GetAttribute("Url");
					site.Folders.Add(list.RootFolder);
				}
				XmlElement sink = (XmlElement)l.SelectSingleNode("EventSink");
				if (sink != null)
				{
					list.SinkAssembly = sink.GetAttribute("Assembly");
					list.SinkClass = sink.GetAttribute("Class");
					list.SinkData = sink.GetAttribute("Data");
				}
			}
			return site;
		}

		internal SPList AddList(string title, SPListTemplateType template)
		{
			SPList list = new SPList(this, title);
			switch (template)
			{
				// Only six fields here, fewer than the SharePoint task template, which also has
				// Priority and Description, among others.
				case SPListTemplateType.Tasks:
					foreach (string name in new string[] { "Title", "Assigned To", "Status", "Start Date", "Due Date", "% Complete" })
						list.Fields.Add(name, null);
					break;
				case SPListTemplateType.Events:
					list.Fields.Add("Title", null);
					list.Fields.Add("Description", null);
					list.Fields.Add("EventDate", "Begin");
					break;
				default:
					list.Fields.Add("Title", null);
					break;
			}
			foreach (SPField field in list.Fields.All)
				list.DefaultView.ViewFields.Names.Add(field.InternalName);
			Lists.Add(list);
			return list;
		}

		public SPUser FindUser(string login)
		{
			foreach (SPUser user in Users)
				if (string.Equals(user.LoginName, login, StringComparison.OrdinalIgnoreCase))
					return user;
			return null;
		}

		internal bool HasFolder(string url)
		{
			return Folders.Exists(f => string.Equals(f, url, StringComparison.OrdinalIgnoreCase));
		}

		internal void AddFolder(string url)
		{
			int slash = url.LastIndexOf('/');
			if (slash > 0)
				AddFolder(url.Substring(0, slash));
			if (!HasFolder(url))
				Folders.Add(url);
		}

		internal SPFile.Data FindFile(string url)
		{
			return Files.Find(f => string.Equals(f.Url, url, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The document library whose root folder starts the URL, or null.
		/// </summary>
		internal SPList LibraryOf(string url)
		{
			return Lists.Find(l => l.RootFolder != null && url.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase));
		}
	}
}
