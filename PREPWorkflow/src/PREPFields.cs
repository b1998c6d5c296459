/*
 * String constants for the three task status values, a field caption, and the two document type
 * names used across the workflow.
 */
namespace PREPWorkflow
{
    public class PREPFields
    {
	    public const string NotStarted = "Not Started";
	    public const string InProgress = "In Progress";
	    public const string Completed = "Completed";
        public const string CheckedOutTo = "Checked Out To";

        public const string DocTypeIdeas = "Ideas";
	    public const string DocTypeReview = "Review";
    }
}
