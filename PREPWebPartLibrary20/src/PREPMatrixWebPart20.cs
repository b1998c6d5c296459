/*
 * Renders a SharePoint web part that draws one HTML grid per assignment, with the members of the
 * role named after that assignment as both its rows and its columns. Each diagonal cell shows that
 * user's own ideas task: an upload link for the signed-in user while it is not started, or a
 * download link once the ideas document exists. Each other cell shows the review task in which the
 * row user reviews the column user's ideas. Tasks are read once per render and searched for every
 * cell, while documents are looked up cell by cell. RenderWebPart writes the whole string that
 * PREPMatrix returns, and any exception is logged, so a failure leaves the part blank instead of
 * breaking the page.
 */
using System;
using System.Collections;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

using PREPWorkflow;

namespace PREPWebPartLibrary20
{
	/// <summary>
	/// Summary description for PREPMatrixWebPart.
	/// </summary>
	[System.Xml.Serialization.XmlRoot(Namespace="PREPWebPartLibrary20")]
	[DefaultProperty("Text"), ToolboxData("<{0}:PREPMatrixWebPart20 runat=server></{0}:PREPMatrixWebPart20>")]
	public class PREPMatrixWebPart20 : Microsoft.SharePoint.WebPartPages.WebPart
	{
		/// <summary>
		/// Image file names passed to HTMLTools.Image, one per cell state; as static fields they
		/// are shared by every instance of the part.
		/// </summary>
		public struct PREPImages
		{
			public static string IdeasTask="ideas_task.gif";
			public static string MyIdeasTask="my_ideas_task.gif";
			public static string Document="doc.gif";
			public static string TaskNotStarted="black.gif";
			public static string TaskInProgress="yellow.gif";
			public static string MyTaskNotStarted="go_green.gif";
			public static string MyTaskInProgress="go_yellow.gif";
			public static string TaskCompleted="finished.gif";
		}

		/// <summary>
		/// Shared storage means one setting applies to every user of the page; when true,
		/// PREPMatrix writes its per-cell decisions to System.Diagnostics.Trace under the category
		/// "PREPMatrix".
		/// </summary>
		[
			Category("Settings"),
			DefaultValue(false),
			Description("Text Property"),
			Browsable(true),
			WebPartStorage(Storage.Shared),
			FriendlyName("Enable Trace")
		]
				public bool TraceEnabled
		{
			set
			{
				traceEnabled=value;
			}

			get
			{
				return traceEnabled;
			}
		}

		private bool	traceEnabled=false;

		/// <summary>
		/// These initializers run each time an instance is constructed, so the list names are
		/// whatever the application settings hold at that moment.
		/// </summary>
		private string prepDocLibraryName=ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"];
		private string prepTaskListName=ConfigurationSettings.AppSettings["PREPWorkflow.TaskList"];
		
		/// <summary>
		/// The username and password settings pass through Utilities.Decrypt as they are read,
		/// while the domain is kept as stored.
		/// </summary>
		private string privelegedUserID=Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Username"]);
		private string domain=ConfigurationSettings.AppSettings["PREPWorkflow.Domain"];
		private string password=Utilities.Decrypt(ConfigurationSettings.AppSettings["PREPWorkflow.Password"]);

		protected override void OnInit(EventArgs e)
		{
			// Runs the base initialization first, then sets the title to a constant.
			base.OnInit(e);
			/* Web Part initialization */
			this.Title = "PREP Matrix";
		}

		protected override void RenderWebPart(HtmlTextWriter output)
		{
			try 
			{
				// Nothing is written until PREPMatrix has built the full string, so an exception
				// part way through produces no partial table.
				output.Write(PREPMatrix());
			}
			catch(Exception ex)
			{
				Utilities.LogError("Cannot write PREPMatrix()",ex);
			}
		}

