using System;
using System.Diagnostics;
using System.Configuration;
using System.Web;
using System.Web.Mail;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SharePoint;
using Encryption;

namespace PREPWorkflow
{
    /// <summary>
    /// This class contains general purpose methods used by the PREP Project Event Sink
    /// </summary>
    public class Utilities
    {
        public Utilities()
        {
        }

        public static string MachineKey = ConfigurationSettings.AppSettings["PREPWorkflow.MachineKey"];
        
        /// <summary>
        /// Logs an error to the Event Log and Emails the error to the PREP Project Support
        /// </summary>
        /// <param name="message">message to log</param>
        /// <param name="ex">exception thrown</param>
        public static void LogError(string message, Exception ex)
        {
            try {
                EventLog.WriteEntry("PREPEventSink", message + " Message: " + ex.ToString(), EventLogEntryType.Error);
            } catch {
                // do nothing
            }

            StringBuilder msg = new StringBuilder();

            msg.Append("Timestamp: " + System.DateTime.Now + Environment.NewLine);
            msg.Append("Server: " + Environment.MachineName + Environment.NewLine);
            msg.Append("User: " + Environment.UserName + Environment.NewLine);
            msg.Append(message + Environment.NewLine);
            msg.Append("Message: " + ex.Message + Environment.NewLine);
            msg.Append("Source: " + ex.Source + Environment.NewLine);
            msg.Append("Method: " + ex.TargetSite + Environment.NewLine);
            msg.Append("Inner Exception: " + ex.InnerException + Environment.NewLine);
            msg.Append("Stack Trace: " + Environment.NewLine);
            msg.Append(ex.StackTrace + Environment.NewLine + Environment.NewLine);
            msg.Append("Full Dump:" + Environment.NewLine);
            msg.Append(ex.ToString() + Environment.NewLine);

            MailMessage email = new MailMessage();
            email.From = ConfigurationSettings.AppSettings["PREPWorkflow.ErrorEmailFrom"];
            email.To = ConfigurationSettings.AppSettings["PREPWorkflow.ErrorEmailTo"];
            email.Subject = "Error in PREPEventSink";
            email.Body = msg.ToString();


            SmtpMail.SmtpServer = "127.0.0.1";
	
            try
            {
                SmtpMail.Send(email);
            }
            catch (Exception ex2)
            {
                string emailError = "SMTP Exception: " + ex2.Message;
                if (ex2.InnerException != null)
                    emailError += ("<br>Inner Exceptions:");
                while (ex2.InnerException != null)
                {
                    emailError += Environment.NewLine;
                    emailError += ex2.InnerException.Message;
                    ex2 = ex2.InnerException;
                }

                EventLog.WriteEntry("PREPEventSink", emailError, EventLogEntryType.Error);
            }
        }

            
        /// <summary>
        /// Logs an error to the Event Log and Emails the error to the PREP Project Support
        /// </summary>
        /// <param name="PREPWeb">web where the event occured</param>
        /// <param name="message">message to log</param>
        /// <param name="ex">exception thrown</param>
        public static void LogError(Microsoft.SharePoint.SPWeb PREPWeb, string message, Exception ex)
        {
            try
            {
                EventLog.WriteEntry("PREPEventSink", message + " Message: " + ex.ToString(), EventLogEntryType.Error);
            }
            catch
            {
                // do nothing
            }

            StringBuilder msg = new StringBuilder();

            msg.Append("Timestamp: " + System.DateTime.Now + Environment.NewLine);
            msg.Append("Server: " + Environment.MachineName + Environment.NewLine);
            msg.Append("Web Title: " + PREPWeb.Title + Environment.NewLine);
            msg.Append("Web URL: " + PREPWeb.Url + Environment.NewLine);
            msg.Append("User: " + Environment.UserName + Environment.NewLine);
            msg.Append(message + Environment.NewLine);
            msg.Append("Message: " + ex.Message + Environment.NewLine);
            msg.Append("Source: " + ex.Source + Environment.NewLine);
            msg.Append("Method: " + ex.TargetSite + Environment.NewLine);
            msg.Append("Inner Exception: " + ex.InnerException + Environment.NewLine);
            msg.Append("Stack Trace: " + Environment.NewLine);
            msg.Append(ex.StackTrace + Environment.NewLine + Environment.NewLine);
            msg.Append("Full Dump:" + Environment.NewLine);
            msg.Append(ex.ToString() + Environment.NewLine);

            MailMessage email = new MailMessage();
            email.From = ConfigurationSettings.AppSettings["PREPWorkflow.ErrorEmailFrom"];
            email.To = ConfigurationSettings.AppSettings["PREPWorkflow.ErrorEmailTo"];
            email.Subject = "Error in PREPEventSink";
            email.Body = msg.ToString();


            SmtpMail.SmtpServer = "127.0.0.1";
	
            try
            {
                SmtpMail.Send(email);
            }
            catch (Exception ex2)
            {
                string emailError = "SMTP Exception: " + ex2.Message;
                if (ex2.InnerException != null)
                    emailError += ("<br>Inner Exceptions:");
                while (ex2.InnerException != null)
                {
                    emailError += Environment.NewLine;
                    emailError += ex2.InnerException.Message;
                    ex2 = ex2.InnerException;
                }

                EventLog.WriteEntry("PREPEventSink", emailError, EventLogEntryType.Error);
            }
        }
 

