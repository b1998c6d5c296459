/*
 * Drives PREPAssignmentWebPart20 through its child controls as a user would. A request by ina is
 * made current, the part is rendered so its controls exist, text boxes are filled, and the save,
 * edit and delete controls are clicked. Results are then checked in the status label, the rendered
 * HTML, the Events and task lists, and the matrix web part.
 */
using System.Collections;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using PREPWebPartLibrary20;
using PREPWorkflow;
using Xunit;

public class AssignmentWebPartTests
{
	/// <summary>
	/// Each call makes a new current request and a new part, so a status message from a previous
	/// click does not carry over.
	/// </summary>
	private static PREPAssignmentWebPart20 Part()
	{
		TestSite.Request("PREP\\ina", "/Default.aspx", "", new StringWriter());
		PREPAssignmentWebPart20 part = new PREPAssignmentWebPart20();
		TestSite.Render(part);
		return part;
	}

	/// <summary>
	/// Controls 1 to 5 are the name, description, assigned, ideas-due and reviews-due boxes, and
	/// control 7 saves. A null value leaves its box unchanged, which lets an edit change only one
	/// date.
	/// </summary>
	private static void Save(PREPAssignmentWebPart20 part, string name, string assigned, string ideasDue, string reviewsDue)
	{
		string[] values = { name, "An essay", assigned, ideasDue, reviewsDue };
		for (int i = 0; i < values.Length; i++)
			if (values[i] != null)
				((TextBox)part.Controls[i + 1]).Text = values[i];
		TestSite.Click(part.Controls[7]);
	}

	private static string Status(PREPAssignmentWebPart20 part)
	{
		// An empty status label means the last action succeeded.
		return ((Label)part.Controls[8]).Text;
	}

	/// <summary>
	/// Clicks the Edit (4) or Delete (7) link of the listed assignment at the index.
	/// </summary>
	private static void ClickListed(PREPAssignmentWebPart20 part, int index, int link)
	{
		// Items of the assignments repeater are indexed from 0 in listing order.
		TestSite.Click(((Repeater)part.Controls[0]).Items[index].Controls[link]);
	}

	[Fact]
	public void SavingAnAssignmentListsItWritesItsEventsAndGivesEachMemberAnIdeasTask()
	{
		TestSite.Reset();
		PREPAssignmentWebPart20 part = Part();
		Save(part, "Essay2", "12/1/2026", "12/8/2026", "12/15/2026");
		Assert.Equal("", Status(part));
		string html = TestSite.Render(part);
		Assert.Contains("Essay2", html);
		// The date typed as 12/8/2026 is shown with a two-digit day.
		Assert.Contains("12/08/2026", html);

		SPWeb web = TestSite.Web("PREP\\ina");
		Assert.Equal(3, web.Lists["Events"].Items.Count);
		ArrayList tasks = PREPTask.PREPTask_Collection(web.Lists["PREP Tasks"], "Essay2");
		// Saving alone gives each of the three group members an ideas task that is Not Started.
		foreach (string login in new string[] { "alice", "bob", "carol" })
			Assert.Equal(PREPFields.NotStarted, PREPTask.GetIdeasTask(tasks, "Essay2", login).Status);
		// carol's own matrix then links her ideas task to the upload action.
		Assert.Contains("assignmentName=Essay2&amp;ideasAuthorName=carol&amp;prepAction=upload", MatrixTests.Matrix("carol"));
	}

	[Fact]
	public void ARepeatedNameABadDateAndDeletingAnAssignmentWithTasksAreRefused()
	{
		TestSite.Reset();
		PREPAssignmentWebPart20 part = Part();
		Save(part, "Essay2", "12/1/2026", "12/8/2026", "12/15/2026");
		Save(part, "Essay2", "12/1/2026", "12/8/2026", "12/15/2026");
		Assert.Contains("PREP Assignment Essay2 already exists.", Status(part));

		part = Part();
		Save(part, "Essay3", "someday", "12/8/2026", "12/15/2026");
		// Only the presence of a message is checked for an unparseable date, not its wording.
		Assert.NotEqual("", Status(part));

		part = Part();
		// Essay2 got tasks when it was saved, so its Delete link is refused.
		ClickListed(part, 0, 7);
		Assert.Contains("PREP Assignment Essay2 has tasks or documents. It cannot be deleted.", Status(part));
		Assert.Single(PREPAssignment.PREPAssignment_Collection(TestSite.Web("PREP\\ina")));
	}

	[Fact]
	public void AnAssignmentWithoutTasksIsEditedAndDeleted()
	{
		TestSite.Reset();
		// The name holds angle brackets so the listing can be checked for HTML encoding, shown
		// here as &lt;7&gt;.
		PREPAssignment.Create(TestSite.Web("PREP\\ina"), AssignmentTests.Essay("Essay <7>"));
		PREPAssignmentWebPart20 part = Part();
		Assert.Contains("<TD>\nEssay &lt;7&gt;</TD>", TestSite.Render(part).Replace("\r", ""));
		ClickListed(part, 0, 4);
		// Edit loads the raw, unencoded name back into the name box.
		Assert.Equal("Essay <7>", ((TextBox)part.Controls[1]).Text);
		// Only the reviews-due date changes; the ideas-due date stays 8 December as loaded by
		// Edit.
		Save(part, null, null, null, "12/20/2026");

		PREPAssignment edited = (PREPAssignment)Assert.Single(PREPAssignment.PREPAssignment_Collection(TestSite.Web("PREP\\ina")));
		Assert.Equal(new System.DateTime(2026, 12, 20), edited.ReviewsDueDate);
		Assert.Equal(new System.DateTime(2026, 12, 8), edited.IdeasDueDate);

		// An assignment created without tasks can be deleted through the link.
		ClickListed(Part(), 0, 7);
		Assert.Empty(PREPAssignment.PREPAssignment_Collection(TestSite.Web("PREP\\ina")));
	}
}
