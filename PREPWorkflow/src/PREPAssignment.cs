using System;
using Microsoft.SharePoint;
using System.Collections;
using System.Configuration;
using System.Text;


namespace PREPWorkflow
{
	/// <summary>
	/// Summary description for PREPAssignment.
	/// </summary>
	public class PREPAssignment
	{
		private string _AssignmentName;
		private string _Description;
		private bool _HasData;
		private System.DateTime _AssignedDate;
		private System.DateTime _IdeasDueDate;
		private System.DateTime _ReviewsDueDate;
		

		public PREPAssignment()
		{

		}

		public PREPAssignment(SPWeb PREPWeb, string PREPAssignment_Key)
		{
			// The whole events list is rebuilt on each lookup; if no assignment matches the key,
			// every field keeps its default (null names, DateTime.MinValue dates, HasData false).
			ArrayList assignmentsList = PREPAssignment_Collection(PREPWeb);
			foreach(PREPAssignment assignment in assignmentsList)
			{
				if (assignment.AssignmentName == PREPAssignment_Key)
				{
					this._AssignmentName = assignment.AssignmentName;
					this._Description = assignment.Description;
					this._HasData = assignment.HasData;
					this._AssignedDate = assignment.AssignedDate;
					this._IdeasDueDate = assignment.IdeasDueDate;
					this._ReviewsDueDate = assignment.ReviewsDueDate;
					break;
				}
			}
		}
		/// <summary>
		/// Builds one assignment per "Assignment Given" event, pairing it with the first "Ideas
		/// Due" and "Reviews Due" events of the same name. Any failure is logged and thrown again,
		/// so a partial list is never returned as the whole one.
		/// </summary>
		public static ArrayList PREPAssignment_Collection(SPWeb web)
		{
			ArrayList PREPAssignments = new ArrayList();
			string _docLibrary = ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"];
			string _taskList = ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"];

			try
			{
				// get events for assignments
				SPList evList = web.Lists["Events"];
				SPListItemCollection assignments = evList.Items;
				string assignmentName;
				string milestone;

				// iterate to find assignment
				foreach(SPListItem item in assignments)
				{
					// Events without a Milestone value give null here and are skipped rather than
					// throwing.
					milestone = (string)item["Milestone"];
					if (milestone == "Assignment Given")
					{
						// make new assignment
						PREPAssignment a = new PREPAssignment();
						assignmentName = (string)item["Assignment Name"];
						a.AssignmentName = assignmentName;

						/// set properties
						a.Description = (string)item["Description"];
						// The cast throws if EventDate is empty, which fails the whole scan through
						// the catch below.
						a.AssignedDate = (DateTime)item["EventDate"];

						// get ideas date
						foreach(SPListItem itemIdeas in assignments)
						{
							milestone = (string)itemIdeas["Milestone"];
							if (milestone == "Ideas Due")
							{
								string assignmentNameIdeas = (string)itemIdeas["Assignment Name"];
								if (assignmentNameIdeas == assignmentName)
								{
									// If no matching ideas event exists, IdeasDueDate stays at
									// DateTime.MinValue.
									a.IdeasDueDate = (DateTime)itemIdeas["EventDate"];
									break;
								}
							}
						}
						// get reviews date
						foreach(SPListItem itemReviews in assignments)
						{
							milestone = (string)itemReviews["Milestone"];
							if (milestone == "Reviews Due")
							{
								string assignmentNameReviews = (string)itemReviews["Assignment Name"];
								if (assignmentNameReviews == assignmentName)
								{
									a.ReviewsDueDate = (DateTime)itemReviews["EventDate"];
									break;
								}
							}
						}

						// determine whether tasks or documents exist for this assignment
						a.HasData = false;

						// check tasks
						ArrayList tasksList = PREPTask.PREPTask_Collection(web.Lists[_taskList]);
						// The task list is reread for every assignment, so cost grows with
						// assignments times tasks.
						foreach (PREPTask task in tasksList)
						{
							if (task.AssignmentName == assignmentName)
							{
								a.HasData = true;
								break;
							}
						}

						// check documents
						if (a.HasData == false)
						{
							// The folder is addressed by the library name with spaces removed,
							// e.g. "PREP Docs" becomes "PREPDocs".
							SPFolder doclib = web.Folders[_docLibrary.Replace(" ", "")];
							SPFileCollection docs = doclib.Files;

							foreach (SPFile file in docs)
							{
								// A case-insensitive substring match, so an assignment named "A1"
								// also counts files belonging to "A10".
								if (file.Name.ToUpper().IndexOf(assignmentName.ToUpper()) > -1)
									a.HasData = true;
							}
						}

						// add assignment to Collection
						PREPAssignments.Add(a);
					}
				}
			}
			catch(Exception e)
			{
				Utilities.LogError("Error in PREPAssignment_Collection().", e);
				throw;
			}

			return PREPAssignments;
		}

