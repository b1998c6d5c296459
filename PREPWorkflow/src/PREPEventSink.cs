using System;
using System.Text;
using System.Collections;
using System.Xml;
using System.Configuration;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace PREPWorkflow
{
	/// <summary>
	/// This class derives from the BaseEventSink class and contains specific event handlers for our solution
	/// </summary>
	public class PREPEventSink: BaseEventSink
	{
		private Guid m_PREPListID = Guid.Empty;
		private WindowsIdentity m_Identity = null;
		private SPList m_list = null;

		private string prepDocLibraryName = ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"];
		private string prepTaskListName = ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"];
		private char[] slash = {'/'};
		private char[] backslash = {'\\'};
		private char[] pound = {'#'};

		private string userID;
		private string domain;
		private string password;

		/// <summary>
		/// Override the HandlerIdentity Property
		/// Impersonate the user in Web.Config instead of SharePoint AppPool
		/// </summary>
		protected override WindowsIdentity HandlerIdentity 
		{
			get 
			{
				// The identity is built once per instance and reused. If decryption or logon
				// throws, m_Identity stays null, so null is returned and the next access tries
				// again.
				if (m_Identity == null)  // use cached version?
				{
					// Enable impersonation 
					try 
					{
						userID   = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Username"]); 
						domain   = ConfigurationSettings.AppSettings["PREPWorkflow.Domain"];
						password = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Password"]);
						m_Identity = CreateIdentity(userID, domain, password);
					}
					catch (Exception ex)
					{
						// Only the user and domain are logged, never the password. userID may
						// still be null here if decrypting it was what failed.
						Utilities.LogError("PREPEventSink cannot impersonate (log in). userID=" + userID + 
							", domain=" + domain, ex);
					}
				}			
		
				return m_Identity;
			}
		}

		/// <summary>
		/// Determine which event to handle and its handler
		/// </summary>
		protected override void HandleEvent()
		{
			// Make sure the list exists
			try 
			{
				// A lookup failure is only logged. The event is still dispatched with m_list left
				// null.
				m_list = GetPREPList();
			}
			catch (Exception ex)
			{
				Utilities.LogError("GetPREPList() failed. ", ex);
			}

			// Only Delete, Insert and Update do any work. Every other event type is received and
			// ignored.
			switch (EventInfo.Type)
			{
				case SPListEventType.CheckIn:
					break;
				case SPListEventType.CheckOut:
					break;
				case SPListEventType.Copy:
					break;
				case SPListEventType.Delete:
					HandleDelete();
					break;
				case SPListEventType.Insert:
					HandleInsert();
					break;
				case SPListEventType.Move:
					break;
				case SPListEventType.UnCheckOut:
					break;
				case SPListEventType.Update:
					HandleUpdate();
					break;
			}

			// m_list is cleared after every event so the next event fetches it again, while
			// m_PREPListID stays cached across events.
			m_list = null;
		}


		///<summary>
		///  See if PREP task list exists, and create if necessary
		///</summary>
		private SPList GetPREPList()
		{
			SPList list = null;

			// A cached ID that no longer resolves throws SPException. The list is then recreated
			// under the current title and the new ID is cached.
			if (m_PREPListID != Guid.Empty)
			{
				try
				{
					// Make sure a vaild ID exists
					list = EventWeb.Lists[m_PREPListID];
				}
				catch(SPException)
				{
					list = CreatePREPList(GetPREPListTitle());
					m_PREPListID = list.ID;
				}
			}
			else
			{
				// Try to fetch the list by title first.
				// This way we don't have to find the list name in the SinkData
				// We can hard-code it in web.config instead.  Much quicker.
				string list_title = GetPREPListTitle();
				SPWeb web = EventWeb;
				try
				{
					// Looking up a missing title throws ArgumentException, which is the signal to
					// create the list.
					list = web.Lists[list_title];
				}
				catch(System.ArgumentException)
				{
					list = CreatePREPList(list_title);
				}

				m_PREPListID = list.ID;
			}

			return list;
		}


		///<summary>
		///  Create the PREP list in the web where this event sink lives
		///</summary>
		private SPList CreatePREPList(string listName)
		{
			SPWeb web = EventWeb;
			// The list is built from the Tasks template, with a description taken from the event's
			// title.
			Guid listGuid = web.Lists.Add(listName, "Task list for " + EventInfo.Title, SPListTemplateType.Tasks);
			SPList list = web.Lists[listGuid];

			// Add special fields
			list.Fields.Add("Document Name", SPFieldType.Text, true);
			// These field names are the keys that task items are read and written by, such as
			// "Document Name" and "AssignedTo Login". Renaming one here breaks those lookups.
			list.Fields.Add("Document Author", SPFieldType.Text, true);
			list.Fields.Add("Assignment Name", SPFieldType.Text, true);
			list.Fields.Add("AssignedTo Login", SPFieldType.Text, true);

			// Customize predefined default view
			SPView view = list.DefaultView;
			SPViewFieldCollection viewFields = view.ViewFields;
			viewFields.Add("Document Name");
			viewFields.Add("Document Author");
			viewFields.Add("Assignment Name");
			viewFields.Add("AssignedTo Login");

			viewFields.Delete("% Complete");
			// Changes to ViewFields are not saved until the view is updated.
			view.Update();

			return list;
		}


		/// <summary>
		/// The SinkData XML takes priority over the web.config setting. Its first ListName element
		/// anywhere in the document wins.
		/// </summary>
		private string GetPREPListTitle()
		{
			string title = null;

			// Try to get the list name from the SinkData
			if (EventInfo.SinkData != null && EventInfo.SinkData.Length > 0)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					// Malformed SinkData is swallowed by the empty catch, and the code falls back
					// to the config value.
					doc.LoadXml(EventInfo.SinkData);
					XmlNode node = doc.SelectSingleNode("//ListName");
					if (node != null)
						title = node.InnerText;
				}
				catch {}
			}

			// An empty ListName element gives "" rather than null, so it does not fall back to the
			// config value.
			if (title == null)
				title = prepTaskListName;

			return title;
		}


		/// <summary>
		/// Handle document INSERT event
		///</summary>
		private void HandleInsert()
		{
			// Did this insert come from Document Library?
			if (!DocTriggeredEvent())
				return;

			// DocumentInfo contains all the info we need about this document
			PREPDocument prep_doc = new PREPDocument(EventWeb, EventInfo);

			// The checks run from cheapest to most specific, and the handler leaves at the first
			// one that fails.
			if (!prep_doc.Exists)
				return;

			// Is this a PREP folder?  
			if (!PREPDocument.IsPREPFolder(EventWeb, prep_doc.Folder))
				return;

			// See if it's a new Ideas or Review document
			if (!PREPDocument.IsNewPREPDocument(EventWeb, prep_doc))
				return;

			string reviewAuthorLoginName = "";
			string fullUserLoginName;

			PREPTask task = new PREPTask();
			PREPTask i_task = new PREPTask();

			prep_doc.PREP = true;
			prep_doc.SPFileObject.Item["PREP"] = true;

			// Determine doc type
			if (prep_doc.IdeasAuthorLogin.ToUpper() == prep_doc.EventUserLogin.ToUpper())
			{
				prep_doc.DocType = PREPFields.DocTypeIdeas;
				prep_doc.SPFileObject.Item["DocType"] = PREPFields.DocTypeIdeas;
			}
			else
			{
				prep_doc.DocType = PREPFields.DocTypeReview;
				prep_doc.SPFileObject.Item["DocType"] = PREPFields.DocTypeReview;
			}
			// A single Update saves both the PREP and DocType fields.
			prep_doc.SPFileObject.Item.Update();

			// Fetch the PREP task list and assignment name
			PREPAssignment assignment = new PREPAssignment(EventWeb, prep_doc.AssignmentName);
			// This is a snapshot of the tasks for this assignment taken before any new tasks are
			// added.
			ArrayList taskList = PREPTask.PREPTask_Collection(m_list, assignment.AssignmentName);

			switch(prep_doc.DocType)
			{
				case PREPFields.DocTypeIdeas:
					// Mark Ideas task complete
					i_task = PREPTask.GetIdeasTask (taskList, assignment.AssignmentName, prep_doc.EventUserLogin);
					if (i_task.Exists)
					{
						i_task.SPListItemObject["Document Name"] = prep_doc.FileName;
						i_task.SPListItemObject["Status"] = PREPFields.Completed;
						i_task.SPListItemObject.Update();
					}

					try
					{
						// Create Review task and Review Document for each authorized reviewer
						// Incoming Prep Document must be an Ideas Document
						SPWeb web = EventWeb;
						// Reviewers are the members of the role named after the assignment. A
						// missing role throws, which is logged below, and no review tasks are
						// created.
						SPRole role = web.Roles[assignment.AssignmentName];
						SPUserCollection users = role.Users;
						foreach (SPUser user in users)
						{
							reviewAuthorLoginName = Utilities.GetLoginName(user.LoginName);
							fullUserLoginName = prep_doc.EventUserLogin;

							// The Ideas author never gets a review task for their own document.
							if (fullUserLoginName == reviewAuthorLoginName)
								continue;

							// An existing review task is skipped, so uploading the Ideas document
							// again does not create duplicate tasks.
							task = PREPTask.GetReviewTask (taskList, assignment.AssignmentName, fullUserLoginName, reviewAuthorLoginName);
							if (task.Exists)
								continue;

							// Create a Review task
							PREPTask.Create(EventWeb, m_list, assignment.AssignmentName, prep_doc.FileName, fullUserLoginName, user);

							// Create new, empty Review document
							PREPDocument rev_doc = PREPDocument.GetReviewDoc(EventWeb, assignment.AssignmentName, fullUserLoginName, reviewAuthorLoginName);
							if (rev_doc.Exists)
							{
								// Mark Review task Completed, now that we've got a Review Doc for this user/reviewer combo
								taskList = PREPTask.PREPTask_Collection(m_list, assignment.AssignmentName);
								PREPTask rev_task = PREPTask.GetReviewTask (taskList, assignment.AssignmentName, fullUserLoginName, reviewAuthorLoginName);
								rev_task.SPListItemObject["Status"] = PREPFields.Completed;
								rev_task.SPListItemObject.Update();
							}
						}	// foreach user
					}	
					catch (Exception ex)
					{
						// reviewAuthorLoginName holds the last reviewer reached before the
						// failure.
						Utilities.LogError("Cannot create PREP review tasks in method HandleInsert(). " + 
							"fileName=" + prep_doc.FileName + 
							", reviewAuthorLoginName=" + reviewAuthorLoginName +
							", EventUserLogin=" + prep_doc.EventUserLogin, ex);
					}
					break;

				case PREPFields.DocTypeReview:
					// Mark Review task complete
					task = PREPTask.GetReviewTask (taskList, assignment.AssignmentName, prep_doc.IdeasAuthorLogin, prep_doc.EventUserLogin);
					if (task.Exists)
					{
						task.SPListItemObject["Status"] = PREPFields.Completed;
						task.SPListItemObject.Update();

						// Check for entire Assignment complete, send notification to Instructors group
						// NOTE: Date Issued is set by Instructor.  If they never set it, 
						//   this comparison might get messed up from time to time.
						if (PREPAssignment.IsComplete(EventWeb, assignment.AssignmentName)) 
						{
							string subject = "PREP Assignment " + assignment.AssignmentName + " complete";
							string msg = subject + Environment.NewLine + Environment.NewLine;
							msg += PREPAssignment.StatusReport(EventWeb, assignment.AssignmentName, Environment.NewLine);
							PREPRole.SendMailToMembers(EventWeb, "Instructors", subject, msg);
						}
					}
					break;
			}
		}


		/// <summary>
		/// Delete all tasks related to the Ideas Document
		///</summary>
		private void HandleDelete()
		{
			// Check for active user
			try
			{
				// UrlBefore is used because after a delete only the old location describes the
				// file.
				PREPDocument.DocInfo info = PREPDocument.GetDocInfoFromURL(EventInfo.UrlBefore);
				if (info.IsValid)
				{
					// Was this a delete of a file in a PREP folder?
					if (PREPDocument.IsPREPFolder(EventWeb, "PREP Documents/" 
						+ info.IdeasAuthorLoginName + "/" + info.AssignmentName))
					{
						PREPTask.DeleteTasksRelatedToDocument(EventWeb, info.AssignmentName, info.FileName, info.IdeasAuthorLoginName);
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.LogError("Error in PREPEventSink.HandleDelete().", ex);
			}
		}


		/// <summary>
		/// Checkout of document being reviewed.
		///</summary>
		private void HandleCheckout()
		{
			PREPDocument prep_doc = new PREPDocument(EventWeb, EventInfo);

			SPListItemCollection tasks = m_list.Items;
			foreach (SPListItem task in tasks)
			{
				string assigneeLoginName = Utilities.GetLoginName((string)task["AssignedTo Login"]);
				// A task matches when both its assignee login and its document name equal those of
				// this event.
				if (prep_doc.EventUserLogin == assigneeLoginName &&
					prep_doc.FileName == (string)task["Document Name"])
				{
					task["Status"] = PREPFields.InProgress;
					task.Update();
				}
			}
		}


		/// <summary>
		/// Checkin of document being reviewed.
		///</summary>
		private void HandleCheckin()
		{
			PREPDocument prep_doc = new PREPDocument(EventWeb, EventInfo);

			SPListItemCollection tasks = m_list.Items;
			foreach (SPListItem task in tasks)
			{
				string assigneeLoginName = Utilities.GetLoginName((string)task["AssignedTo Login"]);
				if (prep_doc.EventUserLogin == assigneeLoginName &&
					prep_doc.FileName == (string)task["Document Name"])
				{
					task["Status"] = PREPFields.Completed;
					task.Update();
				}
			}
		}


		/// <summary>
		///  Document Update event handler
		///</summary>
		private void HandleUpdate()
		{
			try	
			{
				string fullUserLoginName = Utilities.GetLoginName(EventInfo.UserLoginName);
				// Saves made by the sink's own account, such as the metadata updates in
				// RestoreDocument, are ignored so they do not re-enter this handler.
				string sink_userName = userID = Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Username"]);

				if (fullUserLoginName == sink_userName)	// Ignore event sink saves
					return;

				// See if this event is triggered by the Document Library
				PREPDocument prep_doc = new PREPDocument(EventWeb, EventInfo);
				if (!prep_doc.Exists)
					return;

				// Is this a PREP task?
				if (!PREPDocument.IsPREPFolder(EventWeb, prep_doc.Folder))
					return;

				// Perform checks only if user is not the Ideas author
				string ideasAuthorLoginName = Utilities.GetLoginName(prep_doc.SPFileObject.Author.LoginName);

				PREPDocument.DocInfo info = PREPDocument.GetDocInfoFromURL(EventInfo.UrlAfter);
				ArrayList taskList = PREPTask.PREPTask_Collection(m_list, info.AssignmentName);
				PREPTask t = PREPTask.GetIdeasTask (taskList, info.AssignmentName, info.IdeasAuthorLoginName);

				string ideasDocName = t.DocumentName;
				// A file name equal to the Ideas task's document name identifies the Ideas
				// document.
				if (ideasDocName == info.FileName)
				{
					// Coming from Ideas folder
					if (fullUserLoginName != ideasAuthorLoginName) 
					{
						// Anyone other than the author who saves over the Ideas document has the
						// save rolled back.
						RestoreDocument(prep_doc, PREPFields.DocTypeIdeas);
					}
					else	// Make sure it's an Ideas document
					{
						prep_doc.SPFileObject.Item["PREP"] = true;
						prep_doc.SPFileObject.Item["DocType"] = PREPFields.DocTypeIdeas;
						prep_doc.SPFileObject.Item.Update();
					}
				}
				else	// Coming from Review folder
				{
					bool restoreDoc = false;
					bool isReviewDoc = false;
					foreach(PREPTask task in taskList)
					{
						// Only completed review tasks for this Ideas author are considered,
						// excluding the author's own task.
						if (task.DocumentAuthor != info.IdeasAuthorLoginName ||
							task.DocumentAuthor == task.AssignedTo ||	// ignore folder author
							task.Status != PREPFields.Completed)
							continue;

						// Get authorized reviewer doc from UrlAfter
						PREPDocument rev_doc = PREPDocument.GetReviewDoc(EventWeb, info.AssignmentName, info.IdeasAuthorLoginName, task.AssignedTo);

						// Does reviewer have a review doc in this folder?
						if (!rev_doc.Exists)
						{
							// A completed reviewer with no review document ends the search.
							if (fullUserLoginName != ideasAuthorLoginName) 
								restoreDoc = true;
							else 
								isReviewDoc = true;
							break;
						}

						// Is this the correct review doc?
						if (prep_doc.FileName != rev_doc.FileName)
							continue;

						if (fullUserLoginName != ideasAuthorLoginName) 
							restoreDoc = true;
						else
							isReviewDoc = true;
						break;
					}	// foreach task

					if (restoreDoc)
					{
						RestoreDocument(prep_doc, PREPFields.DocTypeReview);
					}
					else if (isReviewDoc)
					{
						prep_doc.SPFileObject.Item["PREP"] = true;
						prep_doc.SPFileObject.Item["DocType"] = PREPFields.DocTypeReview;
						prep_doc.SPFileObject.Item.Update();
					}
				}	// else this is a Review folder
			}
			catch(Exception ex)
			{
				Utilities.LogError(EventWeb, "Error in PREP Event Handler: HandleUpdate()", ex);
			}
		}


		/// <summary>
		/// Make sure the document came from a MOSS document library
		/// </summary>
		private bool DocTriggeredEvent()
		{
			try
			{
				// The folder is everything before the last "/". For example, "Lib/user1/A1/x.doc"
				// gives "Lib/user1/A1". A URL with no "/" makes Substring throw, which returns
				// false.
				SPFolder folder = EventWeb.GetFolder(EventInfo.UrlAfter.Substring(0, EventInfo.UrlAfter.LastIndexOf("/")));
				SPFileCollection files = folder.Files;
				// The indexer throws when no such file exists, which also returns false.
				SPFile file = files[EventInfo.UrlAfter];
				return true;
			}
			catch{}

			return false;
		}

		private void RestoreDocument(PREPDocument doc, string docType)
		{
			try
			{
				if (docType != PREPFields.DocTypeIdeas && docType != PREPFields.DocTypeReview)
					throw new Exception("docType must be either Ideas or Review.");

				using (SPWeb web = EventWeb)
				{
					SPFile f = web.GetFile(EventInfo.UrlAfter);
					// This restores the entry second from the end of the version collection. With
					// Count 3 that is index 1. With fewer than two entries the index is negative,
					// so this throws and the error is logged below.
					f.Versions.Restore(f.Versions.Count - 2);
				}

				using (SPWeb web = EventWeb)
				{
					// The file is fetched again after the restore before its PREP and DocType
					// fields are set.
					SPFile f = web.GetFile(EventInfo.UrlAfter);
					f.Item["PREP"] = true;
					f.Item["DocType"] = docType;
					f.Item.Update();
				}

				try
				{
					// Send email notification to document sender
					StringBuilder body = new StringBuilder();
					body.Append("File \"" + doc.FileName + "\" cannot be uploaded to SharePoint site \"" +
						EventWeb.Title + "\" (" + EventWeb.Url + ") in folder \"" + 
						doc.Folder + "\" because it would overwrite the " + docType + " Document in that folder. " +
						"Updates to the " + docType + " Document may only be done by the original author of the file. " + 
						Environment.NewLine + Environment.NewLine);
					body.Append("Please rename your file and upload it again." + 
						Environment.NewLine + Environment.NewLine);
					body.Append("This is a system-generated message.");
					// The notice goes to the user who last modified the file.
					Utilities.SendEmail("PREP", body.ToString(), doc.SPFileObject.ModifiedBy.Email);
			
					// A new, empty exception is passed only so that the notice is recorded in the
					// error log.
					Utilities.LogError(EventWeb, "Real User: " + Utilities.GetLoginName(EventInfo.UserLoginName) + 
						Environment.NewLine + Environment.NewLine + body.ToString() + Environment.NewLine, new Exception());
				}
				catch (Exception ex)
				{
					// A mail failure is logged and does not undo the restore.
					Utilities.LogError(EventWeb, "Email error in HandleUpdate()", ex);
				}
			}
			catch (Exception ex)
			{
				Utilities.LogError(EventWeb, "Error in RestoreDocument(). Document = " + doc.FileName, ex);
			}
		}
	}
}
