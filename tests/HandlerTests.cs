/*
 * Calls PREPUploadDownloadHandler directly with a signed-in request and checks where it redirects.
 * The tests also check the folders it creates, the task status it changes, and the event log and
 * mail it produces for a bad link.
 */
using System.Collections;
using System.IO;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Host;
using PREPWorkflow;
using Xunit;

public class HandlerTests
{
	/// <summary>
	/// Builds a request to the upload/download page and runs the handler on it; the returned
	/// response carries the redirect target.
	/// </summary>
	public static HttpResponse Get(string login, string query)
	{
		HttpContext context = TestSite.Request(login, "/_layouts/PrepUploadDownload.aspx", query, new StringWriter());
		new PREPUploadDownloadHandler().ProcessRequest(context);
		return context.Response;
	}

	[Fact]
	public void UploadMakesTheAuthorsFoldersAndSendsToTheLibraryUploadForm()
	{
		TestSite.Reset();
		HttpResponse response = Get("PREP\\alice", "assignmentName=Essay1&ideasAuthorName=alice&prepAction=upload");
		// RootFolder is the URL-encoded author and assignment folder, and the handler creates that
		// folder before redirecting.
		Assert.StartsWith("http://prep.test/PREPDocuments/Forms/Upload.aspx?RootFolder=%2fPREPDocuments%2falice%2fEssay1&Source=", response.RedirectLocation);
		Assert.True(TestSite.Web("PREP\\alice").GetFolder("PREPDocuments/alice/Essay1").Exists);
	}

	[Fact]
	public void CheckoutMarksTheReviewTaskInProgressAndSendsTheDocument()
	{
		WorkflowTests.SiteWithIdeasOf("alice");
		HttpResponse response = Get("PREP\\bob", "fileName=ideas.doc&assignmentName=Essay1&ideasAuthorName=alice&prepAction=checkout");
		Assert.Equal("http://prep.test/PREPDocuments/alice/Essay1/ideas.doc", response.RedirectLocation);
		ArrayList tasks = PREPTask.PREPTask_Collection(TestSite.Web("PREP\\bob").Lists["PREP Tasks"]);
		Assert.Equal(PREPFields.InProgress, PREPTask.GetReviewTask(tasks, "Essay1", "alice", "bob").Status);
		// A checkout changes only the reviewer's own task; carol's review of the same document is
		// still Not Started.
		Assert.Equal(PREPFields.NotStarted, PREPTask.GetReviewTask(tasks, "Essay1", "alice", "carol").Status);

		// A download redirects straight to the document without changing a task.
		Assert.Equal("http://prep.test/PREPDocuments/alice/Essay1/ideas.doc", Get("PREP\\carol", "fileName=ideas.doc&assignmentName=Essay1&ideasAuthorName=alice&prepAction=download").RedirectLocation);
	}

	[Fact]
	public void ABadLinkIsLoggedAndSendsTheUserBackToTheSite()
	{
		// The links, in order, have an unknown assignment, an author (ina) the link may not name,
		// and an unknown action, matched by index to the expected log text.
		string[] bad = {
			"assignmentName=Essay9&ideasAuthorName=alice&prepAction=upload",
			"assignmentName=Essay1&ideasAuthorName=ina&prepAction=upload",
			"assignmentName=Essay1&ideasAuthorName=alice&prepAction=erase" };
		string[] logged = { "Assignment name not valid", "ideasAuthor on URL not authorized", "Incorrect action" };
		for (int i = 0; i < bad.Length; i++)
		{
			// Resetting on each pass clears mail and the event log, so each check sees only its
			// own entry.
			TestSite.Reset();
			// Every bad link redirects to the site root.
			Assert.Equal("http://prep.test", Get("PREP\\alice", bad[i]).RedirectLocation);
			Assert.Contains(logged[i], TestSite.EventLogText());
			Assert.Contains(logged[i], TestSite.MailText());
		}
		// None of the bad uploads created alice's folder.
		Assert.False(TestSite.Web("PREP\\alice").GetFolder("PREPDocuments/alice").Exists);
	}
}