		#region Static Methods

		/// <summary>
		/// Writes the assignment as three events and returns how many were written; if one Update
		/// fails, the earlier events stay and the exception is rethrown.
		/// </summary>
		static public int Create(SPWeb web, PREPAssignment assignment)
		{
			int eventsCreated = 0;
			try
			{
				/// add assignment to workspace as 3 events
				
				// determine whether Events list exists
				ArrayList assignments;

				SPList events = web.Lists["Events"];

				// determine whether assignment exists
				assignments = PREPAssignment_Collection(web);
				// Names compare case-sensitively, so "Essay" and "essay" can both be created.
				foreach (PREPAssignment a in assignments)
				{
					if (a.AssignmentName == assignment.AssignmentName)
						throw new Exception("PREP Assignment " + assignment.AssignmentName + " already exists. Please choose another name.");
				}

				// add event for assignment
				SPListItemCollection assignmentEvents = events.Items;
				SPListItem assignmentEvent = assignmentEvents.Add();
				assignmentEvent["Title"] = assignment.AssignmentName + " - Assignment Given";
				assignmentEvent["Description"] = assignment.Description;
				// Events are written with "Begin" while the reader above takes "EventDate", so the
				// list must map both to the same field for the dates to round-trip.
				assignmentEvent["Begin"] = assignment.AssignedDate;
				assignmentEvent["Milestone"] = "Assignment Given";
				assignmentEvent["Assignment Name"] = assignment.AssignmentName;
				assignmentEvent.Update();
				eventsCreated++;


				// add ideas due event
				assignmentEvent = assignmentEvents.Add();
				assignmentEvent["Title"] = assignment.AssignmentName + " - Ideas Due";
				assignmentEvent["Description"] = assignment.Description;
				assignmentEvent["Begin"] = assignment.IdeasDueDate;
				assignmentEvent["Milestone"] = "Ideas Due";
				assignmentEvent["Assignment Name"] = assignment.AssignmentName;
				assignmentEvent.Update();
				eventsCreated++;

				// add reviews due event
				assignmentEvent = assignmentEvents.Add();
				assignmentEvent["Title"] = assignment.AssignmentName + " - Reviews Due";
				assignmentEvent["Description"] = assignment.Description;
				assignmentEvent["Begin"] = assignment.ReviewsDueDate;
				assignmentEvent["Milestone"] = "Reviews Due";
				assignmentEvent["Assignment Name"] = assignment.AssignmentName;
				assignmentEvent.Update();
				eventsCreated++;

			}
			catch(Exception e)
			{
				Utilities.LogError(web, "Error in PREPAssignment.Create().", e);
				// Rethrowing with "throw e" resets the stack trace to this method.
				throw e;
			}
			return eventsCreated;
		}

