using System;
using Microsoft.SharePoint;
using System.Collections;
using System.Configuration;

namespace PREPWorkflow
{
	/// <summary>
	/// Summary description for PREPDocument.
	/// </summary>
	public class PREPDocument
	{
		private string _FileName; // short name of file only without path
		private string _AssignmentName; // assignment the document belongs to
		private string _EventUserLogin; // login of user who has saved document
		private string _EventUserName; // name of user who has saved document
		private string _IdeasAuthorLogin; // ideas document author
		private string _Folder; // folder for this file
		private SPFile _SPFileObject; // the actual spfile object this PREPFile represents.
		private bool _PREP; // document property to determine whether it is a PREP doc
		private string _DocType; // document property to determine whether it is an ideas or review document
		private bool _Exists; // flag to determine whether document exists

		/// <summary>
		/// Parts of a document URL of the form library/login/assignment/file; IsValid is false when
		/// the URL has any other shape.
		/// </summary>
		public struct DocInfo
		{
			public string FileName;
			public string AssignmentName;
			public string IdeasAuthorLoginName;
			public bool IsValid;
		}


		public PREPDocument()
		{
		}

		public PREPDocument(SPFile thisFile)
		{
			/// create a PREPDocument using an SPFile object

			try
			{
				// make new item from file
				SPListItem theItem = thisFile.Item;

				// get Docinfo struct for this file
				DocInfo di = GetDocInfoFromURL(thisFile.Url);

				// Files outside the login/assignment folder depth are marked as not existing, and
				// their other fields stay null.
				if (!di.IsValid)
				{
					this.Exists = false;
					return;
				}
				
				this._IdeasAuthorLogin = di.IdeasAuthorLoginName;
				this._AssignmentName = di.AssignmentName;
				
				/// get whether document is PREP document, use PREP property if defined
				try
				{
					// The cast throws when the column is missing or empty, and that is read as not
					// a PREP document.
					this._PREP = (bool)theItem["PREP"];
				}
				catch
				{
					this._PREP = false;
				}


				// get type of file if defined
				try
				{
					this._DocType = theItem["DocType"].ToString();
				}
				catch
				{
					this._DocType = "";
				}


				this._FileName = thisFile.Name;
				this._Folder = thisFile.ParentFolder.Url;
				this._SPFileObject = thisFile;
				this._Exists = true;
			}
			catch(Exception e)
			{
				// On an unexpected error Exists is left false by default, so callers can still
				// rely on it.
				Utilities.LogError(thisFile.ParentFolder.ParentWeb, "Error in PREPDocument(SPFile thisFile)", e);
			}
		}
		
		public PREPDocument(SPWeb EventWeb, SPListEvent theEvent)
		{
			/// create a PREPDocument using an SPListEvent

			try
			{
				// get the folder for the event file
				SPFolder folder = EventWeb.GetFolder(theEvent.UrlAfter.Substring(0, theEvent.UrlAfter.LastIndexOf("/")));

				// get a file from folder for the event file url
				SPFileCollection files = folder.Files;
				SPFile thisFile = files[theEvent.UrlAfter];
				SPListItem theItem = thisFile.Item;


				// get Docinfo struct for this file
				DocInfo di = GetDocInfoFromURL(thisFile.Url);

				if (!di.IsValid)
				{
					this.Exists = false;
					return;
				}
				
				this._IdeasAuthorLogin = di.IdeasAuthorLoginName;
				this._AssignmentName = di.AssignmentName;
				
				/// get whether document is PREP document, use PREP property if defined
				try
				{
					this._PREP = (bool)theItem["PREP"];
				}
				catch
				{
					this._PREP = false;
				}


				// get type of file if defined
				try
				{
					this._DocType = theItem["DocType"].ToString();
				}
				catch
				{
					this._DocType = "";
				}

				/// other info from event
				this._FileName = thisFile.Name;
				this._Folder = thisFile.ParentFolder.Url;
				this._EventUserLogin = Utilities.GetLoginName(theEvent.UserLoginName);
				// An empty display name falls back to the login, so EventUserName is never left
				// empty when the event has a login.
				if(theEvent.UserDisplayName != "")
					this._EventUserName = theEvent.UserDisplayName;
				else
					this._EventUserName = this._EventUserLogin;
				
				this._SPFileObject = thisFile;
				this._Exists = true;
			}
			catch(Exception e)
			{
				this._Exists = false;
				Utilities.LogError(EventWeb, "Error in PREPDocument(SPWeb EventWeb, SPListEvent theEvent)", e);
			}
		}

