// Stand-in for the SharePoint object model: the site and web, over the site held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Host;

namespace Microsoft.SharePoint
{
	public class SPException : Exception
	{
		public SPException(string message) : base(message)
		{
		}
	}

	public class SPSite
	{
		internal SiteFile Store;
		internal SPUser User;
		internal string Url;

		/// <summary>
		/// The site as seen by a signed-in user, at the address the request came to.
		/// </summary>
		public SPSite(SiteFile store, SPUser user, string url)
		{
			Store = store;
			User = user;
			Url = url;
		}

		public Guid ID { get { return Store.SiteId; } }

		public SPWeb OpenWeb()
		{
			return new SPWeb(this);
		}
	}

	public class SPWeb : IDisposable
	{
		private SPSite site;

		internal SPWeb(SPSite site)
		{
			this.site = site;
		}

		internal SiteFile Store { get { return site.Store; } }

		public Guid ID { get { return Store.WebId; } }
		public string Title { get { return Store.Title; } }
		public string Url { get { return site.Url; } }
		public SPSite Site { get { return site; } }
		public SPUser CurrentUser { get { return site.User; } }
		public bool AllowUnsafeUpdates;

		public SPListCollection Lists { get { return new SPListCollection(this); } }
		public SPUserCollection Users { get { return new SPUserCollection(Store.Users); } }
		public SPRoleCollection Roles { get { return new SPRoleCollection(Store); } }
		public SPAlertCollection Alerts { get { return new SPAlertCollection(Store, null); } }
		public SPFolderCollection Folders { get { return new SPFolderCollection(this, ""); } }

		public SPFolder GetFolder(string url)
		{
			return new SPFolder(this, url.Trim('/'));
		}

		public SPFile GetFile(string url)
		{
			url = url.Trim('/');
			return new SPFile(this, Store.FindFile(url), url);
		}

		public void Close()
		{
		}

		/// <summary>
		/// Close and Dispose do nothing in this stub, whereas SharePoint's SPWeb releases the
		/// resources it holds.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class SPListCollection : IEnumerable
	{
		private SPWeb web;

		internal SPListCollection(SPWeb web)
		{
			this.web = web;
		}

		public SPList this[string title]
		{
			get
			{
				SPList list = web.Store.Lists.Find(l => l.Title == title);
				if (list == null)
					throw new ArgumentException("List '" + title + "' does not exist.");
				return list.In(web);
			}
		}

		public SPList this[Guid id]
		{
			get
			{
				SPList list = web.Store.Lists.Find(l => l.ID == id);
				if (list == null)
					throw new SPException("List " + id + " does not exist.");
				return list.In(web);
			}
		}

		/// <summary>
		/// The description argument is ignored in this stub, unlike SharePoint, which keeps it as
		/// the new list's description.
		/// </summary>
		public Guid Add(string title, string description, SPListTemplateType template)
		{
			return web.Store.AddList(title, template).ID;
		}

		public IEnumerator GetEnumerator()
		{
			List<SPList> lists = new List<SPList>();
			foreach (SPList list in web.Store.Lists)
				lists.Add(list.In(web));
			return lists.GetEnumerator();
		}
	}
}
