/*
 * Checks how PREPTask creates ideas and review tasks and finds them again by assignment, author
 * and reviewer. Titles and due dates come from the user's name and the assignment's dates.
 */
using System;
using System.Collections;
using Microsoft.SharePoint;
using PREPWorkflow;
using Xunit;

public class TaskTests
{
	[Fact]
	public void IdeasAndReviewTasksAreFoundByAssigneeAndAuthor()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		SPList tasks = web.Lists["PREP Tasks"];
		PREPAssignment.Create(web, AssignmentTests.Essay("Essay1"));
		// An empty file name makes an ideas task, here alice's own.
		PREPTask.Create(web, tasks, "Essay1", "", "alice", web.Users["PREP\\alice"]);
		// A file name makes a review task: bob reviews alice's ideas.doc.
		PREPTask.Create(web, tasks, "Essay1", "ideas.doc", "alice", web.Users["PREP\\bob"]);

		ArrayList all = PREPTask.PREPTask_Collection(tasks, "Essay1");
		Assert.Equal(2, all.Count);

		PREPTask ideas = PREPTask.GetIdeasTask(all, "Essay1", "alice");
		Assert.True(ideas.Exists);
		Assert.Equal("Alice Adams: Create and upload an ideas document for assignment Essay1.", ideas.Title);
		Assert.Equal(PREPFields.NotStarted, ideas.Status);
		// The ideas task is due on the assignment's ideas-due date and the review task on its
		// reviews-due date.
		Assert.Equal(new DateTime(2026, 12, 8), ideas.DueDate);
		Assert.False(PREPTask.GetIdeasTask(all, "Essay1", "bob").Exists);

		PREPTask review = PREPTask.GetReviewTask(all, "Essay1", "alice", "bob");
		Assert.True(review.Exists);
		Assert.Equal("bob", review.AssignedTo);
		Assert.Equal("Bob Brown: Review ideas.doc by alice for assignment Essay1.", review.Title);
		Assert.Equal(new DateTime(2026, 12, 15), review.DueDate);
		// A review is found only when both author and reviewer match, so swapping them finds
		// nothing.
		Assert.False(PREPTask.GetReviewTask(all, "Essay1", "alice", "alice").Exists);
		Assert.False(PREPTask.GetReviewTask(all, "Essay1", "bob", "alice").Exists);
	}

	[Fact]
	public void TheTasksOfAnAssignmentWithoutAGroupAreNone()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		SPList tasks = web.Lists["PREP Tasks"];
		PREPAssignment.Create(web, AssignmentTests.Essay("Essay7"));
		PREPTask.Create(web, tasks, "Essay7", "", "alice", web.Users["PREP\\alice"]);
		// The unfiltered collection holds Essay7's task, yet the collection filtered by Essay7 is
		// empty.
		Assert.Single(PREPTask.PREPTask_Collection(tasks));
		Assert.Empty(PREPTask.PREPTask_Collection(tasks, "Essay7"));
	}
}
