// Stand-in for the SharePoint web controls the web parts and the handler use: the context web,
// encoding helpers and the web part base class with its storage attributes.
using System;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Host;

namespace Microsoft.SharePoint.WebControls
{
	public class SPControl
	{
		/// <summary>
		/// The site's web as the signed-in user sees it, at the address the request came to.
		/// </summary>
		public static SPWeb GetContextWeb(HttpContext context)
		{
			SiteFile store = SiteFile.Current;
			SPUser user = context.User == null ? null : store.FindUser(context.User.Identity.Name);
			string url = context.Request.Url.GetLeftPart(UriPartial.Authority) + (context.Request.ApplicationPath ?? "").TrimEnd('/');
			return new SPSite(store, user, url).OpenWeb();
		}
	}
}

namespace Microsoft.SharePoint.Utilities
{
	public class SPEncode
	{
		public static string HtmlEncode(string text)
		{
			return HttpUtility.HtmlEncode(text);
		}

		public static string UrlEncode(string text)
		{
			return Uri.EscapeDataString(text);
		}
	}
}

namespace Microsoft.SharePoint.WebPartPages
{
	public enum Storage
	{
		None,
		Personal,
		Shared
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class WebPartStorageAttribute : Attribute
	{
		public WebPartStorageAttribute(Storage storage)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class FriendlyNameAttribute : Attribute
	{
		public FriendlyNameAttribute(string name)
		{
		}
	}

	/// <summary>
	/// A web part renders through RenderWebPart, as a naming container of its child controls.
	/// </summary>
	public class WebPart : Control, INamingContainer
	{
		public virtual string Title { get; set; }

		/// <summary>
		/// Child controls get their automatic IDs as soon as they are created, so that a radio
		/// button's posted value is matched against the ID it was rendered with.
		/// </summary>
		protected override void EnsureChildControls()
		{
			bool created = ChildControlsCreated;
			base.EnsureChildControls();
			if (!created)
				foreach (Control child in Controls)
					child.ID = child.ID ?? child.UniqueID.Substring(UniqueID.Length + 1);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			EnsureChildControls();
			RenderWebPart(writer);
		}

		protected virtual void RenderWebPart(HtmlTextWriter output)
		{
			RenderChildren(output);
		}
	}
}
