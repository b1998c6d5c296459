/*
 * Checks that PREPRole reads an assignment's group, with its members, and handles a missing group.
 */
using Microsoft.SharePoint;
using PREPWorkflow;
using Xunit;

public class RoleTests
{
	[Fact]
	public void AnExistingGroupIsReadWithItsMembersFromTheContentDatabase()
	{
		TestSite.Reset();
		PREPRole role = new PREPRole(TestSite.Web("PREP\\ina"), "Essay1");
		Assert.True(role.Exists);
		Assert.Equal(4, role.ID);
		Assert.Equal("Students of Essay1", role.Description);
		Assert.Equal(3, role.Users.Count);
		// The member at index 1 is bob, with his full name, login and email.
		SPUserInfo bob = (SPUserInfo)role.Users[1];
		Assert.Equal("Bob Brown", bob.Name);
		Assert.Equal("PREP\\bob", bob.LoginName);
		Assert.Equal("bob@prep.test", bob.Email);
	}

	[Fact]
	public void AGroupThatDoesNotExistIsNotFound()
	{
		TestSite.Reset();
		PREPRole role = new PREPRole(TestSite.Web("PREP\\ina"), "Essay9");
		Assert.False(role.Exists);
		Assert.Null(role.Users);
		// Mailing the members of a group that does not exist completes without throwing.
		PREPRole.SendMailToMembers(TestSite.Web("PREP\\ina"), "Essay9", "PREP", "no members");
	}
}
