/*
 * Renders PREPMatrixWebPart20 for a given student and checks its HTML. The checks cover rows and
 * columns per group member, the links each student gets for their own ideas task and for reviews,
 * status texts, and the trace lines written when tracing is on.
 */
using System.Diagnostics;
using System.IO;
using PREPWebPartLibrary20;
using Xunit;

public class MatrixTests
{
	/// <summary>
	/// Makes a request by the login current and renders a new matrix part for it.
	/// </summary>
	public static string Matrix(string login)
	{
		TestSite.Request("PREP\\" + login, "/Default.aspx", "", new StringWriter());
		return TestSite.Render(new PREPMatrixWebPart20());
	}

	[Fact]
	public void TheMatrixHasARowAndAColumnPerMemberAndLinksTheStudentsOwnIdeasTaskToUpload()
	{
		// Essay9 has no group in the site, so the matrix is rendered with a memberless assignment
		// beside Essay1.
		PREPWorkflow.PREPAssignment.Create(WorkflowTests.SiteWithIdeasOf(), AssignmentTests.Essay("Essay9"));
		string html = Matrix("alice");
		Assert.Contains(">\nEssay1</TD>", html.Replace("\r", ""));
		foreach (string login in new string[] { "alice", "bob", "carol" })
			Assert.Equal(2, (html.Replace("\r", "").Split(new string[] { "<TD>\n" + login + "</TD>" }, 0).Length - 1));
		Assert.Contains("PrepUploadDownload.aspx?assignmentName=Essay1&amp;ideasAuthorName=alice&amp;prepAction=upload", html);
		Assert.Contains("CLICK HERE TO UPLOAD", html);
		// alice's matrix links no action on bob's ideas.
		Assert.DoesNotContain("ideasAuthorName=bob", html);
		Assert.Contains("alt=\"Bob Brown: Create and upload an ideas document for assignment Essay1. Status: Not Started\"", html);
	}

	[Fact]
	public void UploadedIdeasAreLinkedForDownloadAndTheReviewersCellForCheckoutThenUpload()
	{
		WorkflowTests.SiteWithIdeasOf("alice");
		string html = Matrix("bob");
		Assert.Contains("fileName=ideas.doc&amp;assignmentName=Essay1&amp;ideasAuthorName=alice&amp;prepAction=download", html);
		Assert.Contains("fileName=ideas.doc&amp;assignmentName=Essay1&amp;ideasAuthorName=alice&amp;prepAction=checkout", html);
		// An author is never offered checkout of her own ideas.
		Assert.DoesNotContain("prepAction=checkout", Matrix("alice"));

		HandlerTests.Get("PREP\\bob", "fileName=ideas.doc&assignmentName=Essay1&ideasAuthorName=alice&prepAction=checkout");
		html = Matrix("bob");
		// After bob's checkout, his cell offers upload instead of checkout.
		Assert.DoesNotContain("prepAction=checkout", html);
		Assert.Contains("assignmentName=Essay1&amp;ideasAuthorName=alice&amp;prepAction=upload", html);
		// The apostrophe appears HTML-encoded as &#39;.
		Assert.Contains("Bob Brown reviewing Alice Adams&#39;s ideas. Status: In Progress", Matrix("carol"));
	}

	[Fact]
	public void EnableTraceWritesTheMatrixTraceLines()
	{
		WorkflowTests.SiteWithIdeasOf("alice");
		StringWriter trace = new StringWriter();
		TextWriterTraceListener listener = new TextWriterTraceListener(trace);
		// The listener is removed in finally so later tests do not write into this writer.
		Trace.Listeners.Add(listener);
		try
		{
			TestSite.Request("PREP\\bob", "/Default.aspx", "", new StringWriter());
			PREPMatrixWebPart20 part = new PREPMatrixWebPart20();
			part.TraceEnabled = true;
			TestSite.Render(part);
			Trace.Flush();
			Assert.Contains("PREPMatrix: ROW==COL rowUserLoginName=alice colUserLoginName=alice", trace.ToString());
			Assert.Contains("PREPMatrix: reviewTask.AssignmentName=Essay1 reviewTask.AssignedTo=bob", trace.ToString());
		}
		finally
		{
			Trace.Listeners.Remove(listener);
		}
	}
}
