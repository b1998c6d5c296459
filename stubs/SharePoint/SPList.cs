// Stand-in for the SharePoint object model: lists, their fields, views and items, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Host;

namespace Microsoft.SharePoint
{
	public enum SPListTemplateType
	{
		GenericList,
		DocumentLibrary,
		Events,
		Tasks
	}

	public enum SPFieldType
	{
		Text
	}

	public class SPQuery
	{
		public uint RowLimit;
	}

	public class SPList
	{
		private SiteFile store;
		private SPWeb web;
		private List<SPListItem> items = new List<SPListItem>();
		internal string RootFolder;
		internal string SinkAssembly;
		internal string SinkClass;
		internal string SinkData;

		internal SPList(SiteFile store, string title)
		{
			this.store = store;
			ID = Guid.NewGuid();
			Title = title;
			Fields = new SPFieldCollection();
			DefaultView = new SPView(this);
		}

		/// <summary>
		/// The same list, reached through the given web.
		/// </summary>
		internal SPList In(SPWeb web)
		{
			SPList list = (SPList)MemberwiseClone();
			list.web = web;
			return list;
		}

		public Guid ID { get; private set; }
		public string Title { get; private set; }
		public SPFieldCollection Fields { get; private set; }
		public SPView DefaultView { get; private set; }
		public SPWeb ParentWeb { get { return web; } }

		public SPListItemCollection Items
		{
			get { return new SPListItemCollection(this, new List<SPListItem>(items)); }
		}

		public SPListItemCollection GetItems(SPQuery query)
		{
			// Only RowLimit is applied and items come in the order they were added, while
			// SharePoint also filters and orders by the query.
			List<SPListItem> found = new List<SPListItem>(items);
			if (query.RowLimit > 0 && found.Count > query.RowLimit)
				found.RemoveRange((int)query.RowLimit, found.Count - (int)query.RowLimit);
			return new SPListItemCollection(this, found);
		}

		internal void Save(SPListItem item)
		{
			if (!items.Contains(item))
				items.Add(item);
		}

		internal void Remove(SPListItem item)
		{
			items.Remove(item);
		}
	}

	public class SPField
	{
		public string InternalName;
		public string Title;
	}

	public class SPFieldCollection
	{
		internal List<SPField> All = new List<SPField>();

		public string Add(string name, SPFieldType type, bool required)
		{
			// The field type and the required flag are ignored here, so no field is required and
			// any value is taken, unlike SharePoint, which creates the field with that type and
			// requirement.
			return Add(name, null);
		}

		internal string Add(string name, string displayName)
		{
			SPField field = new SPField();
			field.InternalName = name;
			field.Title = string.IsNullOrEmpty(displayName) ? name : displayName;
			All.Add(field);
			return name;
		}

		/// <summary>
		/// The internal name of the field with this display or internal name.
		/// </summary>
		internal string InternalNameOf(string name)
		{
			SPField field = All.Find(f => f.Title == name) ?? All.Find(f => f.InternalName == name);
			if (field == null)
				throw new ArgumentException("Column '" + name + "' does not exist.");
			return field.InternalName;
		}
	}

	public class SPView
	{
		private SPList list;

		internal SPView(SPList list)
		{
			this.list = list;
			ID = Guid.NewGuid();
			ViewFields = new SPViewFieldCollection(list);
		}

		public Guid ID { get; private set; }
		public SPViewFieldCollection ViewFields { get; private set; }

		/// <summary>
		/// Empty in this stub because view field changes take effect at once in memory; SharePoint
		/// saves them only when Update is called.
		/// </summary>
		public void Update()
		{
		}
	}

	public class SPViewFieldCollection
	{
		private SPList list;
		internal List<string> Names = new List<string>();

		internal SPViewFieldCollection(SPList list)
		{
			this.list = list;
		}

		public void Add(string name)
		{
			Names.Add(list.Fields.InternalNameOf(name));
		}

		public void Delete(string name)
		{
			if (!Names.Remove(list.Fields.InternalNameOf(name)))
				throw new ArgumentException("Column '" + name + "' is not in the view.");
		}
	}

	public class SPListItemCollection : IEnumerable
	{
		private SPList list;
		private List<SPListItem> items;

		internal SPListItemCollection(SPList list, List<SPListItem> items)
		{
			this.list = list;
			this.items = items;
		}

		public int Count { get { return items.Count; } }

		public SPListItem this[int index] { get { return items[index]; } }

		/// <summary>
		/// A new item, which joins the list when it is updated.
		/// </summary>
		public SPListItem Add()
		{
			return new SPListItem(list);
		}

		public void Delete(int index)
		{
			list.Remove(items[index]);
			items.RemoveAt(index);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class SPListItem
	{
		private Dictionary<string, object> values = new Dictionary<string, object>();

		internal SPListItem(SPList list)
		{
			ParentList = list;
		}

		public SPList ParentList { get; private set; }

		/// <summary>
		/// A field's value, by its display name or its internal name.
		/// </summary>
		public object this[string field]
		{
			get
			{
				object value;
				values.TryGetValue(ParentList.Fields.InternalNameOf(field), out value);
				return value;
			}
			set { values[ParentList.Fields.InternalNameOf(field)] = value; }
		}

		public void Update()
		{
			ParentList.Save(this);
		}
	}
}
