using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.Utilities;
using PREPWebPartLibrary20;
using PREPWorkflow;

namespace PREPWebPartLibrary20
{
	/// <summary>
	/// Item template for the assignment repeater. Each item emits one table row of six cells in the
	/// header's column order: name, three dates, edit, delete.
	/// </summary>
	public class RepeaterColumn : ITemplate
	{
		/// <summary>
		/// The binding handlers cast NamingContainer to RepeaterItem, so this template only works
		/// inside a Repeater.
		/// </summary>
		public void InstantiateIn(Control container)
		{
			Literal lit = new Literal();
			lit.Text = HTMLTools.StartRow();
			container.Controls.Add(lit);

			//add label for assignment name
			Label lblAssignment = new Label();
			// The label writes its own cell tags when bound, so no cell literals surround it here.
			lblAssignment.DataBinding += new EventHandler(lblAssignment_DataBinding);
			container.Controls.Add(lblAssignment);


			//add label for date info
			Label lblDates = new Label();
			// This one label emits three cells (assigned, ideas due, reviews due) when bound.
			lblDates.DataBinding += new EventHandler(lblDates_DataBinding);
			container.Controls.Add(lblDates);


			//add the edit link
			Literal startEdit = new Literal();
			startEdit.Text = HTMLTools.StartCol();
			container.Controls.Add(startEdit);

			LinkButton editLink = new LinkButton();
			editLink.DataBinding += new EventHandler(editLink_DataBinding);
			container.Controls.Add(editLink);

			Literal endEdit = new Literal();
			endEdit.Text = HTMLTools.EndCol();
			container.Controls.Add(endEdit);


			//add the delete link
			Literal startDel = new Literal();
			startDel.Text = HTMLTools.StartCol();
			container.Controls.Add(startDel);

			LinkButton delLink = new LinkButton();
			delLink.DataBinding += new EventHandler(delLink_DataBinding);
			container.Controls.Add(delLink);

			Literal endDel = new Literal();
			// This also closes the row opened by the first literal.
			endDel.Text = HTMLTools.EndCol() + HTMLTools.EndRow();
			container.Controls.Add(endDel);
		}


		private void lblAssignment_DataBinding(Object sender, EventArgs e)
		{
			// Get the Label control to bind the value to.
			Label l;
			l = (Label)sender;

			// Get the RepeaterItem object that contains the Label control 
			// by accessing the Label control's parent control.
			RepeaterItem container;
			container = (RepeaterItem)l.NamingContainer;

			// Set the Label's Text property to the value of the 
			// AssignmentName field of the data item that is bound to Container, HTML-encoded.
			l.Text = HTMLTools.StartCol() + SPEncode.HtmlEncode(Convert.ToString(DataBinder.Eval(container.DataItem, "AssignmentName"))) + HTMLTools.EndCol();
		}


		private void editLink_DataBinding(Object sender, EventArgs e)
		{
			// Get the editLink control to bind the value to.
			LinkButton l;
			l = (LinkButton)sender;

			// Get the RepeaterItem object that contains the LinkButton control 
			// by accessing the LinkButton control's parent control.
			RepeaterItem container;
			container = (RepeaterItem)l.NamingContainer;

			l.Text = "Edit";
			l.CommandName = "Edit";
			l.CausesValidation = false;
			// Edit and Delete both pass the assignment name as their argument, not the item index.
			l.CommandArgument = Convert.ToString(DataBinder.Eval(container.DataItem, "AssignmentName"));
		}

		private void delLink_DataBinding(Object sender, EventArgs e)
		{
			// Get the delete link control to bind the value to.
			LinkButton l;
			l = (LinkButton)sender;

			// Get the RepeaterItem object that contains the LinkButton control 
			// by accessing the LinkButton control's parent control.
			RepeaterItem container;
			container = (RepeaterItem)l.NamingContainer;

			string assignName = Convert.ToString(DataBinder.Eval(container.DataItem, "AssignmentName"));
			// Backslashes must be escaped before apostrophes. For O'Neil this gives O\'Neil. In
			// the reverse order the result is O\\'Neil, which ends the script string early.
			string jsAssignName = assignName.Replace("\\", "\\\\").Replace("'", "\\'");

			l.Text = "Delete";
			l.CommandName = "Delete";
			l.CausesValidation = false;
			l.CommandArgument = assignName;
			// Returning false from onclick cancels the LinkButton's postback when the user
			// declines the confirmation.
			l.Attributes.Add("onclick","javascript:if(confirm('Are you sure you want to delete assignment " + jsAssignName + "?')== false) return false;");
		}

		private void lblDates_DataBinding(Object sender, EventArgs e)
		{
			// Get the Label control to bind the value to.
			Label l;
			l = (Label)sender;

			// Get the RepeaterItem object that contains the Label control 
			// by accessing the Label control's parent control.
			RepeaterItem container;
			container = (RepeaterItem)l.NamingContainer;

			DateTime assignDateShort;
			// A null or DBNull field becomes an empty string, and Parse then throws
			// FormatException. The value is parsed with the current culture.
			assignDateShort = DateTime.Parse(Convert.ToString(DataBinder.Eval(container.DataItem, "AssignedDate")));

			// The time part is dropped, so 3/14/2008 17:30 shows as 3/14/2008 in en-US.
			l.Text = HTMLTools.StartCol() + assignDateShort.ToShortDateString() + HTMLTools.EndCol();

			DateTime ideasDueDateShort;
			ideasDueDateShort = DateTime.Parse(Convert.ToString(DataBinder.Eval(container.DataItem, "IdeasDueDate")));
			
			l.Text += HTMLTools.StartCol() + ideasDueDateShort.ToShortDateString() + HTMLTools.EndCol();

			DateTime reviewDueDateShort;
			reviewDueDateShort = DateTime.Parse(Convert.ToString(DataBinder.Eval(container.DataItem, "ReviewsDueDate")));
	
			l.Text += HTMLTools.StartCol() + reviewDueDateShort.ToShortDateString() + HTMLTools.EndCol();
		}
	}
}