		/// <summary>
		/// Copies the file in its own folder as name_identifier_random.ext and returns the new URL,
		/// or an empty string if the copy fails, e.g. "essay.doc" with "rev" becomes
		/// "essay_rev_&lt;8 chars&gt;.doc".
		/// </summary>
		public string CopyToNewName(string identifier)
		{
			string newName = "";
			
			try
			{
				// get folder name
				string folderName = SPFileObject.ParentFolder.Url;

				// get file name
				string fname = FileName.Substring(0, FileName.LastIndexOf("."));

				// get file extension
				string fExt = FileName.Substring(fname.Length + 1, FileName.Length - fname.Length - 1);

				// add identifier and random string to file name and create new file
				newName = folderName + "/" + fname + "_" + identifier + "_" + Utilities.GetRandomString(8) + "." + fExt;
				SPFileObject.CopyTo(newName);
			}
			catch(Exception e)
			{
				newName = "";
				Utilities.LogError(SPFileObject.Item.ParentList.ParentWeb, "Error in Utilities.CopyToNewName(). identifier= " + identifier, e);
			}
			return newName;
		}

		
		#region Static Methods
		
		/// <summary>
		/// Every file is wrapped, including those with Exists false, so callers must filter on
		/// Exists or on the fields they test.
		/// </summary>
		public static ArrayList PREPDocument_Collection(SPFolder folder)
		{
			// returns an ArrayList of all PREPDocuments in an SPFolder

			ArrayList PREPDocuments = new ArrayList();
			try
			{
				if(folder.Exists)
				{

					// get files
					SPFileCollection files = folder.Files;
		
					// loop the files to make new PREPDocument
					foreach(SPFile file in files)
					{
						PREPDocument prepDocument = new PREPDocument(file);
						PREPDocuments.Add(prepDocument);				
					}
				}
			}
			catch(Exception e)
			{
				Utilities.LogError(folder.ParentWeb, "Error in PREPDocument_Collection(SPFolder folder) ", e);
			}
			return PREPDocuments;
		}

		public static PREPDocument GetIdeasDoc(SPWeb PREPWeb, string assignmentName, string userLoginName)
		{
			/// checks for ideas document for an assignment in a user's doc lib folder

			PREPDocument doc = new PREPDocument();
			doc.Exists = false;
			
			try
			{
				string _docLibrary = ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"].Replace(" ","");
				SPFolder folder = PREPWeb.GetFolder(_docLibrary + "/" + userLoginName + "/" + assignmentName);
				
				if(folder.Exists)
				{
					ArrayList IdeasDocs = PREPDocument_Collection(folder);
					foreach(PREPDocument d in IdeasDocs)
					{
						// The folder owner, the URL's login segment and the file author must all
						// be the same user.
						if(d.IdeasAuthorLogin == userLoginName && d.PREP &&
							(Utilities.GetLoginName(d.SPFileObject.Author.LoginName) == userLoginName))
						{
							doc = d;
							doc.Exists = true;
							return doc;
						}
					}
				}

			}
			catch(Exception e)
			{
				Utilities.LogError(PREPWeb, "Error in PREPDocument.GetIdeasDoc() ", e);
			}
			return doc;
		}

