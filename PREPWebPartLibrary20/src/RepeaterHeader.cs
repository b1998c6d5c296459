/*
 * Opens the assignment table for a repeater and writes its two header rows: a title row spanning
 * all six columns, then one bold heading per column. The footer template closes the table this one
 * opens.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PREPWorkflow;

namespace PREPWebPartLibrary20
{
	public class RepeaterHeader : ITemplate
	{
		public void InstantiateIn(Control container)
		{
			Literal lit = new Literal();
			// The six headings must stay in step with the six cells each RepeaterColumn row emits:
			// name, three dates, Edit and Delete.
			lit.Text = HTMLTools.StartTable() + HTMLTools.StartRow() + HTMLTools.StartCol("colspan=\"6\"") + HTMLTools.Literal("<b>PREP Assignment List</b>")+ HTMLTools.EndCol() + HTMLTools.EndRow() + HTMLTools.StartRow() + HTMLTools.StartCol() + "<b>Assignment Name</b>" + HTMLTools.EndCol();
			lit.Text+= HTMLTools.StartCol() + "<b>Assigned</b>" + HTMLTools.EndCol();
			lit.Text+= HTMLTools.StartCol() + "<b>Ideas Due</b>" + HTMLTools.EndCol();
			lit.Text+=  HTMLTools.StartCol() + "<b>Reviews Due</b>" + HTMLTools.EndCol();
			lit.Text+= HTMLTools.StartCol() + "<b>Edit</b>" +  HTMLTools.EndCol();
			lit.Text+= HTMLTools.StartCol() + "<b>Delete</b>" + HTMLTools.EndCol() + HTMLTools.EndRow();      
			container.Controls.Add(lit);
		}
	}
}
