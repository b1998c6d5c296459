/*
 * Runs the PREPWorkflow event handling end to end by uploading and deleting files in PREPDocuments
 * folders, then reading back the PREP Tasks list, item fields and sent mail. SiteWithIdeasOf
 * rebuilds the site with assignment Essay1 and an ideas task for alice, bob and carol. Upload
 * writes as one user into another user's folder, and Tasks reads the task list as the instructor.
 * The tests cover task completion, the creation and removal of review tasks, the completion mail,
 * restoring overwritten ideas, and the task list named in sink data.
 */
using System.Collections;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Host;
using PREPWorkflow;
using Xunit;

public class WorkflowTests
{
	/// <summary>
	/// A fresh site with assignment Essay1, an ideas task for each member, and the given
	/// students' ideas documents uploaded.
	/// </summary>
	public static SPWeb SiteWithIdeasOf(params string[] authors)
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		PREPAssignment.Create(web, AssignmentTests.Essay("Essay1"));
		foreach (string login in new string[] { "alice", "bob", "carol" })
			PREPTask.Create(web, web.Lists["PREP Tasks"], "Essay1", "", login, web.Users["PREP\\" + login]);
		foreach (string author in authors)
			Upload(author, author, author == "alice" ? "ideas.doc" : author + "-ideas.doc", "ideas of " + author);
		return web;
	}

	public static SPFile Upload(string login, string folderOwner, string name, string text)
	{
		// The uploading user and the folder owner can differ, which is how reviews and overwrites
		// by another student happen.
		return SiteHost.Upload(TestSite.Web("PREP\\" + login), "PREPDocuments/" + folderOwner + "/Essay1/" + name, Encoding.ASCII.GetBytes(text));
	}

	public static ArrayList Tasks()
	{
		return PREPTask.PREPTask_Collection(TestSite.Web("PREP\\ina").Lists["PREP Tasks"]);
	}

	[Fact]
	public void AnUploadedIdeasDocumentCompletesTheIdeasTaskAndMakesReviewTasks()
	{
		SiteWithIdeasOf("alice");
		SPFile file = TestSite.Web("PREP\\alice").GetFile("PREPDocuments/alice/Essay1/ideas.doc");
		Assert.Equal(true, file.Item["PREP"]);
		Assert.Equal("Ideas", file.Item["DocType"]);

		ArrayList tasks = Tasks();
		PREPTask ideas = PREPTask.GetIdeasTask(tasks, "Essay1", "alice");
		Assert.Equal(PREPFields.Completed, ideas.Status);
		Assert.Equal("ideas.doc", ideas.DocumentName);
		Assert.Equal(PREPFields.NotStarted, PREPTask.GetReviewTask(tasks, "Essay1", "alice", "bob").Status);
		Assert.Equal("Carol Clark: Review ideas.doc by alice for assignment Essay1.", PREPTask.GetReviewTask(tasks, "Essay1", "alice", "carol").Title);
		// Three ideas tasks plus review tasks for bob and carol on alice's ideas give five.
		Assert.Equal(5, tasks.Count);
	}

	[Fact]
	public void AReviewCompletesItsTaskAndTheLastTaskMailsTheStatusReportToTheInstructors()
	{
		SiteWithIdeasOf("alice", "bob", "carol");
		// Each pair is reviewer:author. Of the six reviews among three students, bob reviewing
		// carol is held back, so the last task completes only at the upload below.
		string[] pairs = { "bob:alice", "carol:alice", "alice:bob", "carol:bob", "alice:carol" };
		foreach (string pair in pairs)
			Upload(pair.Split(':')[0], pair.Split(':')[1], "review-by-" + pair.Split(':')[0] + ".doc", "review");

		Assert.Equal(PREPFields.Completed, PREPTask.GetReviewTask(Tasks(), "Essay1", "alice", "bob").Status);
		Assert.Equal("Review", TestSite.Web("PREP\\bob").GetFile("PREPDocuments/alice/Essay1/review-by-bob.doc").Item["DocType"]);
		Assert.DoesNotContain("PREP Assignment Essay1 complete", TestSite.MailText());

		Upload("bob", "carol", "review-by-bob.doc", "review");
		string mail = TestSite.MailText();
		Assert.Contains("To: <ina@prep.test>", mail);
		Assert.Contains("Subject: PREP Assignment Essay1 complete", mail);
		Assert.Contains("Task: Bob Brown: Review carol-ideas.doc by carol for assignment Essay1. Status: Completed", mail);
	}

	[Fact]
	public void AnotherStudentSavingOverIdeasGetsThemRestoredAndAMailSayingWhy()
	{
		SiteWithIdeasOf("alice");
		SPFile file = Upload("carol", "alice", "ideas.doc", "carol was here");
		// The content check shows the current version holds alice's text, not carol's.
		Assert.Equal(3, file.Versions.Count);
		Assert.Equal("ideas of alice", Encoding.ASCII.GetString(file.OpenBinary()));
		string mail = TestSite.MailText();
		Assert.Contains("To: <carol@prep.test>", mail);
		Assert.Contains("because it would overwrite the Ideas Document in that folder", mail);
	}

	[Fact]
	public void TheAuthorSavingOverOwnIdeasKeepsTheNewVersion()
	{
		SiteWithIdeasOf("alice");
		SPFile file = Upload("alice", "alice", "ideas.doc", "better ideas");
		Assert.Equal("better ideas", Encoding.ASCII.GetString(file.OpenBinary()));
		Assert.Equal("Ideas", file.Item["DocType"]);
	}

	[Fact]
	public void DeletingIdeasResetsTheIdeasTaskAndRemovesTheReviewTasks()
	{
		SiteWithIdeasOf("alice", "bob");
		SiteHost.Delete(TestSite.Web("PREP\\alice"), "PREPDocuments/alice/Essay1/ideas.doc");
		ArrayList tasks = Tasks();
		Assert.Equal(PREPFields.NotStarted, PREPTask.GetIdeasTask(tasks, "Essay1", "alice").Status);
		Assert.False(PREPTask.GetReviewTask(tasks, "Essay1", "alice", "bob").Exists);
		Assert.True(PREPTask.GetReviewTask(tasks, "Essay1", "bob", "alice").Exists);
		// Seven tasks before the delete (three ideas, plus two reviews each for alice and bob)
		// lose the two reviews of alice's ideas, leaving five.
		Assert.Equal(5, tasks.Count);
	}

	[Fact]
	public void ASecondDocumentOfTheSameAuthorInTheFolderIsNotANewPREPDocument()
	{
		SiteWithIdeasOf("alice");
		SPFile second = Upload("alice", "alice", "more-ideas.doc", "more");
		// Only an author's first document in the folder is flagged; the ideas task still names it.
		Assert.Null(second.Item["PREP"]);
		Assert.Equal("ideas.doc", PREPTask.GetIdeasTask(Tasks(), "Essay1", "alice").DocumentName);
	}

	[Fact]
	public void TheFirstEventMakesTheTaskListNamedInTheSinkDataWithItsFieldsInTheDefaultView()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\alice");
		// The sink data on the documents list names the task list, which the first upload event
		// creates with the fields asserted below.
		SiteFile.Current.Lists.Find(l => l.Title == "PREP Documents").SinkData = "<Data><ListName>Essay Tasks</ListName></Data>";
		Upload("alice", "alice", "ideas.doc", "ideas of alice");

		SPList tasks = web.Lists["Essay Tasks"];
		Assert.Equal(new string[] { "Title", "Assigned To", "Status", "Start Date", "Due Date", "Document Name", "Document Author", "Assignment Name", "AssignedTo Login" }, tasks.DefaultView.ViewFields.Names.ToArray());
	}
}