		/// <summary>
		/// This function generates the HTML code for this Web Part.
		/// </summary>
		/// <returns>String that is used to display table.</returns>
		private string PREPMatrix()
		{
			// Row, column and current user names all go through the same GetLoginName call, so the
			// equality tests below compare like with like.
			string currentUserName=Utilities.GetLoginName(Context.User.Identity.Name);
			SPWeb PREPWeb=SPControl.GetContextWeb(Context);
			SPList PREPDocLibrary=PREPWeb.Lists[prepDocLibraryName];
			// The task list is read once here; GetIdeasTask and GetReviewTask then search this
			// in-memory list for every cell instead of querying the list again.
			ArrayList prepTasks=PREPTask.PREPTask_Collection(PREPWeb.Lists[prepTaskListName]);

			// This global StringBuilder will be returned
			StringBuilder prepMatrix=new StringBuilder();

			// squareImage and mySB are reused from cell to cell; each branch assigns them before
			// it reads them.
			string squareImage="";
			StringBuilder mySB;
			// Each assignment becomes its own table, appended in the order the collection returns
			// them.
			ArrayList PREPAssignments=PREPAssignment.PREPAssignment_Collection(PREPWeb);

			// Starting foreach loop
			foreach(PREPAssignment assignment in PREPAssignments)
			{
				// The same role user list sets both the column order and the row order, so every
				// row has one cell per column header. An assignment with no such role has no matrix.
				PREPRole assignmentRole=new PREPRole(PREPWeb,assignment.AssignmentName);
				ArrayList usersList=assignmentRole.Users;
				if(usersList==null)
					continue;

				prepMatrix.Append(Environment.NewLine);
				prepMatrix.Append(HTMLTools.Comment("-=-=-= Begin PREP Matrix =-=-=-"));
							
				prepMatrix.Append(HTMLTools.StartTable("style=\"BORDER-RIGHT: black 1px solid; BORDER-TOP: black 1px solid; BORDER-LEFT: black 1px solid; WIDTH: 95%; BORDER-BOTTOM: black 1px solid; BORDER-COLLAPSE: collapse\" borderColor=black cellSpacing=0 rules=all align=center border=1"));

				// One extra column holds the row user names, so the title cell spans all columns;
				// for example, three users give colspan="4".
				int numberOfUsers=usersList.Count+1;
				prepMatrix.Append(HTMLTools.StartRow("style=\"FONT-WEIGHT: bold; BACKGROUND-COLOR: gold\""));
				prepMatrix.Append(HTMLTools.StartCol("colspan=\""+numberOfUsers+"\"")+SPEncode.HtmlEncode(assignment.AssignmentName)+HTMLTools.EndCol());
				prepMatrix.Append(HTMLTools.EndRow());

				prepMatrix.Append(HTMLTools.StartRow("style=\"FONT-WEIGHT: bold; BACKGROUND-COLOR: gold\""));
				// The first header cell sits above the column of row user names; the remaining
				// headers follow usersList order, which is also the cell order in every row.
				prepMatrix.Append(HTMLTools.StartCol()+"Ideas"+HTMLTools.EndCol());

				foreach(SPUserInfo someAssignmentUser in usersList)
				{
					prepMatrix.Append(HTMLTools.StartCol());
					prepMatrix.Append(SPEncode.HtmlEncode(Utilities.GetLoginName(someAssignmentUser.LoginName)));
					prepMatrix.Append(HTMLTools.EndCol());
				}
				
				prepMatrix.Append(HTMLTools.EndRow());

				// Toggles between 0 and 1 so rows alternate between the default background and
				// gainsboro, starting with the default.
				int bgcolor=0;
					
				// Starting foreach loop
				foreach(SPUserInfo rUser in usersList)
				{
					
					if(bgcolor==0)
					{
						prepMatrix.Append(HTMLTools.StartRow("vAlign=\"center\""));
						bgcolor=1;
					}
					else
					{
						prepMatrix.Append(HTMLTools.StartRow("vAlign=\"center\" style=\"BACKGROUND-COLOR: gainsboro\""));
						bgcolor=0;
					}

					string rowUserLoginName=Utilities.GetLoginName(rUser.LoginName);

					prepMatrix.Append(HTMLTools.StartCol());
					prepMatrix.Append(SPEncode.HtmlEncode(rowUserLoginName));
					prepMatrix.Append(HTMLTools.EndCol());

					// Starting foreach loop
					foreach(SPUserInfo cUser in usersList)
					{
						string colUserLoginName=Utilities.GetLoginName(cUser.LoginName);

						if(traceEnabled)
						{
							System.Diagnostics.Trace.WriteLine(
								"ALL USERS"+
								" rowUserLoginName="+rowUserLoginName+
								" colUserLoginName="+colUserLoginName+
								" rowUser.LoginName="+rUser.LoginName+
								" colUser.LoginName="+cUser.LoginName,"PREPMatrix");
						}

						prepMatrix.Append(HTMLTools.Comment("Begin User column"));
						// A cell is opened and closed for every column even when no task is found,
						// so the grid stays aligned with the header row.
						prepMatrix.Append(HTMLTools.StartCol("align=\"center\""));
						// If this matrix is on a user's column
						if(rUser.LoginName==cUser.LoginName)
						{

							if(traceEnabled)
							{
								System.Diagnostics.Trace.WriteLine(
									"ROW==COL"+
									" rowUserLoginName="+rowUserLoginName+
									" colUserLoginName="+colUserLoginName+
									" rowUser.LoginName="+rUser.LoginName+
									" colUser.LoginName="+cUser.LoginName,"PREPMatrix");
							}

							// On the diagonal the row user and column user are the same person, so
							// the cell shows that user's ideas task; if no such task exists, the
							// cell stays empty.
							PREPTask ideasTask=PREPTask.GetIdeasTask(prepTasks,assignment.AssignmentName,rowUserLoginName);
							if(ideasTask.Exists)
							{
								if(traceEnabled)
								{
									mySB=new StringBuilder();
									mySB.Append("ideasTask.AssignmentName="+ideasTask.AssignmentName);
									mySB.Append(" ideasTask.AssignedTo="+ideasTask.AssignedTo);
									mySB.Append(" ideasTask.DocumentAuthor"+ideasTask.DocumentAuthor);
									mySB.Append(" ideasTask.DocumentName"+ideasTask.DocumentName);
									mySB.Append(" ideasTask.Title"+ideasTask.Title);
									mySB.Append(" ideasTask.Status"+ideasTask.Status);
									System.Diagnostics.Trace.WriteLine(mySB.ToString(),"PREPMatrix");

								}

								// Check the task status
								if(ideasTask.Status==PREPFields.NotStarted)
								{
									// A not-started ideas task gets a link only in the signed-in
									// user's own row; it uploads with that user as
									// ideasAuthorName, and every other row shows a bare icon.
									string altText=ideasTask.Title+" Status: "+ideasTask.Status;
									if(rowUserLoginName==currentUserName)
									{
										squareImage=PREPImages.MyIdeasTask;
										altText=altText+". CLICK HERE TO UPLOAD.";
										mySB=new StringBuilder();
										// Each query value is URL-encoded on its own, and then the
										// whole URL is HTML-encoded because it is placed inside an
										// attribute.
										mySB.Append("<A href=\""+SPEncode.HtmlEncode(PREPWeb.Url+
											"/_layouts/PrepUploadDownload.aspx?assignmentName="+
											SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+
											SPEncode.UrlEncode(currentUserName)+"&prepAction=upload")+"\">");
										mySB.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
										mySB.Append("</a>"+Environment.NewLine);
										prepMatrix.Append(mySB.ToString());
									}
									else // This is not your own task
									{
										squareImage=PREPImages.IdeasTask;
										prepMatrix.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
									}
								}
								else // Document Has Been Uploaded
								{
									// Any status other than not started is treated as uploaded;
									// the ideas document is found by assignment and author, and if
									// it is absent the cell stays empty. Here colUserLoginName
									// equals rowUserLoginName.
									PREPDocument ideasDoc=PREPDocument.GetIdeasDoc(PREPWeb,assignment.AssignmentName,colUserLoginName);
									if(ideasDoc.Exists)
									{
										mySB=new StringBuilder();
										squareImage=PREPImages.Document;
										string altText=ideasDoc.FileName+": "+rUser.Name+"'s ideas.";
										string downloadPath=SPEncode.HtmlEncode(
											PREPWeb.Url+"/_layouts/PrepUploadDownload.aspx?fileName="+
											SPEncode.UrlEncode(ideasDoc.FileName)+
											"&assignmentName="+
											SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+
											SPEncode.UrlEncode(colUserLoginName)+"&prepAction=download");
										mySB.Append("<A href=\""+downloadPath+"\">");
										mySB.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
										mySB.Append("</A>"+Environment.NewLine);
										prepMatrix.Append(mySB.ToString());
									}

								}
							}
						}
						else // This column is NOT my own!
						{
							if(traceEnabled)
							{
								System.Diagnostics.Trace.WriteLine(
									"ROW!=COL"+
									" rowUserLoginName="+rowUserLoginName+
									" colUserLoginName="+colUserLoginName+
									" rowUser.LoginName="+rUser.LoginName+
									" colUser.LoginName="+cUser.LoginName,"PREPMatrix");
							}

							// Off the diagonal, the column user is passed as the ideas author and
							// the row user as the reviewer, matching the alt texts below; with no
							// such task, the cell stays empty.
							PREPTask reviewTask=PREPTask.GetReviewTask(prepTasks,assignment.AssignmentName,colUserLoginName,rowUserLoginName);
							if(reviewTask.Exists)
							{
								if(traceEnabled)
								{
									mySB=new StringBuilder();
									mySB.Append("reviewTask.AssignmentName="+reviewTask.AssignmentName);
									mySB.Append(" reviewTask.AssignedTo="+reviewTask.AssignedTo);
									mySB.Append(" reviewTask.DocumentAuthor"+reviewTask.DocumentAuthor);
									mySB.Append(" reviewTask.DocumentName"+reviewTask.DocumentName);
									mySB.Append(" reviewTask.Title"+reviewTask.Title);
									mySB.Append(" reviewTask.Status"+reviewTask.Status);
									System.Diagnostics.Trace.WriteLine(mySB.ToString(),"PREPMatrix");
								}

								string reviewStatus=reviewTask.Status;
								string altText;
								mySB=new StringBuilder();

								// Only the signed-in user's own row gets action links: not started
								// leads to checkout of the ideas document, in progress to a review
								// upload, and completed to a download of the review document.
								if(rowUserLoginName==currentUserName)
								{
									switch(reviewStatus)
									{
										case PREPFields.NotStarted:
											// The checkout link names the review task's
											// DocumentName and passes the column user as the ideas
											// author.
											mySB.Append("<A href=\""+SPEncode.HtmlEncode(PREPWeb.Url+"/_layouts/PrepUploadDownload.aspx?fileName="+SPEncode.UrlEncode(reviewTask.DocumentName)+"&assignmentName="+SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+SPEncode.UrlEncode(colUserLoginName)+"&prepAction=checkout")+"\">");
											squareImage=PREPImages.MyTaskNotStarted;
											altText=rUser.Name+" to review "+cUser.Name+"'s ideas. Status: "+reviewTask.Status+" CLICK HERE TO BEGIN";
											break;

										case PREPFields.InProgress:
											mySB.Append("<A href=\""+SPEncode.HtmlEncode(PREPWeb.Url+"/_layouts/PrepUploadDownload.aspx?assignmentName="+SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+SPEncode.UrlEncode(colUserLoginName)+"&prepAction=upload")+"\">");
											squareImage=PREPImages.MyTaskInProgress;
											altText=rUser.Name+" reviewing "+cUser.Name+"'s ideas. Status: "+reviewTask.Status+" CLICK HERE TO UPLOAD A REVIEW";
											break;

										case PREPFields.Completed:
											PREPDocument reviewDocument=PREPDocument.GetReviewDoc(PREPWeb,assignment.AssignmentName,colUserLoginName,rowUserLoginName);
											if(reviewDocument.Exists)
											{
												mySB.Append("<A href=\""+SPEncode.HtmlEncode(PREPWeb.Url+"/_layouts/PrepUploadDownload.aspx?fileName="+SPEncode.UrlEncode(reviewDocument.FileName)+"&assignmentName="+SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+SPEncode.UrlEncode(colUserLoginName)+"&prepAction=download")+"\">");
											}
											else
											{
												// A completed review with no stored document still
												// gets an anchor, pointing to "#", so the image is
												// wrapped the same way in both cases.
												mySB.Append("<A href=\"#\">");
											}
											squareImage=PREPImages.TaskCompleted;
											altText=rUser.Name+" reviewed "+cUser.Name+"'s ideas. Status: "+reviewTask.Status;
											break;

										// Any status other than the three handled here gets an
										// empty anchor, so the closing tag below has its opening tag.
										default:
											mySB.Append("<A href=\"#\">");
											squareImage=PREPImages.TaskNotStarted;
											altText="Task="+reviewTask.Title;
											break;
									}

									// Every case of the switch opens an anchor and sets altText,
									// so the image and closing tag always complete a well-formed
									// link.
									mySB.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
									mySB.Append("</a>"+Environment.NewLine);
									prepMatrix.Append(mySB.ToString());
								}
								else // This is not your own review
								{
									// In rows that are not the signed-in user's, not-started and
									// in-progress reviews show only a coloured icon with no link.
									switch(reviewStatus)
									{
										case PREPFields.NotStarted:
											squareImage=PREPImages.TaskNotStarted;
											altText=rUser.Name+" to review "+cUser.Name+"'s ideas. ";
											break;

										case PREPFields.InProgress:
											squareImage=PREPImages.TaskInProgress;
											altText=rUser.Name+" reviewing "+cUser.Name+"'s ideas. ";
											break;

										case PREPFields.Completed:
											PREPDocument reviewDocument=PREPDocument.GetReviewDoc(PREPWeb,assignment.AssignmentName,colUserLoginName,rowUserLoginName);
											if(reviewDocument.Exists)
											{
												mySB.Append("<A href=\""+SPEncode.HtmlEncode(PREPWeb.Url+"/_layouts/PrepUploadDownload.aspx?fileName="+SPEncode.UrlEncode(reviewDocument.FileName)+"&assignmentName="+SPEncode.UrlEncode(assignment.AssignmentName)+"&ideasAuthorName="+SPEncode.UrlEncode(colUserLoginName)+"&prepAction=download")+"\">");
											}
											else
											{
												mySB.Append("<A href=\"#\">");
											}
											squareImage=PREPImages.TaskCompleted;
											altText=rUser.Name+" reviewed "+cUser.Name+"'s ideas. ";
											break;

										default:
											squareImage=PREPImages.TaskNotStarted;
											altText="Task="+reviewTask.Title;
											break;
									}

									// The status is appended once after the switch for every case,
									// so the case texts end with ". " to leave room for it.
									altText=altText+"Status: "+reviewTask.Status;
									// Only the completed case opened an anchor in mySB, so only
									// then is the closing tag written; a link added to another
									// case must be closed here too.
									if(reviewStatus==PREPFields.Completed)
									{
										mySB.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
										mySB.Append("</a>"+Environment.NewLine);
										prepMatrix.Append(mySB.ToString());
									}
									else
									{
										prepMatrix.Append(HTMLTools.Image(squareImage,SPEncode.HtmlEncode(altText)));
									}
								}
							}
						}
						prepMatrix.Append(HTMLTools.Comment("End User column"));
						// Each cell ends with the same comment and closing tag whether or not
						// anything was drawn inside it.
						prepMatrix.Append(HTMLTools.EndCol());
					}// Closing foreach loop
					// Closes the row after exactly one cell for each user in usersList, plus the
					// leading name cell.
					prepMatrix.Append(HTMLTools.EndRow());
				}// Closing foreach loop

				prepMatrix.Append(HTMLTools.EndTable());
				// The empty line separates this assignment's table from the next.
				prepMatrix.Append(HTMLTools.EmptyLine());
				prepMatrix.Append(HTMLTools.Comment("-=-=-= End PREP Matrix =-=-=-"));

			} // Closing foreach loop

			// The result is empty when there are no assignments or when none of them has a role
			// user list.
			return prepMatrix.ToString();
		}
	}
}
