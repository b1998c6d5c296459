using System;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using System.Web;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web.Security;
using System.Collections;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

using Encryption;
using System.Security.Cryptography;

namespace PREPWorkflow
{
    /// <summary>
    /// Base for list event handlers. A subclass supplies HandleEvent and may give a HandlerIdentity
    /// to run under; per-event state is cleared after each call.
    /// </summary>
    public abstract class BaseEventSink : IListEventSink
    {
        protected SPListEvent m_ListEvent;
        private SPWeb m_web;
        private SPList m_list;
        private string m_fileUrl;
        private string m_sinkData;

        public BaseEventSink()
        {
        }

        #region OnEvent
        //
        // Event entry point
        //
        public virtual void OnEvent(SPListEvent listEvent)
        {
            if (listEvent == null)
                throw new ArgumentNullException("listEvent", "list event object cannot be null");

            // A cached sink for the same list and type may handle the event instead of this
            // instance.
            BaseEventSink sink = GetCachedEventSink(listEvent);
            
            WindowsImpersonationContext ctx = null;
            WindowsIdentity identity;

            //
            // Only allow a single thread per sink object at a time, 
            // since the object keeps state for a single evant.
            //
            lock (sink)
            {
                try
                {
                    sink.EventInfo = listEvent;

                    identity = sink.HandlerIdentity;
                    if (identity != null)
                        ctx = identity.Impersonate();

                    sink.HandleEvent();
                }
                finally
                {
                    // The impersonation is undone and the web closed even when HandleEvent throws,
                    // so the thread does not keep the identity and the SPWeb is not left open.
                    if (ctx != null)
                        ctx.Undo();

                    if (sink.m_web != null)
                        sink.m_web.Close();

                    sink.m_web = null;
                    sink.m_list = null;
                }

            }


        }
        #endregion
        #region Event Info
        //
        // Convinience properties for EventProps
        //
        protected virtual SPListEvent EventInfo
        {
            get
            {
                return m_ListEvent;
            }
            // Setting a new event clears the cached web, list, URL and data so nothing carries
            // over from the last event.
            set
            {
                m_ListEvent = value;
                m_web      = null;
                m_list     = null;
                m_fileUrl  = null;
                m_sinkData = null;
            }
        }

        protected virtual SPWeb EventWeb
        {
            get
            {
                // Opened lazily and closed by OnEvent when the event is done.
                if (m_web == null)
                    m_web = m_ListEvent.Site.OpenWeb();

                return m_web;
            }
        }

        protected virtual SPList EventList
        {
            get
            {
                if (m_list == null)
                    m_list = EventWeb.Lists[EventInfo.ListID]; 

                return m_list;
            }

        }

        protected string EventFileUrl
        {
            get
            {
                if (m_fileUrl == null)
                {
                    string webUrl  = (m_ListEvent.WebUrl == null ? "<NULL>" : m_ListEvent.WebUrl );
                    string fileUrl = m_ListEvent.UrlAfter;

                    // For an event with no after-URL, such as a delete, the before-URL is used,
                    // and "<NULL>" if that is empty too.
                    if ((fileUrl == null) || fileUrl.Length == 0)
                        fileUrl = (m_ListEvent.UrlBefore != null && m_ListEvent.UrlBefore.Length != 0 ? m_ListEvent.UrlBefore : "<NULL>");

                    m_fileUrl = string.Format("{0}/{1}", webUrl, fileUrl);
                }
                return m_fileUrl;
            }
        }

        protected string Data
        {
            get
            {
                if (m_sinkData == null)
                    m_sinkData = m_ListEvent.SinkData;

                return m_sinkData;
            }
        }
        #endregion
        #region Handler-specific Members
        protected abstract void HandleEvent();

        protected virtual WindowsIdentity HandlerIdentity
        {
            get
            {
                return null;
            }
        }
        #endregion
        #region Utilities

        #region logon utils, interop


        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true )]
        private static extern bool LogonUser(
              //Account user name
              string lpszUsername,

              //Account domain
              string lpszDomain,

              //Account password
              string lpszPassword,

              //The type of logon operation (3 = network logon)
              int dwLogonType,

              //Logon provider (0 = default provider)
              int dwLogonProvider,

              //LogonUser returns a valid token value
              ref IntPtr phToken);



        [System.Runtime.InteropServices.DllImport("kernel32.dll",

           CharSet = System.Runtime.InteropServices.CharSet.Auto)]

        private static extern bool CloseHandle(IntPtr handle);

        #endregion
        #region misc logon

        /// <summary>
        /// Logs on with logon type 3 (network) through the default provider and returns the
        /// identity. It throws with the Win32 error code on failure.
        /// </summary>
        public static WindowsIdentity CreateIdentity(string User, string Domain, string Password)
        {

            IntPtr token = IntPtr.Zero;

            int dwLogonType = 3;

            int dwLogonProvider =   0;


            // Call the LogonUser function to obtain a handle to

            // an access token.

            bool bResult = LogonUser(User, Domain, Password, dwLogonType,

                                        dwLogonProvider, ref token);

            if (bResult == false)
            {
                int ret = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                throw new Exception("LogonUser failed with error code: " + ret);

            }

            // Use the token handle returned by LogonUser.

            WindowsIdentity identity = new WindowsIdentity(token);

            // Close the token handle.

            CloseHandle(token);

            return identity;
        }
        #endregion
        #region Cache Rehydration
        //
        // Rehydrate an sink based on data/state in the Sink cache.
        //
        protected static Hashtable SinkCache = new Hashtable();

        private BaseEventSink GetCachedEventSink(SPListEvent evt)
        {
            BaseEventSink sink = null;

            //
            // Lookup possibly cached state in the static hashtable,
            // which is shared across all instances of this class
            //
            lock (SinkCache.SyncRoot)
            {
                sink = SinkCache[evt.ListID] as BaseEventSink;

                // The cached sink is replaced when there is none, when it is of another handler
                // type, or when the registration data has changed.
                if (sink == null || !sink.GetType().Equals(this.GetType()) || evt.SinkData != sink.Data)
                {
                    //
                    // Either this is the first event time this sink has been
                    // registered on this list, an error ocurured when the original
                    // event handler executed, or the user updated the 
                    // registration data on the sink which changed the data
                    // string.  In this case we cache our state for future event invocations.
                    //
                    SinkCache[evt.ListID] = this;
                    sink = this;
                }
            }
            return sink;
        }

        #endregion
        #endregion
    }
}