        /// <summary>
        /// Extracts the username from a field of type User
        /// </summary>
        /// <param name="item">SPListItem</param>
        /// <param name="fieldName">internal name of the field</param>
        /// <returns>the name of the user in the field</returns>
        public static string GetUserNameFromListItemField(SPListItem item, string fieldName){
            char[] delimiters1 = {'\\'};
            char[] delimiters2 = {'#'};
            string[] parts = ((string) item[fieldName]).Split(delimiters1);
            string AuthorID = parts[parts.Length-1];
            parts = AuthorID.Split(delimiters2);
            AuthorID = parts[parts.Length-1];
            return AuthorID;
        }

        /// <summary>
        /// Gets the filename from the passed in filename (strips off the path)
        /// </summary>
        /// <param name="fileNameIn">filename with path</param>
        /// <returns>the filename only</returns>
        public static string GetFileName(string fileNameIn)
        {
            char[] delimiters1 = {'/'};
            string[] parts = fileNameIn.Split(delimiters1);
            return parts[parts.Length - 1];

        }

        /// <summary>
        /// Gets the username from the passed login name domain\username - strips off the domain and returns username only
        /// </summary>
        /// <param name="loginNameIn">name to parse</param>
        /// <returns>The username only</returns>
        public static string GetLoginName(string loginNameIn)
        {
            string loginName;

            char[] delimiters1 = { '\\' };
            char[] delimiters2 = { '#' };
            string[] parts = loginNameIn.Split(delimiters1);

            //username is always the last thing in the array
            loginName = parts[parts.Length - 1];

            parts = loginName.Split(delimiters2);
            loginName = parts[parts.Length - 1];

            // if a delimiter is still present then we probably didn't pass in a
            // valid string
            if (loginName.IndexOf("\\") > -1 || loginName.IndexOf("#") > -1)
                loginName = "";

            return loginName;

        }

        /// <summary>
        /// Gets the file extension minus the '.'
        /// </summary>
        /// <param name="fileNameIn">filename to get the extension of (with or without the path)</param>
        /// <returns>the extension minus the '.' i.e. 'json' </returns>
        public static string GetFileExt(string fileNameIn)
        {
            char[] delimiters1 = { '.' };
            string[] parts = fileNameIn.Split(delimiters1);
            string fileExt;

            fileExt = parts[parts.Length - 1];

            // if the whole thing is the ext, i.e. .JFAIJDIAJIFD (filename is all .. ) there is no ext
            if (fileExt == fileNameIn)
                fileExt = "";

            return fileExt;

        }

