// Stand-in for the SharePoint host's own library pages: saving a file as the signed-in user,
// deleting one, and firing the list events at the event sink registered on the library.
using System;
using System.Reflection;

namespace Microsoft.SharePoint.Host
{
	public class SiteHost
	{
		/// <summary>
		/// Saves a file at a web-relative URL of a document library as the web's current user;
		/// a file that exists gets a new version. Fires nothing.
		/// </summary>
		public static SPFile SaveFile(SPWeb web, string url, byte[] content)
		{
			url = url.Trim('/');
			SPFile.Data data = web.Store.FindFile(url);
			if (data == null)
			{
				SPList library = web.Store.LibraryOf(url);
				if (library == null)
					throw new SPException("No document library holds " + url);
				data = new SPFile.Data();
				data.Url = url;
				data.Item = new SPListItem(library.In(web));
				data.Item.Update();
				web.Store.AddFolder(data.Folder);
				web.Store.Files.Add(data);
			}
			data.Save(content, web.CurrentUser);
			return new SPFile(web, data, url);
		}

		/// <summary>
		/// The upload page: saves the file and fires Insert for a new file, Update for one saved over.
		/// </summary>
		public static SPFile Upload(SPWeb web, string url, byte[] content)
		{
			bool isNew = web.Store.FindFile(url.Trim('/')) == null;
			SPFile file = SaveFile(web, url, content);
			Fire(web, isNew ? SPListEventType.Insert : SPListEventType.Update, file.Url);
			return file;
		}

		/// <summary>
		/// Deleting a file from the library: removes the file and its item and fires Delete.
		/// </summary>
		public static void Delete(SPWeb web, string url)
		{
			SPFile.Data data = web.Store.FindFile(url.Trim('/'));
			if (data == null)
				throw new SPException("File " + url + " does not exist.");
			web.Store.Files.Remove(data);
			data.Item.ParentList.Remove(data.Item);
			Fire(web, SPListEventType.Delete, data.Url);
		}

		private static void Fire(SPWeb web, SPListEventType type, string url)
		{
			SPList library = web.Store.LibraryOf(url);
			if (library.SinkClass == null)
				return;

			SPListEvent listEvent = new SPListEvent();
			listEvent.Type = type;
			listEvent.Site = web.Site;
			listEvent.ListID = library.ID;
			listEvent.Title = library.Title;
			listEvent.WebUrl = web.Url;
			listEvent.UrlAfter = type == SPListEventType.Delete ? "" : url;
			listEvent.UrlBefore = type == SPListEventType.Insert ? "" : url;
			listEvent.SinkData = library.SinkData;
			listEvent.UserLoginName = web.CurrentUser.LoginName;
			listEvent.UserDisplayName = web.CurrentUser.Name;

			IListEventSink sink = (IListEventSink)Assembly.Load(library.SinkAssembly).CreateInstance(library.SinkClass);
			sink.OnEvent(listEvent);
		}
	}
}
