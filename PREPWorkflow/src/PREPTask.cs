/*
 * Wraps items of a task list as PREPTask objects and manages the tasks of a review workflow in
 * which each participant gets one ideas task for their own document and review tasks for others'
 * documents. The static collection methods load every item into an ArrayList, the Get methods
 * search such a list by assignment and login names, Create adds a new item, and the Delete methods
 * remove or reset items by matching the loaded tasks. Matching relies on the "AssignedTo Login"
 * and "Document Author" columns holding plain login names, which Create writes. Every method
 * catches and logs its own exceptions, so callers receive an empty list, a default task or no
 * effect on failure.
 */
using System;
using System.Collections;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Configuration;

namespace PREPWorkflow
{
    public class PREPTask
    {
        private string _Title;
        private string _AssignedTo;
        private string _Status;
        private DateTime _StartDate;
        private DateTime _DueDate;
        private string _DocumentName;
        private string _DocumentAuthor;
        private string _AssignmentName;
        private SPListItem _SPListItemObject;
        private bool _Exists;

        public PREPTask()
        {

        }

        /// <summary>
        /// Copies column values from the item and marks the task as existing. If a string column
        /// cast throws, the outer catch logs it and Exists stays false, while fields assigned
        /// before the failure keep their values.
        /// </summary>
        public PREPTask(SPListItem listItem)
        {
            try
            {
                Title = (string)listItem["Title"];

                // AssignedTo is read from the plain login column rather than the "Assigned To"
                // user column, so it can be compared directly with login names.
                AssignedTo = (string)listItem["AssignedTo Login"];

                Status = (string)listItem["Status"];

                // Each date has its own try so a missing or non-date value leaves the field at
                // DateTime.MinValue instead of aborting the rest of the copy.
                try
                {
                    StartDate = (DateTime)listItem["Start Date"];
                }
                catch { }

                try
                {
                    DueDate = (DateTime)listItem["Due Date"];
                }
                catch { }

                DocumentName = (string)listItem["Document Name"];

                DocumentAuthor = (string)listItem["Document Author"];

                AssignmentName = (string)listItem["Assignment Name"];

                SPListItemObject = listItem;

                this.Exists = true;

            }
            catch (Exception e1)
            {
                Utilities.LogError(listItem.ParentList.ParentWeb, "Error in PREPTask(SPListItem listItem) ", e1);
            }

        }