        /// <summary>
        /// Encrypts a plain text string using the MachineKey
        /// </summary>
        /// <param name="plainTextToEncrypt">string to encrypt</param>
        /// <returns>returns an encrypted base64 encoded string</returns>
        public static string Encrypt(string plainTextToEncrypt)
        {
            Byte[] cipherText = null;

            Byte[] keyBlob = System.Text.Encoding.ASCII.GetBytes(MachineKey.Substring(8,24));
            Byte[] IVBlob = System.Text.Encoding.ASCII.GetBytes(MachineKey.Substring(64,8));

            try
            {
                // Initialize encryptor and IV objects
                Encryptor encryptor = new Encryptor(EncryptionAlgorithm.TripleDes);
                Byte[] PlainBlob = System.Text.Encoding.ASCII.GetBytes(plainTextToEncrypt);

                encryptor.IV = IVBlob;

                // Perform the conversion and return the cipherText byte array.
                cipherText = encryptor.Encrypt(PlainBlob, keyBlob);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception encrypting. " + ex.Message);
            }

            return Convert.ToBase64String(cipherText);
        }


        /// <summary>
        /// Decrypts a base64 encoded string
        /// </summary>
        /// <param name="cipherText">the encrypted (base64 encoded) string to decrypt</param>
        /// <returns>a plain text string</returns>
        public static string Decrypt(string cipherText)
        {
            Byte[] clearTextBlob = null;
            
            Byte[] keyBlob = System.Text.Encoding.ASCII.GetBytes(MachineKey.Substring(8,24));
            Byte[] IVBlob = System.Text.Encoding.ASCII.GetBytes(MachineKey.Substring(64,8));
            
            try
            {
                // Initialize decryptor and IV objects
                Decryptor decryptor = new Decryptor(EncryptionAlgorithm.TripleDes);
                decryptor.IV = IVBlob;

                // Perform the conversion and return the clearText byte array.
                clearTextBlob = decryptor.Decrypt(Convert.FromBase64String(cipherText), keyBlob);
            }
            catch (Exception ex)
            {
                throw new Exception("Error decrypting ciphertext", ex);
            }

            return System.Text.Encoding.ASCII.GetString(clearTextBlob);
        }


        /// <summary>
        /// Sends an email from the PREP Server to the designated email address, used for Reminder and Pending Documents Emails
        /// </summary>
        /// <param name="subject">Email Subject</param>
        /// <param name="message">Email Body</param>
        /// <param name="emailAddress">To Email Address</param>
        public static void SendEmail(string subject, string message, string emailAddress)
        {
            MailMessage email = new MailMessage();
            email.From = ConfigurationSettings.AppSettings["PREPWorkflow.ServerEmailFrom"];
            email.To = emailAddress;
            email.Subject = subject;
            email.Body = message;

            SmtpMail.SmtpServer = "127.0.0.1";
	
            try
            {
                SmtpMail.Send(email);
            }
            catch(Exception ex2)
            {
                string emailError = "SMTP Exception: " + ex2.Message;
                if (ex2.InnerException != null)
                    emailError += (Environment.NewLine + "Inner Exceptions:");
                while (ex2.InnerException != null)
                {
                    emailError += Environment.NewLine;
                    emailError += ex2.InnerException.Message;
                    ex2 = ex2.InnerException;
                }

                EventLog.WriteEntry("PREPEventSink", emailError, EventLogEntryType.Error);
            }
        }



        /// <summary>
        /// Returns a random String of alpha numeric characters with the length specified
        /// </summary>
        /// <param name="numCharacters">length of the string to return</param>
        /// <returns>random alphanumeric string with the length specified</returns>
        public static string GetRandomString(int numCharacters)
        {
            string ran = "";

            try
            {
                if (numCharacters > 32)
                    throw new Exception("numCharacters cannot be greater than 32");

                RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();
                byte[] randomBytes = new byte[8];
                r.GetBytes(randomBytes);

                long ran1 = BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;

                string sha1Hash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(ran1.ToString(), "sha1");

                int range = 32 - numCharacters;
                int offset = range > 0 ? (BitConverter.ToInt32(randomBytes, 4) & int.MaxValue) % range : 0;

                ran = sha1Hash.Substring(offset, numCharacters);

                return ran;
            }
            catch (Exception ex)
            {                
                LogError("Error in GetRandomString(). numCharacters=" + numCharacters.ToString(), ex);
                return ran;
            }
        }

    }
}