		public static PREPDocument GetReviewDoc(SPWeb PREPWeb, string assignmentName, string ideasAuthorLoginName, string reviewAuthorLoginName)
		{
			/// checks for review document for an assignment in a another user's doc lib folder to
			/// make sure we do not c copy the doc in the same folder

			PREPDocument doc = new PREPDocument();
			doc.Exists = false;
			
			try
			{
				// A user never counts as reviewing their own ideas, so the same folder is never
				// matched against its owner.
				if (ideasAuthorLoginName != reviewAuthorLoginName)
				{

					string _docLibrary = ConfigurationSettings.AppSettings["PREPWorkflow.DocLibrary"].Replace(" ","");
					SPFolder folder = PREPWeb.GetFolder(_docLibrary + "/" + ideasAuthorLoginName + "/" + assignmentName);
				
					if(folder.Exists)
					{
						ArrayList ReviewDocs = PREPDocument_Collection(folder);
						foreach(PREPDocument d in ReviewDocs)
						{
							if(d.IdeasAuthorLogin == ideasAuthorLoginName && d.PREP)
							{
								string docAuthor = Utilities.GetLoginName(d.SPFileObject.Author.LoginName);
								if(docAuthor == reviewAuthorLoginName)
								{
									doc = d;
									doc.Exists = true;
									return doc;
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				Utilities.LogError(PREPWeb, "Error in PREPDocument.GetReviewDoc() ", e);
			}
			return doc;
		}

		public static PREPDocument.DocInfo GetDocInfoFromURL(string url)
		{
			DocInfo di = new DocInfo();
			char [] delimiter = new char[1] { '/' };
			string [] urlParts = url.Split(delimiter);
			// Only exactly four segments are accepted, e.g. "Lib/jdoe/Essay1/ideas.doc"; deeper or
			// shallower paths are rejected.
			if(urlParts.Length != 4)
			{
				di.IsValid = false;
				return di;
			}
				di.IdeasAuthorLoginName = urlParts[1];
				di.AssignmentName = urlParts[2];
				di.FileName = urlParts[3];
				di.IsValid = true;
			
			return di;
		}

		public static bool IsNewPREPDocument(SPWeb PREPWeb, PREPDocument prepDoc)
		{
			try
			{
				SPFolder folder = PREPWeb.GetFolder(prepDoc.Folder);
				SPFileCollection docs = folder.Files;

				// loop through out-of-the-box docs list (excluding the one just saved) to determine if another user has created a PREP doc using save as
				foreach (SPFile s in docs)
				{
					// Ignores the file just saved and looks only at files by the same author;
					// finding an earlier PREP file by that user means this save is not a new PREP
					// document.
					if ((s.Name != prepDoc.FileName) && (Utilities.GetLoginName(s.Author.LoginName) == prepDoc.EventUserLogin))
					{
						// determine whether document is PREP doc by examining item property
						bool isPREP;
						try
						{
							isPREP = (bool)s.Item["PREP"];
						}
						catch
						{
							isPREP = false;					
						}
						if (isPREP)
							return false;
					}
				}
		
			}
			catch(Exception e)
			{
				Utilities.LogError(PREPWeb, "Error in IsNewPREPDocument", e);
				// Errors count as not new, so a failed check never starts work meant for a new
				// document.
				return false ;
			}
			return true;
		}

		public static bool IsPREPFolder(SPWeb PREPWeb, string folderName)
		{

			/// checks whether a folder belongs to a member of the role for its assignment

			try
			{
				DocInfo di = new DocInfo();
				char [] delimiter = new char[1] { '/' };
				string [] urlParts = folderName.Split(delimiter);
				
				// error if url is not 3 parts
				if(urlParts.Length != 3)
				{
					return false;
				}

				di.IdeasAuthorLoginName = urlParts[1];
				di.AssignmentName = urlParts[2];

				// see if there is a role for this assignment.
				PREPRole role = new PREPRole(PREPWeb, di.AssignmentName);
				if(role.Exists)
				{
					ArrayList users = role.Users;
					foreach(SPUserInfo user in users)
					{
						if(Utilities.GetLoginName(user.LoginName) == di.IdeasAuthorLoginName)
							return true;
					}
				}
			}
			catch(Exception e)
			{
				Utilities.LogError(PREPWeb, "Error in PREPDocument.IsPREPFolder", e);
			}
			return false;
		}
		#endregion

		#region Public Properties

		public string FileName
		{
			set {_FileName = value;}
			get {return _FileName;}
		}

		public string AssignmentName
		{
			set {_AssignmentName = value;}
			get {return _AssignmentName;}
		}
		
		public string EventUserLogin
		{
			set {_EventUserLogin = value;}
			get {return _EventUserLogin;}
		}
		
		public string EventUserName
		{
			set {_EventUserName = value;}
			get {return _EventUserName;}
		}
		public string IdeasAuthorLogin
		{
			set {_IdeasAuthorLogin = value;}
			get {return _IdeasAuthorLogin;}
		}
		
		public string Folder
		{
			set {_Folder = value;}
			get {return _Folder;}
		}
		
		public SPFile SPFileObject
		{
			set {_SPFileObject = value;}
			get {return _SPFileObject;}
		}
		
		public bool PREP
		{
			set {_PREP = value;}
			get {return _PREP;}
		}
		
		public string DocType
		{
			set {_DocType = value;}
			get {return _DocType;}
		}

		public bool Exists
		{
			set {_Exists = value;}
			get {return _Exists;}
		}
		#endregion
	}
}
