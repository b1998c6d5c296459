/*
 * Lets a user view and manage the current site's SharePoint alerts, one list at a time.
 * CreateChildControls builds every control, fills the list and user drop-downs from the context
 * web, restores the posted list choice and loads that list's alerts into the list box. Click
 * handlers then add or delete alerts through the SharePoint object model and keep the list box in
 * step. RenderWebPart lays the controls out in a one-column table, and the two radio-button groups
 * supply the change type and frequency for each new alert.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PREPWebPartLibrary20
{
	[	
		XmlRoot(Namespace="PREPWebPartLibrary20"),
		ToolboxData("<{0}:UserAlerts runat=server></{0}:UserAlerts>")
	]
	public class UserAlerts : Microsoft.SharePoint.WebPartPages.WebPart
	{
		//////////////////////////////////////////////////////////////////////
		// Private Fields
		//////////////////////////////////////////////////////////////////////

		DropDownList listList = null;
		/// <summary>
		/// Each item's text reads "user - frequency/event type" and its value is the alert ID,
		/// which the remove handlers parse back into a Guid.
		/// </summary>
		ListBox alertList = null;
		DropDownList userList = null;

		LinkButton removeAlert = null;
		LinkButton addAlert = null;
		LinkButton removeAllAlerts = null;
		LinkButton addAllAlerts = null;

		Label status = null;

		RadioButton alertTypeAll = null;
		RadioButton alertTypeAdded = null;
		RadioButton alertTypeChanged = null;
		RadioButton alertTypeDeleted = null;

		RadioButton alertFrequencyImmediately = null;
		RadioButton alertFrequencyDaily = null;
		RadioButton alertFrequencyWeekly = null;

		//////////////////////////////////////////////////////////////////////
		// Render Web Part
		//////////////////////////////////////////////////////////////////////

		protected override void RenderWebPart(HtmlTextWriter output) 
		{
			SPWeb curWeb = SPControl.GetContextWeb(this.Context);

			// Users who are not site administrators get a notice, but rendering of the controls
			// below continues in either case.
			if(!curWeb.CurrentUser.IsSiteAdmin)
				output.Write("<b>To use this webpart you need to have Site Administrator rights.</b>");

            // Each block of controls gets its own table row, so the order of rows here sets the
            // on-page order, not the order in which CreateChildControls added the controls.
            output.WriteLine("<table width='100%'>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
            listList.RenderControl(output);
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
			alertList.RenderControl(output);
			output.WriteLine("<br>");
			removeAlert.RenderControl(output);
			output.WriteLine("<br>");
			removeAllAlerts.RenderControl(output);
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
			output.WriteLine("&nbsp;");
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
			userList.RenderControl(output);
			output.WriteLine("<br>");
			addAlert.RenderControl(output);
			output.Write("<br>");
			addAllAlerts.RenderControl(output);
            
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
			output.WriteLine("<b>New alert type</b><br>");
			// A nested two-cell table places the change-type group beside the frequency group.
			output.WriteLine("<table width='100%'>");
			output.WriteLine("<tr valign=top>");
			output.WriteLine("<td>");
			output.WriteLine("Change type:<br>");
			alertTypeAll.RenderControl(output);
			output.WriteLine("<br>");
			alertTypeAdded.RenderControl(output);
			output.WriteLine("<br>");
			alertTypeChanged.RenderControl(output);
			output.WriteLine("<br>");
			alertTypeDeleted.RenderControl(output);


			output.WriteLine("</td>");
			output.WriteLine("<td>");
			output.WriteLine("Alert frequency:<br>");
			alertFrequencyImmediately.RenderControl(output);
			output.WriteLine("<br>");
			alertFrequencyDaily.RenderControl(output);
			output.WriteLine("<br>");
			alertFrequencyWeekly.RenderControl(output);
            
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
			output.WriteLine("</table>");
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("<tr>");
			output.WriteLine("<td>");
			status.RenderControl(output);
			output.WriteLine("</td>");
			output.WriteLine("</tr>");
            
			output.WriteLine("</table>");
		}
		//////////////////////////////////////////////////////////////////////
		// Form Controls Initialization 
		/////////////////////////////////////////////////////////////////////

		protected override void CreateChildControls() 
		{
			base.CreateChildControls();

			SPWeb curWeb = SPControl.GetContextWeb(this.Context);

			listList = new DropDownList();
			// With view state off, the items are rebuilt from curWeb.Lists on every request, and
			// the posted selection is restored by hand at the end of this method.
			listList.EnableViewState = false;
			listList.Width = new Unit("100%");
			listList.AutoPostBack = true;

			foreach(SPList list in curWeb.Lists)
			{
				// The value is the list ID as a string; the handlers turn it back into a Guid to
				// index curWeb.Lists.
				ListItem item = new ListItem(list.Title, list.ID.ToString());
				listList.Items.Add(item);
			}

			listList.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);
			this.Controls.Add(listList);

			alertList = new ListBox();
			alertList.EnableViewState = false;
			alertList.Width = new Unit("100%");
			alertList.Height = 200;
			this.Controls.Add(alertList);

			userList = new DropDownList();
			userList.EnableViewState = false;
			userList.Width = new Unit("100%");

			// The value is the login name, which addAlert_Click uses as the key into curWeb.Users.
			foreach(SPUser user in curWeb.Users)
				userList.Items.Add(new ListItem(user.Name, user.LoginName));

			this.Controls.Add(userList);

			addAlert = new LinkButton();
			addAlert.Text = "Add alert for selected user";
			addAlert.Click += new System.EventHandler(addAlert_Click);
			this.Controls.Add(addAlert);

			removeAlert = new LinkButton();
			removeAlert.Text = "Remove selected alert";
			removeAlert.Click += new System.EventHandler(removeAlert_Click);
			this.Controls.Add(removeAlert);

			removeAllAlerts = new LinkButton();
			removeAllAlerts.Text = "Remove all alerts";
			removeAllAlerts.Click += new System.EventHandler(removeAllAlerts_Click);
			this.Controls.Add(removeAllAlerts);

			addAllAlerts = new LinkButton();
			addAllAlerts.Text = "Add alert for all users";
			addAllAlerts.Click += new System.EventHandler(addAllAlerts_Click);
			this.Controls.Add(addAllAlerts);

			status = new Label();
			status.EnableViewState = false;
			this.Controls.Add(status);

			alertTypeAll = new RadioButton();
			alertTypeAll.Text = "All changes";
			alertTypeAll.AutoPostBack = false;
			// Checked by default to match the SPEventType.All fallback in GetSelectedChangeType.
			alertTypeAll.Checked = true;
			this.Controls.Add(alertTypeAll);

			alertTypeAdded = new RadioButton();
			alertTypeAdded.Text = "Added items";
			alertTypeAdded.AutoPostBack = false;
			this.Controls.Add(alertTypeAdded);

			alertTypeChanged = new RadioButton();
			alertTypeChanged.Text = "Changed items";
			alertTypeChanged.AutoPostBack = false;
			this.Controls.Add(alertTypeChanged);

			alertTypeDeleted = new RadioButton();
			alertTypeDeleted.Text = "Deleted items";
			alertTypeDeleted.AutoPostBack = false;
			this.Controls.Add(alertTypeDeleted);

			// A shared GroupName makes the four buttons mutually exclusive in the browser.
			alertTypeAll.GroupName = "AlertType";
			alertTypeAdded.GroupName = "AlertType";
			alertTypeChanged.GroupName = "AlertType";
			alertTypeDeleted.GroupName = "AlertType";

			alertFrequencyImmediately = new RadioButton();
			alertFrequencyImmediately.Text = "Immediately";
			alertFrequencyImmediately.AutoPostBack = false;
			// Checked by default to match the Immediate fallback in GetSelectedFrequency.
			alertFrequencyImmediately.Checked = true;
			this.Controls.Add(alertFrequencyImmediately);

			alertFrequencyDaily = new RadioButton();
			alertFrequencyDaily.Text = "Daily";
			alertFrequencyDaily.AutoPostBack = false;
			this.Controls.Add(alertFrequencyDaily);

			alertFrequencyWeekly = new RadioButton();
			alertFrequencyWeekly.Text = "Weekly";
			alertFrequencyWeekly.AutoPostBack = false;
			this.Controls.Add(alertFrequencyWeekly);

			alertFrequencyImmediately.GroupName = "AlertFrequency";
			alertFrequencyDaily.GroupName = "AlertFrequency";
			alertFrequencyWeekly.GroupName = "AlertFrequency";

			// View state is off, so the selection is read straight from the posted form value
			// under the drop-down's UniqueID. On the first request nothing is posted: FindByValue
			// returns null, IndexOf gives -1, and the drop-down falls back to its first item.
			listList.SelectedIndex = listList.Items.IndexOf(listList.Items.FindByValue(this.Context.Request.Form[listList.UniqueID]));
			// The list box is filled on every request, so the handlers that read or remove its
			// items see the alerts of the chosen list.
			DisplaySelectedList();
		}

		/// <summary>
		/// Runs on the postback caused by AutoPostBack when the user picks another list.
		/// </summary>
		private void list_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DisplaySelectedList();
		}

		private void removeAlert_Click(object sender, System.EventArgs e)
		{
			if(alertList.SelectedItem != null)
			{
				try
				{
					SPWeb curWeb = SPControl.GetContextWeb(this.Context);
					// The item value is the alert ID written by AddAlertToList. The entry leaves
					// the list box only if the delete call did not throw.
					curWeb.Alerts.Delete(new Guid(alertList.SelectedItem.Value));
					alertList.Items.Remove(alertList.SelectedItem);
				}
				catch (Exception ex)
				{
					// Any failure is shown as the full exception text in bold in the status label.
					status.Text = string.Format("<b>{0}</b>", ex.ToString());
				}
			}
			else
				status.Text = string.Format("<b>{0}</b>", "No alert selected!");
		}

		private void addAlert_Click(object sender, System.EventArgs e)
		{
			try
			{
				SPWeb curWeb = SPControl.GetContextWeb(this.Context);
				SPList list = curWeb.Lists[new Guid(listList.SelectedItem.Value)];
				SPUser user = curWeb.Users[userList.SelectedItem.Value];

				// The alert uses the currently checked change type and frequency. It is then read
				// back by its returned ID so the list box shows what SharePoint stored.
				Guid newAlert = user.Alerts.Add(list, GetSelectedChangeType(), GetSelectedFrequency());
				AddAlertToList(user.Alerts[newAlert]);
			}
			catch (Exception ex)
			{
				status.Text = string.Format("<b>{0}</b>", ex.ToString());
			}
		}

		/// <summary>
		/// Later checks override earlier ones. Because the group is exclusive, at most one applies,
		/// and Immediate remains if none is checked.
		/// </summary>
		private SPAlertFrequency GetSelectedFrequency()
		{
			SPAlertFrequency selectedFrequency = SPAlertFrequency.Immediate;

			if(alertFrequencyImmediately.Checked)
				selectedFrequency = SPAlertFrequency.Immediate;

			if(alertFrequencyDaily.Checked)
				selectedFrequency = SPAlertFrequency.Daily;

			if(alertFrequencyWeekly.Checked)
				selectedFrequency = SPAlertFrequency.Weekly;

			return selectedFrequency;
		}

		/// <summary>
		/// The else-if chain takes the first checked button. All is returned when none is checked.
		/// </summary>
		private SPEventType GetSelectedChangeType()
		{
			SPEventType selectedType = SPEventType.All;
			if(alertTypeAll.Checked)
				selectedType = SPEventType.All;
			else if (alertTypeAdded.Checked)
				selectedType = SPEventType.Add;
			else if(alertTypeChanged.Checked)
				selectedType = SPEventType.Modify;

			else if(alertTypeDeleted.Checked)
				selectedType = SPEventType.Delete;
			return selectedType;
		}

		private void DisplaySelectedList()
		{
			// Clearing first matters because this runs from CreateChildControls and again from
			// list_SelectedIndexChanged on the same postback; without it, entries would be listed
			// twice.
			alertList.Items.Clear();
			SPWeb curWeb = SPControl.GetContextWeb(this.Context);
			SPList list = curWeb.Lists[new Guid(listList.SelectedItem.Value)];

			// Scans every alert in the web and keeps only those whose list ID equals the selected
			// list's ID.
			foreach(SPAlert alert in curWeb.Alerts)
				if(alert.List.ID == list.ID)
					AddAlertToList(alert);	
		}

		private void removeAllAlerts_Click(object sender, System.EventArgs e)
		{
			try
			{
				SPWeb curWeb = SPControl.GetContextWeb(this.Context);
				SPList list = curWeb.Lists[new Guid(listList.SelectedItem.Value)];

				// Deletes exactly the alerts shown in the list box, which are the selected list's
				// alerts for every user.
				foreach(ListItem item in alertList.Items)
					curWeb.Alerts.Delete(new Guid(item.Value));

				// Cleared only after every delete succeeds. A failure part-way leaves the items in
				// place and shows the error.
				alertList.Items.Clear();
			}
			catch (Exception ex)
			{
				status.Text = string.Format("<b>{0}</b>", ex.ToString());
			}
		}

		private void addAllAlerts_Click(object sender, System.EventArgs e)
		{
			SPWeb curWeb = SPControl.GetContextWeb(this.Context);
			SPList list = curWeb.Lists[new Guid(listList.SelectedItem.Value)];

			// Creates one alert per site user on the selected list, each with the same checked
			// type and frequency, and appends each alert to the list box.
			foreach(SPUser user in curWeb.Users)
			{
				Guid newAlert = user.Alerts.Add(list, GetSelectedChangeType(), GetSelectedFrequency());
				AddAlertToList(user.Alerts[newAlert]);
			}
		}

		private void AddAlertToList(SPAlert alert)
		{
			// For example, a user named "Reviewer" with a daily alert on added items is shown as
			// "Reviewer - Daily/Add".
			string alertDescription = string.Format("{0} - {1}/{2}", alert.User.Name, alert.AlertFrequency.ToString(), alert.EventType.ToString());
			alertList.Items.Add(new ListItem(alertDescription, alert.ID.ToString()));
		}
	}
}
