// Stand-in for the SharePoint object model: folders and files of the document libraries, addressed
// by web-relative URL, each save of a file kept as a version.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Host;

namespace Microsoft.SharePoint
{
	public class SPFolder
	{
		private SPWeb web;

		internal SPFolder(SPWeb web, string url)
		{
			this.web = web;
			Url = url;
		}

		public string Url { get; private set; }
		public string ServerRelativeUrl { get { return "/" + Url; } }
		public bool Exists { get { return web.Store.HasFolder(Url); } }
		public SPWeb ParentWeb { get { return web; } }
		public SPFolderCollection SubFolders { get { return new SPFolderCollection(web, Url); } }

		public SPFolder ParentFolder
		{
			get { return new SPFolder(web, Url.LastIndexOf('/') < 0 ? "" : Url.Substring(0, Url.LastIndexOf('/'))); }
		}

		public SPFileCollection Files
		{
			get
			{
				List<SPFile> files = new List<SPFile>();
				foreach (SPFile.Data data in web.Store.Files)
					if (string.Equals(data.Folder, Url, StringComparison.OrdinalIgnoreCase))
						files.Add(new SPFile(web, data, data.Url));
				return new SPFileCollection(files);
			}
		}
	}

	public class SPFolderCollection
	{
		private SPWeb web;
		private string parentUrl;

		internal SPFolderCollection(SPWeb web, string parentUrl)
		{
			this.web = web;
			this.parentUrl = parentUrl;
		}

		private string UrlOf(string name)
		{
			return parentUrl == "" ? name : parentUrl + "/" + name;
		}

		/// <summary>
		/// A sub folder, by its name or its web-relative URL.
		/// </summary>
		public SPFolder this[string url]
		{
			get
			{
				foreach (string candidate in new string[] { UrlOf(url), url })
					if (web.Store.HasFolder(candidate))
						return new SPFolder(web, candidate);
				throw new ArgumentException("Folder '" + url + "' does not exist.");
			}
		}

		public SPFolder Add(string name)
		{
			web.Store.AddFolder(UrlOf(name));
			return new SPFolder(web, UrlOf(name));
		}
	}

	public class SPFileCollection : IEnumerable
	{
		private List<SPFile> files;

		internal SPFileCollection(List<SPFile> files)
		{
			this.files = files;
		}

		/// <summary>
		/// A file of the folder, by its name or its web-relative URL.
		/// </summary>
		public SPFile this[string nameOrUrl]
		{
			get
			{
				foreach (SPFile file in files)
					if (string.Equals(file.Name, nameOrUrl, StringComparison.OrdinalIgnoreCase) || string.Equals(file.Url, nameOrUrl.Trim('/'), StringComparison.OrdinalIgnoreCase))
						return file;
				throw new ArgumentException("File '" + nameOrUrl + "' does not exist.");
			}
		}

		public IEnumerator GetEnumerator()
		{
			return files.GetEnumerator();
		}
	}

	public class SPFile
	{
		/// <summary>
		/// A stored file: its URL, its library item and every saved version, the current one last.
		/// </summary>
		internal class Data
		{
			public string Url;
			public SPListItem Item;
			public List<byte[]> Contents = new List<byte[]>();
			public List<SPUser> SavedBy = new List<SPUser>();

			public string Folder { get { return Url.Substring(0, Url.LastIndexOf('/')); } }

			public void Save(byte[] content, SPUser user)
			{
				Contents.Add(content);
				SavedBy.Add(user);
			}
		}

		private SPWeb web;
		internal Data Stored;

		internal SPFile(SPWeb web, Data stored, string url)
		{
			this.web = web;
			Stored = stored;
			Url = url;
		}

		public string Url { get; private set; }
		public string Name { get { return Url.Substring(Url.LastIndexOf('/') + 1); } }
		public bool Exists { get { return Stored != null; } }
		public SPListItem Item { get { return Stored.Item; } }
		public SPFolder ParentFolder { get { return new SPFolder(web, Stored.Folder); } }
		public SPUser Author { get { return Stored.SavedBy[0]; } }
		public SPUser ModifiedBy { get { return Stored.SavedBy[Stored.SavedBy.Count - 1]; } }
		public SPFileVersionCollection Versions { get { return new SPFileVersionCollection(this); } }

		internal SPUser CurrentUser { get { return web.CurrentUser; } }

		internal byte[] OpenBinary()
		{
			return Stored.Contents[Stored.Contents.Count - 1];
		}

		/// <summary>
		/// Saves the file as a new file at the given web-relative URL, with the same field values.
		/// </summary>
		public void CopyTo(string url)
		{
			SPFile copy = SiteHost.SaveFile(web, url, OpenBinary());
			foreach (SPField field in Item.ParentList.Fields.All)
				copy.Item[field.InternalName] = Item[field.InternalName];
			copy.Item.Update();
		}
	}

	public class SPFileVersionCollection
	{
		private SPFile file;

		internal SPFileVersionCollection(SPFile file)
		{
			this.file = file;
		}

		public int Count { get { return file.Stored.Contents.Count; } }

		/// <summary>
		/// Makes version i current again, as a new save by the current user.
		/// </summary>
		public void Restore(int index)
		{
			file.Stored.Save(file.Stored.Contents[index], file.CurrentUser);
		}
	}
}
