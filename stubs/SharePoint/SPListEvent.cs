// Stand-in for the SharePoint object model: the list events the host fires at a list's event sink.
using System;

namespace Microsoft.SharePoint
{
	public enum SPListEventType
	{
		CheckIn,
		CheckOut,
		Copy,
		Delete,
		Insert,
		Move,
		UnCheckOut,
		Update
	}

	public interface IListEventSink
	{
		void OnEvent(SPListEvent listEvent);
	}

	public class SPListEvent
	{
		internal SPListEvent()
		{
		}

		public SPListEventType Type { get; internal set; }
		public SPSite Site { get; internal set; }
		public Guid ListID { get; internal set; }
		public string Title { get; internal set; }
		public string WebUrl { get; internal set; }
		public string UrlAfter { get; internal set; }
		public string UrlBefore { get; internal set; }
		public string SinkData { get; internal set; }
		public string UserLoginName { get; internal set; }
		public string UserDisplayName { get; internal set; }
	}
}