        // prepTaskList - the task list
        // returns - all of the tasks in the prepTaskList
        public static ArrayList PREPTask_Collection(SPList prepTaskList)
        {
            ArrayList PREPTasks = new ArrayList();

            try
            {
                SPListItemCollection listItems = prepTaskList.Items;

                // The constructor never throws, so exactly one entry is added per item in
                // enumeration order; the Delete methods depend on this to use list positions as
                // item indexes.
                foreach (SPListItem listItem in listItems)
                {
                    PREPTask task = new PREPTask(listItem);
                    PREPTasks.Add(task);
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError(prepTaskList.ParentWeb, "Error in PREPTask_Collection. ", e1);
            }

            return PREPTasks;
        }

        // prepTaskList - the task list
        // assignmentName - the name of the assignment to filter on
        // returns - all of the tasks in the prepTaskList that are also in the assignment
        public static ArrayList PREPTask_Collection(SPList prepTaskList, string assignmentName)
        {
            ArrayList PREPTasks = new ArrayList();

            try
            {
                // Tasks are collected only when a PREPRole built from the web and assignment name
                // reports Exists; otherwise the list is returned empty.
                PREPRole prepRole = new PREPRole(prepTaskList.ParentWeb, assignmentName);

                if(prepRole.Exists == true)
                {
                    SPListItemCollection listItems = prepTaskList.Items;

                    foreach (SPListItem listItem in listItems)
                    {
                        string assignName = (string)listItem["Assignment Name"];
                        // A null or empty assignment column never matches, so calling with an
                        // empty assignmentName returns no tasks.
                        if ((assignName != null) && (assignName != "") && (assignName == assignmentName))
                        {
                            PREPTask task = new PREPTask(listItem);
                            PREPTasks.Add(task);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError(prepTaskList.ParentWeb, "PREPTask_Collection(SPList prepTaskList, string assignmentName). assignmentName=" + assignmentName, e1);
            }

            return PREPTasks;
        }

        /// <summary>
        /// An ideas task is the one where the assignee is also the document author. The first such
        /// match is returned with Exists set to true; if none matches, a blank task with Exists
        /// false is returned.
        /// </summary>
        public static PREPTask GetIdeasTask(ArrayList prepTasks, string assignmentName, string userLoginName)
        {
            PREPTask prepTask = new PREPTask();
            prepTask.Exists = false;

            try
            {
                foreach (PREPTask ptask in prepTasks)
                {
                    if ((ptask.AssignmentName == assignmentName) && (ptask.AssignedTo == userLoginName) && (ptask.DocumentAuthor == ptask.AssignedTo))
                    {
                        prepTask = ptask;
                        prepTask.Exists = true;
                        return prepTask;
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError("Error in PREPTask.GetIdeasTask", e1);
            }

            return prepTask;

        }

        /// <summary>
        /// Finds the task in which reviewAuthorLoginName reviews the document of
        /// ideasAuthorLoginName. When the two names are equal nothing can match, since that would
        /// be the author's own ideas task. The returned match keeps the Exists value set by its
        /// constructor; the no-match result has Exists false.
        /// </summary>
        public static PREPTask GetReviewTask(ArrayList prepTasks, string assignmentName, string ideasAuthorLoginName, string reviewAuthorLoginName)
        {
            PREPTask prepTask = new PREPTask();
            prepTask.Exists = false;

            try
            {
                foreach (PREPTask ptask in prepTasks)
                {
                    if ((ptask.AssignmentName == assignmentName) && (ptask.AssignedTo == reviewAuthorLoginName) && (ptask.DocumentAuthor == ideasAuthorLoginName) && (ideasAuthorLoginName != reviewAuthorLoginName))
                    {
                        prepTask = ptask;
                        return prepTask;
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError("Error in PREPTask.GetReviewTask", e1);
            }

            return prepTask;

        }

        public static void Create(SPWeb PREPWeb, SPList PREPList, string assignmentName, string docName, string docAuthorLoginName, SPUser user)
        {
            try
            {
                PREPAssignment prepa = new PREPAssignment(PREPWeb, assignmentName);

                // RowLimit 1 keeps the query result to at most one row; the new item is added
                // through that small collection rather than through PREPList.Items, which would
                // load all items.
                SPQuery query = new SPQuery();
                query.RowLimit = 1;

                string userAssignment = "";
                // A user with an empty display name is labelled by the document author's login in
                // the title.
                if (user.Name == "")
                    userAssignment = docAuthorLoginName;
                else
                    userAssignment = user.Name;

                SPListItem listItem = PREPList.GetItems(query).Add();

                string loginName = Utilities.GetLoginName(user.LoginName);

                // The task type depends on whether the assignee is the document author. For
                // example, with display name "U1" whose login equals the author, the title becomes
                // "U1: Create and upload an ideas document for assignment A1." and it runs from
                // the assignment date to the ideas due date; otherwise it is a review task running
                // from the ideas due date to the reviews due date.
                if (docAuthorLoginName == loginName)
                {
                    listItem["Title"] = userAssignment + ": Create and upload an ideas document for assignment " + assignmentName + ".";
                    listItem["Start Date"] = prepa.AssignedDate;
                    listItem["Due Date"] = prepa.IdeasDueDate;
                }
                else
                {
                    listItem["Title"] = userAssignment + ": Review " + docName + " by " + docAuthorLoginName + " for assignment " + assignmentName + ".";
                    listItem["Start Date"] = prepa.IdeasDueDate;
                    listItem["Due Date"] = prepa.ReviewsDueDate;
                }

                listItem["Assigned To"] = user;
                listItem["Status"] = PREPFields.NotStarted;
                listItem["Document Name"] = docName;
                listItem["Document Author"] = docAuthorLoginName;
                // The assignment name is taken from the loaded PREPAssignment, not from the
                // argument.
                listItem["Assignment Name"] = prepa.AssignmentName;
                // This plain login is what the constructor reads back into AssignedTo for later
                // matching.
                listItem["AssignedTo Login"] = loginName;

                listItem.Update();
            }
            catch (Exception e1)
            {
                Utilities.LogError(PREPWeb, "Cannot create PREP task in PREPTask.Create(). assignmentName=" + assignmentName + " docAuthorLoginName=" + docAuthorLoginName + " user=" + user.LoginName, e1);
            }
        }
        
        // Deletes the tasks assigned to the user in the task list
        public static void DeleteTasksAssignedToUser(SPWeb PREPWeb, string assignmentName, string currentUserLoginName)
        {
            try
            {
                // The task list is looked up by the name in the PREPWorkflow.TaskList app setting.
                SPList PREPTaskList = PREPWeb.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]];

                ArrayList prepTasks = PREPTask.PREPTask_Collection(PREPTaskList);

                // Remove tasks that are assigned to the user
                for (int z = (prepTasks.Count - 1); z > -1; z--)
                {
                    PREPTask prepTask = (PREPTask)prepTasks[z];

                    if ((prepTask.AssignmentName == assignmentName) && (prepTask.AssignedTo == currentUserLoginName))
                    {
                        PREPTaskList.Items.Delete(z);
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError(PREPWeb, "Cannot delete PREP task in PREPTask.DeleteTasksAssignedToUser(). currentUserLoginName=" + currentUserLoginName + ", assignmentName=" + assignmentName, e1);
            }

        }

        // Deletes the tasks related to the user's documents in the task list
        public static void DeleteTasksRelatedToUser(SPWeb PREPWeb, string assignmentName, string currentUserLoginName)
        {
            try
            {
                SPList PREPTaskList = PREPWeb.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]];

                ArrayList prepTasks = PREPTask.PREPTask_Collection(PREPTaskList);

                // Remove tasks that are related to the user
                for (int z = (prepTasks.Count - 1); z > -1; z--)
                {
                    PREPTask prepTask = (PREPTask)prepTasks[z];

                    // This removes every task on documents by the user in the assignment, both the
                    // user's own ideas task and others' reviews of that document.
                    if ((prepTask.AssignmentName == assignmentName) && (prepTask.DocumentAuthor == currentUserLoginName))
                    {
                        PREPTaskList.Items.Delete(z);
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError(PREPWeb, "Cannot delete PREP task in PREPTask.DeleteTasksRelatedToUser(). currentUserLoginName=" + currentUserLoginName + ", assignmentName=" + assignmentName, e1);
            }

        }

        // Deletes the review tasks related to the document and resets the author's own task
        public static void DeleteTasksRelatedToDocument(SPWeb PREPWeb, string assignmentName, string documentName, string ideasAuthorLoginName)
        {
            try
            {
                SPList PREPTaskList = PREPWeb.Lists[ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"]];
                ArrayList prepTasks = PREPTask.PREPTask_Collection(PREPTaskList);

                // Remove tasks that are related to the document
                for (int z = (prepTasks.Count - 1); z > -1; z--)
                {
                    PREPTask prepTask = (PREPTask)prepTasks[z];

                    // Only tasks on this one document by this author in this assignment are
                    // touched.
                    if ((prepTask.AssignmentName == assignmentName) && (prepTask.DocumentName == documentName) && (prepTask.DocumentAuthor == ideasAuthorLoginName))
                    {
                        // The author's own ideas task is kept and set back to Not Started through
                        // its stored list item, so the author can submit again; every review task
                        // on the document is deleted.
                        if (prepTask.AssignedTo == prepTask.DocumentAuthor)
                        {
                            prepTask.SPListItemObject["Status"] = PREPFields.NotStarted;
                            prepTask.SPListItemObject.Update();
                        }
                        else
                        {
                            PREPTaskList.Items.Delete(z);
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Utilities.LogError(PREPWeb, "Cannot delete PREP task in PREPTask.DeleteTasksRelatedToDocument(). documentName=" + documentName + ", assignmentName=" + assignmentName, e1);
            }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public string AssignedTo
        {
            get { return _AssignedTo; }
            set { _AssignedTo = value; }
        }
        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        public DateTime DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; }
        }
        public string DocumentName
        {
            get { return _DocumentName; }
            set { _DocumentName = value; }
        }
        public string DocumentAuthor
        {
            get { return _DocumentAuthor; }
            set { _DocumentAuthor = value; }
        }
        public string AssignmentName
        {
            get { return _AssignmentName; }
            set { _AssignmentName = value; }
        }
        public SPListItem SPListItemObject
        {
            get { return _SPListItemObject; }
            set { _SPListItemObject = value; }
        }
        /// <summary>
        /// True only for tasks loaded from a list item without error, or for a match returned by
        /// GetIdeasTask.
        /// </summary>
        public bool Exists
        {
            get { return _Exists; }
            set { _Exists = value; }
        }
    }
}
