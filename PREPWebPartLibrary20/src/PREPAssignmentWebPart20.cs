/*
 * Shows the PREP assignments in a repeater above a five-box form. CreateChildControls builds the
 * controls and binds the list on every request. Edit copies an assignment into the boxes and keeps
 * its name in a hidden field, and Save deletes that named assignment before creating the one typed
 * in, then adds tasks for the members of the matching role. Errors while binding, handling a
 * command or saving go HTML-encoded into the status label instead of being thrown.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using PREPWorkflow;

namespace PREPWebPartLibrary20
{
	/// <summary>
	/// Lists the PREP assignments with their Edit and Delete links, and creates an assignment with
	/// an ideas task for each member of the group named after it.
	/// </summary>
	[
		XmlRoot(Namespace="PREPWebPartLibrary20"),
		ToolboxData("<{0}:PREPAssignmentWebPart20 runat=server></{0}:PREPAssignmentWebPart20>")
	]
	public class PREPAssignmentWebPart20 : Microsoft.SharePoint.WebPartPages.WebPart
	{
		/// <summary>
		/// Names the task list that save_Click adds the ideas tasks to; it is read from the app
		/// settings when the part is constructed.
		/// </summary>
		private string prepTaskListName = ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"];

		Repeater assignmentList = null;
		TextBox assignmentName = null;
		TextBox description = null;
		TextBox assignedDate = null;
		TextBox ideasDueDate = null;
		TextBox reviewsDueDate = null;
		/// <summary>
		/// Carries the name of the assignment loaded by Edit through the postback; empty means Save
		/// adds a new assignment, otherwise Save replaces that one.
		/// </summary>
		HiddenField editedAssignment = null;
		Button save = null;
		Label status = null;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			this.Title = "PREP Assignments";
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			assignmentList = new Repeater();
			// With view state off the repeater keeps no items between requests, so it is bound
			// again in CreateChildControls on every request.
			assignmentList.EnableViewState = false;
			assignmentList.HeaderTemplate = new RepeaterHeader();
			assignmentList.ItemTemplate = new RepeaterColumn();
			assignmentList.FooterTemplate = new RepeaterFooter();
			assignmentList.ItemCommand += new RepeaterCommandEventHandler(assignmentList_ItemCommand);
			this.Controls.Add(assignmentList);

			assignmentName = AddTextBox();
			description = AddTextBox();
			assignedDate = AddTextBox();
			ideasDueDate = AddTextBox();
			reviewsDueDate = AddTextBox();

			editedAssignment = new HiddenField();
			this.Controls.Add(editedAssignment);

			save = new Button();
			save.Text = "Save";
			save.Click += new EventHandler(save_Click);
			this.Controls.Add(save);

			status = new Label();
			// View state is off so an error message appears only on the response to the request
			// that raised it.
			status.EnableViewState = false;
			this.Controls.Add(status);

			// Rebinding here, before postback events run, recreates the items so the repeater's
			// ItemCommand can fire.
			BindAssignments();
		}

		private TextBox AddTextBox()
		{
			TextBox box = new TextBox();
			this.Controls.Add(box);
			return box;
		}

		private void BindAssignments()
		{
			try
			{
				assignmentList.DataSource = PREPAssignment.PREPAssignment_Collection(SPControl.GetContextWeb(this.Context));
				assignmentList.DataBind();
			}
			catch (Exception ex)
			{
				// Encoded because the label writes its Text as markup.
				status.Text = string.Format("<b>{0}</b>", SPEncode.HtmlEncode(ex.Message));
			}
		}

		protected override void RenderWebPart(HtmlTextWriter output)
		{
			assignmentList.RenderControl(output);

			output.Write(HTMLTools.StartTable());
			RenderField(output, "Assignment Name", assignmentName);
			RenderField(output, "Description", description);
			RenderField(output, "Assigned", assignedDate);
			RenderField(output, "Ideas Due", ideasDueDate);
			RenderField(output, "Reviews Due", reviewsDueDate);
			output.Write(HTMLTools.StartRow() + HTMLTools.StartCol("colspan=\"2\""));
			editedAssignment.RenderControl(output);
			save.RenderControl(output);
			output.Write(HTMLTools.Break());
			status.RenderControl(output);
			output.Write(HTMLTools.EndCol() + HTMLTools.EndRow());
			output.Write(HTMLTools.EndTable());
		}

		private void RenderField(HtmlTextWriter output, string label, TextBox box)
		{
			output.Write(HTMLTools.StartRow() + HTMLTools.StartCol() + "<b>" + label + "</b>" + HTMLTools.EndCol() + HTMLTools.StartCol());
			box.RenderControl(output);
			output.Write(HTMLTools.EndCol() + HTMLTools.EndRow());
		}

		private void assignmentList_ItemCommand(object sender, RepeaterCommandEventArgs e)
		{
			try
			{
				SPWeb web = SPControl.GetContextWeb(this.Context);
				string name = (string)e.CommandArgument;

				if (e.CommandName == "Delete")
				{
					PREPAssignment.Delete(web, name);
					BindAssignments();
				}
				else if (e.CommandName == "Edit")
				{
					PREPAssignment assignment = new PREPAssignment(web, name);
					assignmentName.Text = assignment.AssignmentName;
					description.Text = assignment.Description;
					// Short date strings in the current culture, which is what DateTime.Parse in
					// save_Click reads back.
					assignedDate.Text = assignment.AssignedDate.ToShortDateString();
					ideasDueDate.Text = assignment.IdeasDueDate.ToShortDateString();
					reviewsDueDate.Text = assignment.ReviewsDueDate.ToShortDateString();
					editedAssignment.Value = assignment.AssignmentName;
				}
			}
			catch (Exception ex)
			{
				status.Text = string.Format("<b>{0}</b>", SPEncode.HtmlEncode(ex.Message));
			}
		}

		private void save_Click(object sender, EventArgs e)
		{
			try
			{
				SPWeb web = SPControl.GetContextWeb(this.Context);

				PREPAssignment assignment = new PREPAssignment();
				assignment.AssignmentName = assignmentName.Text;
				assignment.Description = description.Text;
				// An empty or unreadable date makes DateTime.Parse throw before anything is
				// deleted or created, so the stored assignment stays as it was.
				assignment.AssignedDate = DateTime.Parse(assignedDate.Text);
				assignment.IdeasDueDate = DateTime.Parse(ideasDueDate.Text);
				assignment.ReviewsDueDate = DateTime.Parse(reviewsDueDate.Text);

				if (editedAssignment.Value != "")
					PREPAssignment.Delete(web, editedAssignment.Value);
				PREPAssignment.Create(web, assignment);
				// Cleared so the next Save adds rather than replaces, until Edit is used again.
				editedAssignment.Value = "";

				// one ideas task for each member of the group named after the assignment
				PREPRole role = new PREPRole(web, assignment.AssignmentName);
				// Without a role of the assignment's name no tasks are created and the save still
				// counts as done.
				if (role.Exists)
				{
					SPList tasks = web.Lists[prepTaskListName];
					// Every save creates a task per member again, saves of an edited assignment
					// included.
					foreach (SPUserInfo member in role.Users)
						PREPTask.Create(web, tasks, assignment.AssignmentName, "", Utilities.GetLoginName(member.LoginName), web.Users[member.LoginName]);
				}

				BindAssignments();
			}
			catch (Exception ex)
			{
				status.Text = string.Format("<b>{0}</b>", SPEncode.HtmlEncode(ex.Message));
			}
		}
	}
}
