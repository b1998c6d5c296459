// Stand-in for the SharePoint object model: users, the site groups as roles, and list alerts.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Host;

namespace Microsoft.SharePoint
{
	public struct SPUserInfo
	{
		public string Name;
		public string LoginName;
		public string Email;
		public string Notes;
	}

	public class SPUser
	{
		private SiteFile store;
		internal string Notes;

		internal SPUser(SiteFile store, string login, string name, string email, string notes, bool isSiteAdmin)
		{
			this.store = store;
			LoginName = login;
			Name = name;
			Email = email;
			Notes = notes;
			IsSiteAdmin = isSiteAdmin;
		}

		public string Name { get; private set; }
		public string LoginName { get; private set; }
		public string Email { get; private set; }
		public bool IsSiteAdmin { get; private set; }
		public SPAlertCollection Alerts { get { return new SPAlertCollection(store, this); } }
	}

	public class SPUserCollection : IEnumerable
	{
		private List<SPUser> users;

		internal SPUserCollection(List<SPUser> users)
		{
			this.users = users;
		}

		public int Count { get { return users.Count; } }

		public SPUser this[string login]
		{
			get
			{
				SPUser user = users.Find(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
				if (user == null)
					throw new SPException("User '" + login + "' cannot be found.");
				return user;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return users.GetEnumerator();
		}
	}

	public class SPRole
	{
		internal SPRole(List<SPUser> members)
		{
			Users = new SPUserCollection(members);
		}

		public SPUserCollection Users { get; private set; }
	}

	public class SPRoleCollection
	{
		private SiteFile store;

		internal SPRoleCollection(SiteFile store)
		{
			this.store = store;
		}

		public SPRole this[string name]
		{
			get
			{
				GroupData group = store.Groups.Find(g => g.Title == name);
				if (group == null)
					throw new SPException("Role '" + name + "' cannot be found.");
				return new SPRole(group.Members);
			}
		}
	}

	public enum SPEventType
	{
		All,
		Add,
		Modify,
		Delete
	}

	public enum SPAlertFrequency
	{
		Immediate,
		Daily,
		Weekly
	}

	public class SPAlert
	{
		public Guid ID;
		public SPUser User;
		public SPList List;
		public SPEventType EventType;
		public SPAlertFrequency AlertFrequency;
	}

	/// <summary>
	/// The alerts of one user, or of every user when the user is null.
	/// </summary>
	public class SPAlertCollection : IEnumerable
	{
		private SiteFile store;
		private SPUser user;

		internal SPAlertCollection(SiteFile store, SPUser user)
		{
			this.store = store;
			this.user = user;
		}

		private List<SPAlert> Mine
		{
			get { return store.Alerts.FindAll(a => user == null || a.User == user); }
		}

		public SPAlert this[Guid id]
		{
			get
			{
				SPAlert alert = Mine.Find(a => a.ID == id);
				if (alert == null)
					throw new ArgumentException("Alert " + id + " does not exist.");
				return alert;
			}
		}

		/// <summary>
		/// Alerts are only stored in this stub and no notice is ever sent, unlike SharePoint, which
		/// mails the user about list changes.
		/// </summary>
		public Guid Add(SPList list, SPEventType eventType, SPAlertFrequency frequency)
		{
			SPAlert alert = new SPAlert();
			alert.ID = Guid.NewGuid();
			alert.User = user;
			alert.List = list;
			alert.EventType = eventType;
			alert.AlertFrequency = frequency;
			store.Alerts.Add(alert);
			return alert.ID;
		}

		public void Delete(Guid id)
		{
			store.Alerts.Remove(this[id]);
		}

		public IEnumerator GetEnumerator()
		{
			return Mine.GetEnumerator();
		}
	}
}
