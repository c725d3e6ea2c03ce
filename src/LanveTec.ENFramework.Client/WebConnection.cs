/*
 * Sends command XML to the business tier. It uses the ENService web service when a service URL is
 * set, or calls ENSConnection in process when the URL is null. OpenWebConnection runs first: it
 * stores the URL and user name and resets the cancel flag, and later calls reuse them.
 * PostCommandList handles a ConnectionException by asking the user for the password through
 * DoRetryConnection. Canceling that dialog sets a flag that makes every later PostCommandList
 * throw CancelReconnectException. CloseConnection builds a logout command, posts it through the
 * same path, and catches failures and shows them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.Windows.Forms;
using System.Security.Cryptography;
using LanveTec.ENFramework.Client.ENService;

namespace LanveTec.ENFramework.Client
{
	class WebConnection
	{
		/// <summary>
		/// Created on first use with a non-null URL and then reused; its Url is set only when it is
		/// created.
		/// </summary>
		private ENService.ENService service;

		private Uri serviceUrl;

		/// <summary>
		/// Cached by GetPublicKey and cleared by each OpenWebConnection, so a new session fetches
		/// it again.
		/// </summary>
		private string publicKey;

		private string username;
		/// <summary>
		/// Set when the user cancels the retry dialog; cleared by OpenWebConnection.
		/// </summary>
		private bool didCancelReconnect = false;
		internal bool DidCancelReconnect
		{
			get { return didCancelReconnect; }
		}

		internal WebConnection()
		{
		}

		/// <summary>
		/// Loops until a re-login succeeds or the user cancels. Each failed attempt is reported,
		/// and its message is shown in the next dialog.
		/// </summary>
		internal void DoRetryConnection(string errMessage, ENCConnection connection, string configPath, LogModes clientLogMode)
		{
			while (true)
			{
				// Turns the wait cursor off while the modal dialog is open; the finally block
				// restores it whether the attempt succeeds, fails or is canceled.
				bool waitCursor = Application.UseWaitCursor;
				Application.UseWaitCursor = false;
				using (frmRetryLogin dlg = new frmRetryLogin())
				{
					try
					{
						dlg.Initialize(errMessage, connection, username);
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							Application.UseWaitCursor = waitCursor;
							try
							{
								// Reuses the URL and user name saved by the last
								// OpenWebConnection, and passes false for validateVersion.
								XmlElement sessionElem = this.OpenWebConnection(serviceUrl, configPath, username, dlg.Password, clientLogMode, connection, false);
								// Hands the returned 'session' child to the connection;
								// PostCommandList's loop then reads connection.Session again for
								// the retry.
								connection.InitializeSession((XmlElement)sessionElem.SelectSingleNode("session"));
                                return;
							}
							catch (Exception ex)
							{
								ErrorReport.Write(ex, "Error Re-connecting", connection);
								errMessage = "Sorry, " + ex.Message.Trim();
							}
							
						}
						else
						{
							// Sets the flag first so later PostCommandList calls fail at once,
							// then notifies the connection; the exception ends the loop.
							didCancelReconnect = true;
							connection.OnConnectionCanceled();
							throw new CancelReconnectException();
						}
					}
					finally
					{
						Application.UseWaitCursor = waitCursor;
					}
				}
			}
		}

		internal XmlNodeList PostCommandList(XmlNodeList commandList, ENCConnection connection, string configPath)
		{
			// After a canceled reconnect, no command is sent.
			if (didCancelReconnect)
			{
				throw new CancelReconnectException();
			}
			XmlElement resultCommands = null;
			// The flag is never cleared, so the loops below exit only through return or an
			// exception.
			bool again = true; // retry if authentication must be re-established
			if (serviceUrl != null)
			{
				if (service == null)
				{
					service = new LanveTec.ENFramework.Client.ENService.ENService();
					service.Url = serviceUrl.ToString();
                    service.Timeout = 300000;  // 5 Min
				}
				while (again)
				{
					XmlElement commandsElem = (XmlElement)commandList[0];
					LogModes logMode = connection.LogModes;
					// A null session is treated like a canceled reconnect.
					if (connection.Session == null)
						throw new CancelReconnectException();
					try
					{
						// Sends the whole list as the parent of its first node, so commandList
						// must hold at least one node and all its nodes must share that parent.
						resultCommands = service.DoCommands(connection.Session == null ? null : connection.Session.Key.ToString(), configPath, BiasedDate.CurrentTimeZoneBias, (LogMode)logMode, (XmlElement)commandList[0].ParentNode);
						return resultCommands.SelectNodes("*");
					}
					catch (System.Web.Services.Protocols.SoapException sex)
					{
						// Turns a SOAP fault back into an exception. The detail's description text
						// becomes the message. A 'type' attribute naming a concrete Exception type
						// that takes a string is recreated; otherwise FrameworkException.Propagate
						// wraps the fault.
						string message;
						if (sex.Detail.SelectSingleNode("description") != null)
							message = sex.Detail.SelectSingleNode("description").InnerText;
						else
							message = sex.Message;
						Exception exception;
						if (((XmlElement)sex.Detail).HasAttribute("type"))
						{
							try
							{
								Type exceptionType = Type.GetType(((XmlElement)sex.Detail).GetAttribute("type"));
								// Unknown, non-Exception or abstract types go to the catch below.
								// So does a type lacking a matching constructor, since Activator
								// then throws.
								if (exceptionType == null || !typeof(Exception).IsAssignableFrom(exceptionType) || exceptionType.IsAbstract)
									throw new InvalidOperationException();
								object[] exceptionArgs = new object[1];
								exceptionArgs[0] = message;
								exception = (Exception)Activator.CreateInstance(exceptionType, exceptionArgs);
							}
							catch
							{
								exception = FrameworkException.Propagate(message, sex);
							}
						}
						else
						{
							exception = FrameworkException.Propagate(message, sex);
						}
						throw exception;
					}
					catch (ConnectionException cex)
					{
						// After a successful re-login, the while loop posts the same commands
						// again.
						this.DoRetryConnection("Sorry, " + cex.Message.Trim(), connection, configPath, logMode);
					}
					catch (Exception ex)
					{
						// Any other failure is wrapped with a business-tier prefix; the catch
						// order keeps SoapException and ConnectionException out of this case.
						throw FrameworkException.Propagate("an error occurred on the business tier: " + ex.Message, ex);
					}	
				}
			}
			else
			{
				// In-process path: each attempt creates and disposes its own ENSConnection. Only
				// ConnectionException leads to a retry; other exceptions pass through unwrapped.
				while (again)
				{
					if (connection.Session == null)
						throw new CancelReconnectException();
					XmlElement commandsElem = (XmlElement)commandList[0];
					LogModes logMode = connection.LogModes;
					using (LanveTec.ENFramework.Server.ENSConnection serverConnection = new LanveTec.ENFramework.Server.ENSConnection())
					{
						try
						{
							resultCommands = serverConnection.DoCommandList(connection.Session == null ? null : connection.Session.Key.ToString(), configPath, BiasedDate.CurrentTimeZoneBias, logMode, (XmlElement)commandList[0].ParentNode);
							return resultCommands.SelectNodes("*");
						}
						catch (ConnectionException cex)
						{
							this.DoRetryConnection("Sorry, " + cex.Message.Trim(), connection, configPath, logMode);
						}
					}
				}
			}
			return resultCommands.SelectNodes("*");
		}

		internal void RaiseXmlError(XmlNodeList resultList)
		{
			XmlElement resultError;
			try
			{
				// The '//error' XPath searches the whole owning document, not just the result
				// nodes.
				resultError = (XmlElement)(resultList[0].ParentNode.SelectSingleNode("//error"));
			}
			catch (OutOfMemoryException)
			{
				// On OutOfMemoryException, one collection is forced and the search is tried once
				// more; a second failure propagates.
				System.GC.Collect();
				resultError = (XmlElement)(resultList[0].ParentNode.SelectSingleNode("//error"));
			}
			if (resultError != null)
			{
				// Only the first error element in document order is raised.
				throw new FrameworkException(resultError.GetAttribute("description"));
			}
		}

		internal XmlElement OpenWebConnection(Uri url, string configPath, string userName, string password, LogModes logMode, ENCConnection connection, bool validateVersion)
		{
			didCancelReconnect = false;
			serviceUrl = url;
			publicKey = null;
			this.username = userName;
			XmlElement sessionElem;
			if (serviceUrl != null)
			{
				if (service == null)
				{
					service = new LanveTec.ENFramework.Client.ENService.ENService();
					service.Url = serviceUrl.ToString();
					service.Timeout = 300000;  // 5 Min
				}
				try
				{
					// Only the web path encrypts the password; the in-process path below passes it
					// as given.
					string encryptedPassword = this.GetEncryptedPassword(password);
					sessionElem = service.Open(configPath, userName, encryptedPassword, BiasedDate.CurrentTimeZoneBias, (LogMode)logMode, validateVersion);
				}
				catch (System.Web.Services.Protocols.SoapException sex)
				{
					XmlNode descriptionNode = sex.Detail.SelectSingleNode("description");
					string message;
					if (descriptionNode != null)
						message = descriptionNode.InnerText;
					else
						message = sex.Message;
					// Faults become a FrameworkException carrying the description text when
					// present, otherwise the SOAP message.
					throw new FrameworkException(message, sex);
				}
			}
			else
			{
				using (LanveTec.ENFramework.Server.ENSConnection serverConnection = new LanveTec.ENFramework.Server.ENSConnection())
				{
					sessionElem = serverConnection.Open(configPath, userName, password, BiasedDate.CurrentTimeZoneBias, connection.LogModes, validateVersion);
				}
			}
			return sessionElem;
		}

		internal string GetPublicKey()
		{
			// Fetched once from whichever side is active, then served from the cache.
			if (publicKey == null)
			{
				if (service != null)
				{
					publicKey = service.GetPublicKey();
				}
				else
				{
					publicKey = LanveTec.ENFramework.Server.ENSConnection.GetPublicKey();
				}
			}
			return publicKey;
		}

		internal string GetEncryptedPassword(string password)
		{
			if (service != null)
			{
				// The key arrives as base64 of a CryptoAPI key blob, hence ImportCspBlob. The
				// password is UTF-16 encoded and encrypted with PKCS#1 v1.5 padding, since fOAEP
				// is false.
				byte[] publicKeyBytes = Convert.FromBase64String(this.GetPublicKey());
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
				rsaProvider.ImportCspBlob(publicKeyBytes);
				byte[] passwordBytes = UnicodeEncoding.Unicode.GetBytes(password);
				byte[] encryptedBytes = rsaProvider.Encrypt(passwordBytes, false);
				return Convert.ToBase64String(encryptedBytes);
			}
			else
			{
				return password;
			}
		}

		/// <summary>
		/// Produces one logout command carrying the time-zone bias, session key and config path as
		/// attributes. It adds one personParameter child per dictionary entry; a null dictionary
		/// adds none.
		/// </summary>
		private XmlDocument GetLogoutCommand(ISession session, string configPath, Dictionary<string, string> personParameters)
		{
			XmlDocument commandsDoc = new XmlDocument();

			XmlElement logoutCommand = XmlCommand.AppendCommand(commandsDoc, "logout");
			logoutCommand.SetAttribute("timeZoneBias", BiasedDate.CurrentTimeZoneBias.ToString());
			logoutCommand.SetAttribute("action", "logout");
			logoutCommand.SetAttribute("sessionKey", session.Key.ToString());
			logoutCommand.SetAttribute("configPath", configPath);
			if (personParameters != null)
			{
				foreach (KeyValuePair<string, string> personParameter in personParameters)
				{
					XmlElement parmElem = (XmlElement)logoutCommand.AppendChild(commandsDoc.CreateElement("personParameter"));
					parmElem.SetAttribute("name", personParameter.Key);
					parmElem.SetAttribute("data", personParameter.Value);
				}
			}
			return commandsDoc;
		}

		internal void CloseConnection(ISession session, string configPath, Dictionary<string, string> personParameters, ENCConnection connection, bool suppressNetworkFailureError)
		{
			try
			{

				// Goes through PostCommandList, so a canceled reconnect or null session throws
				// CancelReconnectException here, and the general catch below shows it.
				XmlNodeList resultList = this.PostCommandList(this.GetLogoutCommand(session, configPath, personParameters).DocumentElement.SelectNodes("*"), connection, configPath);
				this.RaiseXmlError(resultList);
				// Success requires a 'success' element anywhere in the result document.
				XmlElement resultSuccess = (XmlElement)resultList[0].SelectSingleNode("//success");
				if (resultSuccess == null)
				{
					throw new FrameworkException("the business tier logout command failed");
				}
			}
			// Network failures while closing the session are reported only when not suppressed
			catch (System.Net.WebException wEx)
			{
				if (!suppressNetworkFailureError)
				{
					ErrorReport.Show(wEx, "Error Closing Connection To Central Database", connection);
				}
			}
			catch (Exception ex)
			{
				// Every other failure, including a logout without success, is shown to the user
				// rather than thrown.
				ErrorReport.Show(ex, "Error Closing Connection To Central Database", connection);
			}

		}
	}
}
