/*
 * Closes the assignment table with a final row whose single cell spans all six columns and holds a
 * horizontal rule, then ends the table.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PREPWorkflow;

namespace PREPWebPartLibrary20
{
	public class RepeaterFooter : ITemplate
	{
		public void InstantiateIn(Control container)
		{
			Literal lit = new Literal();
			lit.Text = HTMLTools.StartRow() + HTMLTools.StartCol("colspan=\"6\"") + HTMLTools.HorozontalRule() + HTMLTools.EndCol() + HTMLTools.EndRow() + HTMLTools.EndTable();
			container.Controls.Add(lit);
	    }
	}
}
