/*
 * Tests PREPDocument's parsing of document URLs and its check of whose folder is a PREP folder.
 */
using PREPWorkflow;
using Xunit;

public class DocumentTests
{
	[Fact]
	public void GetDocInfoFromURLTakesLoginAssignmentAndFileFromAFourPartUrl()
	{
		PREPDocument.DocInfo di = PREPDocument.GetDocInfoFromURL("PREPDocuments/alice/Essay1/ideas.doc");
		Assert.True(di.IsValid);
		Assert.Equal("alice", di.IdeasAuthorLoginName);
		Assert.Equal("Essay1", di.AssignmentName);
		Assert.Equal("ideas.doc", di.FileName);

		// Only a URL of exactly four parts is valid; three parts or five parts are rejected.
		Assert.False(PREPDocument.GetDocInfoFromURL("PREPDocuments/alice/ideas.doc").IsValid);
		Assert.False(PREPDocument.GetDocInfoFromURL("PREPDocuments/alice/Essay1/old/ideas.doc").IsValid);
	}

	[Fact]
	public void IsPREPFolderHoldsForAGroupMembersFolderOnly()
	{
		TestSite.Reset();
		Assert.True(PREPDocument.IsPREPFolder(TestSite.Web("PREP\\alice"), "PREPDocuments/alice/Essay1"));
		// ina is not one of the group's members, so her folder does not count.
		Assert.False(PREPDocument.IsPREPFolder(TestSite.Web("PREP\\ina"), "PREPDocuments/ina/Essay1"));
	}
}
