/*
 * Tests of PREPAssignment against a freshly reset site. They cover creating an assignment as three
 * items of the Events list and reading it back, refusing a duplicate name, and refusing to delete
 * an assignment that has tasks or an unreadable event.
 */
using System;
using System.Collections;
using Microsoft.SharePoint;
using PREPWorkflow;
using Xunit;

public class AssignmentTests
{
	/// <summary>
	/// Builds an unsaved assignment whose dates are 1, 8 and 15 December; other test classes reuse
	/// it.
	/// </summary>
	public static PREPAssignment Essay(string name)
	{
		PREPAssignment a = new PREPAssignment();
		a.AssignmentName = name;
		a.Description = "Write an essay";
		a.AssignedDate = new DateTime(2026, 12, 1);
		a.IdeasDueDate = new DateTime(2026, 12, 8);
		a.ReviewsDueDate = new DateTime(2026, 12, 15);
		return a;
	}

	[Fact]
	public void CreateWritesThreeEventsThatTheCollectionReadsBack()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		// Create returns the number of events it wrote, here 3, and the Events list holds exactly
		// those three items.
		Assert.Equal(3, PREPAssignment.Create(web, Essay("Essay1")));
		Assert.Equal(3, web.Lists["Events"].Items.Count);

		ArrayList assignments = PREPAssignment.PREPAssignment_Collection(web);
		PREPAssignment a = Assert.IsType<PREPAssignment>(Assert.Single(assignments));
		Assert.Equal("Essay1", a.AssignmentName);
		Assert.Equal("Write an essay", a.Description);
		Assert.Equal(new DateTime(2026, 12, 1), a.AssignedDate);
		Assert.Equal(new DateTime(2026, 12, 8), a.IdeasDueDate);
		Assert.Equal(new DateTime(2026, 12, 15), a.ReviewsDueDate);
		// No task has been created, so the assignment reports no data.
		Assert.False(a.HasData);
	}

	[Fact]
	public void CreateRefusesANameThatExists()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		PREPAssignment.Create(web, Essay("Essay1"));
		// The duplicate is rejected with a plain Exception before anything is written, so the
		// Events list still holds only the first assignment's three items.
		Exception e = Assert.Throws<Exception>(() => PREPAssignment.Create(web, Essay("Essay1")));
		Assert.Contains("already exists", e.Message);
		Assert.Equal(3, web.Lists["Events"].Items.Count);
	}

	[Fact]
	public void DeleteRemovesTheEventsUnlessTheAssignmentHasTasks()
	{
		TestSite.Reset();
		SPWeb web = TestSite.Web("PREP\\ina");
		PREPAssignment.Create(web, Essay("Essay1"));
		PREPAssignment.Create(web, Essay("Essay2"));
		// An ideas task for alice under Essay1 is what makes Essay1 undeletable, while Essay2
		// stays free of tasks.
		PREPTask.Create(web, web.Lists["PREP Tasks"], "Essay1", "", "alice", web.Users["PREP\\alice"]);

		Exception e = Assert.Throws<Exception>(() => PREPAssignment.Delete(web, "Essay1"));
		Assert.Contains("has tasks or documents", e.Message);
		// Delete returns the number of events it removed, 3, leaving only Essay1's events.
		Assert.Equal(3, PREPAssignment.Delete(web, "Essay2"));
		Assert.Equal("Essay1", ((PREPAssignment)Assert.Single(PREPAssignment.PREPAssignment_Collection(web))).AssignmentName);

		// an event the scan cannot read fails the data check instead of skipping it
		SPListItem given = web.Lists["Events"].Items[0];
		// After Essay2's deletion every remaining event belongs to Essay1, so Items[0] is one of
		// Essay1's events; nulling its date makes the next Delete throw, and all three events stay
		// in place.
		given["EventDate"] = null;
		given.Update();
		Assert.ThrowsAny<Exception>(() => PREPAssignment.Delete(web, "Essay1"));
		Assert.Equal(3, web.Lists["Events"].Items.Count);
	}
}
