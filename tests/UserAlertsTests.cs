/*
 * Drives the UserAlerts web part through rendered requests and simulated postbacks. It reaches the
 * part's child controls by their index in Controls and reads the alert list box as text. One test
 * walks an instructor from choosing a list through adding, removing and clearing alerts; the other
 * checks the rights message for a student and an instructor.
 */
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using PREPWebPartLibrary20;
using Xunit;

public class UserAlertsTests
{
	/// <summary>
	/// Starts a request as the given PREP user before building the part, then renders it so its
	/// child controls exist for the caller to index.
	/// </summary>
	private static UserAlerts Alerts(string login)
	{
		TestSite.Request("PREP\\" + login, "/Default.aspx", "", new StringWriter());
		UserAlerts part = new UserAlerts();
		TestSite.Render(part);
		return part;
	}

	private static string[] Shown(UserAlerts part)
	{
		ListBox alerts = (ListBox)part.Controls[1];
		string[] shown = new string[alerts.Items.Count];
		for (int i = 0; i < shown.Length; i++)
			shown[i] = alerts.Items[i].Text;
		return shown;
	}

	[Fact]
	public void TheInstructorAddsAndRemovesTheAlertsOfTheChosenList()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		web.Users["PREP\\carol"].Alerts.Add(web.Lists["PREP Tasks"], SPEventType.All, SPAlertFrequency.Weekly);
		UserAlerts part = Alerts("ina");
		// Carol already has an alert on PREP Tasks, yet nothing shows until a list is chosen.
		Assert.Empty(Shown(part));

		DropDownList lists = (DropDownList)part.Controls[0];
		// The change event is raised directly after the value is set, so no form post is needed to
		// load that list's alerts.
		lists.SelectedValue = web.Lists["PREP Tasks"].ID.ToString();
		((IPostBackDataHandler)lists).RaisePostDataChangedEvent();
		Assert.Equal(new string[] { "Carol Clark - Weekly/All" }, Shown(part));

		((DropDownList)part.Controls[2]).SelectedValue = "PREP\\bob";
		((RadioButton)part.Controls[8]).Checked = false;
		((RadioButton)part.Controls[10]).Checked = true;
		((RadioButton)part.Controls[12]).Checked = false;
		((RadioButton)part.Controls[13]).Checked = true;
		TestSite.Click(part.Controls[3]);
		// The new alert comes second, after Carol's existing one.
		Assert.Equal("Bob Brown - Daily/Modify", Shown(part)[1]);

		TestSite.Click(part.Controls[6]);
		Assert.Equal(6, Shown(part).Length);

		TestSite.Click(part.Controls[4]);
		Assert.Equal("<b>No alert selected!</b>", ((Label)part.Controls[7]).Text);

		// Removing a chosen alert needs real post data: the form selects the list and the first
		// alert, which is Carol's, and names control 4 as the event target.
		NameValueCollection form = new NameValueCollection();
		form[lists.UniqueID] = lists.SelectedValue;
		form[part.Controls[1].UniqueID] = ((ListBox)part.Controls[1]).Items[0].Value;
		form["__EVENTTARGET"] = part.Controls[4].UniqueID;
		// The new part takes the old part's ID so its child UniqueIDs match the form keys.
		string id = part.UniqueID;
		part = new UserAlerts();
		part.ID = id;
		TestSite.Post("PREP\\ina", part, form);
		Assert.Equal(5, Shown(part).Length);
		Assert.DoesNotContain("Carol Clark - Weekly/All", Shown(part));

		TestSite.Click(part.Controls[5]);
		Assert.Empty(Shown(part));
		// The web's own alert collection is empty too, so the clearing reaches the site and not
		// only the list box.
		Assert.Empty(web.Alerts);
	}

	[Fact]
	public void AStudentIsToldThePartNeedsSiteAdministratorRights()
	{
		TestSite.Reset();
		TestSite.Request("PREP\\bob", "/Default.aspx", "", new StringWriter());
		Assert.Contains("To use this webpart you need to have Site Administrator rights.", TestSite.Render(new UserAlerts()));
		TestSite.Request("PREP\\ina", "/Default.aspx", "", new StringWriter());
		Assert.DoesNotContain("Site Administrator rights", TestSite.Render(new UserAlerts()));
	}
}