		/// <summary>
		/// Removes every event carrying this assignment name, but only when no tasks or matching
		/// documents exist; the return value is the number of events removed.
		/// </summary>
		static public int Delete(SPWeb web, string assignmentName)
		{
			ArrayList assignments;
			int eventsDeleted = 0;
			try
			{
				/// delete assignment from workspace deletes 3 events created for assignment
				// determine whether Events list exists
				SPList events = web.Lists["Events"];

				// determine whether assignment has tasks or documents 
				assignments = PREPAssignment_Collection(web);
				foreach (PREPAssignment a in assignments)
				{
					// An unknown name passes this check and simply deletes nothing.
					if (a.AssignmentName == assignmentName && a.HasData == true)
					throw new Exception("PREP Assignment " + assignmentName + " has tasks or documents. It cannot be deleted.");
				}

				// now delete assignment
				SPListItemCollection assignmentEvents = events.Items;
				// Runs backwards so deleting by index does not shift the items still to be
				// visited.
				for( int i = assignmentEvents.Count - 1; i>-1; i--)
				{
					SPListItem item = assignmentEvents[i];
					if ((string)item["Assignment Name"] == assignmentName)
					{
						assignmentEvents.Delete(i);
						eventsDeleted++;
					}
				}
			}
			catch(Exception e)
			{
				Utilities.LogError(web, "Error in PREPAssignment.Delete().", e);
				throw e;
			}
			return eventsDeleted;
		}

		/// <summary>
		/// An assignment with no tasks, or one whose check throws, reports not complete.
		/// </summary>
		public static bool IsComplete(SPWeb PREPWeb, string assignmentName)
		{
			/// assignment is complete if it has tasks and all of them are complete

			try
			{
				// determine whether there the assignment has tasks
				SPList tasks = PREPWeb.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]];
			
				// loop through tasks for the assignment, return false if any are not complete
				ArrayList taskList = PREPTask.PREPTask_Collection(tasks, assignmentName);
				if (taskList.Count == 0)
					return false;
				foreach (PREPTask task in taskList)
				{
					// The status text must equal "Completed" exactly, including case.
					if (task.Status != PREPFields.Completed)
						return false;
				}
			}
			catch (Exception e)
			{
				Utilities.LogError("Error in PREPAssignment.IsComplete()", e);
				return false;		
			}
			return true;
		}
		
		/// <summary>
		/// Returns an empty string when the assignment has no tasks. The site lines always end with
		/// Environment.NewLine while the rest uses the caller's newLine, so mixed line endings
		/// appear when they differ.
		/// </summary>
		public static string StatusReport(SPWeb PREPWeb, string assignmentName, string newLine)
		{
			string status = "";
			StringBuilder sb = new StringBuilder();
			try
			{
				// get tasklist
				SPList tasks = PREPWeb.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]];
			
				// loop through tasks for the assignment, add to status
				ArrayList taskList = PREPTask.PREPTask_Collection(tasks, assignmentName);
				if (taskList.Count == 0)
					return status;

				// add workspace to status
				sb.Append("Site: " + PREPWeb.Title + Environment.NewLine);
				sb.Append("URL:  " + PREPWeb.Url + Environment.NewLine + Environment.NewLine);

				sb.Append("Status of Assignment " + assignmentName + ":" + newLine + newLine);

				// add task info to status
				foreach (PREPTask task in taskList)
				{
					sb.Append("Task: " + task.Title + 
						" Status: " + task.Status + newLine + newLine);
				}
			}
			catch (Exception e)
			{
				Utilities.LogError("Error in PREPAssignment.StatusReport()", e);
				// On failure the partial report is returned with an error line appended, not
				// thrown.
				sb.Append(newLine + "Report not complete. Exiting with errors.");
				return sb.ToString();			
			}
			return sb.ToString();
		}
		#endregion

		#region Public Properties

		public string AssignmentName 
		{
			get { return _AssignmentName; }
			set { _AssignmentName = value; }
		}
		public string Description 
		{
			get { return _Description; }
			set { _Description = value; }
		}
		public bool HasData 
		{
			get { return _HasData; }
			set { _HasData = value; }
		}
		public System.DateTime AssignedDate 
		{
			get { return _AssignedDate; }
			set { _AssignedDate = value; }
		}
		public System.DateTime IdeasDueDate 
		{
			get { return _IdeasDueDate; }
			set { _IdeasDueDate = value; }
		}
		public System.DateTime ReviewsDueDate 
		{
			get { return _ReviewsDueDate; }
			set { _ReviewsDueDate = value; }
		}
		#endregion
	}
}
