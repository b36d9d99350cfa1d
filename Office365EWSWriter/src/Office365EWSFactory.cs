/*
 * Builds an Office 365 mailbox writer from creation parameters. It checks the parameters and temp
 * path, creates the writer, then authenticates two Exchange Web Services connections through the
 * writer's engine into its two thread-parameter slots. The impersonation flag decides whether the
 * SamAccountName is passed along with the admin credentials. Any failure, whether bad input, a
 * null connection or an exception, ends in a null result and an entry in the shared static logger.
 */
using System;
using System.Net.Security;
using System.Runtime.CompilerServices;
using Microsoft.Exchange.WebServices.Data;
using TORTEZA.Writer.SysMessagingItems;
using Logger;
using TORTEZA.Writer.SysWriterCommon;
using TORTEZA.Writer.IWriter;
using System.Windows.Forms;

namespace Office365EWSWriter
{
	public class Office365EWSFactory : TORTEZA.Writer.IMailboxWriter.IMailboxWriterFactory
	{
		/// <summary>
		/// Static, so every factory instance and every call writes to this one logger.
		/// </summary>
		public static ExceptionLogger m_objLogFile = new ExceptionLogger("");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override TORTEZA.Writer.IMailboxWriter.IMailboxWriter CreateInstance(CreateMailboxWriterParams p_objCreateParam)
		{
			// Stays null until the input checks pass, and null is the failure result handed back
			// at the end.
			Office365EWSWriter writer = null;
			try
			{
				// These checks throw into the catch below, so a null parameter or a null or empty
				// tempPath yields a logged null, not an exception to the caller.
				if (p_objCreateParam == null)
				{
					throw new Exception("CreateMailboxWriterParams is null");
				}

				if (String.IsNullOrEmpty(p_objCreateParam.tempPath))
				{
					throw new Exception("temp storage path is empty");
				}
				else
				{
					writer = new Office365EWSWriter();
				}

				// Both branches use the same admin user name and password; the true branch also
				// passes SamAccountName as a fourth argument to Authenticate.
				switch (p_objCreateParam.ISOffice365UserImpersonation)
				{
					// Authenticate with the credentials of Office 365 account
					case false:

						// Getting connection to Exchange online service
						writer.m_objArrParams[0] = new ThreadParams();
						// Each slot gets its own Authenticate call and so its own service object,
						// and the writer's array must hold at least two slots. If userInfo is not
						// an ExchangeUserCredentials, the cast throws and the catch returns null.
						writer.m_objArrParams[1] = new ThreadParams();
						writer.m_objArrParams[0].f_objExchangeService = writer.m_objOffice365Engine.Authenticate(((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.UserName,
																												 ((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.Password,
																												 ExchangeVersion.Exchange2013);
						writer.m_objArrParams[1].f_objExchangeService = writer.m_objOffice365Engine.Authenticate(((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.UserName,
                                                                                                                 ((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.Password,
                                                                                                                 ExchangeVersion.Exchange2013);

						// One failed connection is enough to drop the writer, since it needs both
						// slots filled.
						if (writer.m_objArrParams[0].f_objExchangeService == null || writer.m_objArrParams[1].f_objExchangeService == null)
						{
							Office365EWSFactory.m_objLogFile.LogError("Office365EWSFactory", "CreateInstance", "=========== Writer Object null =======");
							return null;
						}
						break;
                    
					// Authenticate with the credentials of export user and the impersonated user of Office 365 account. 
					// Preferable 
					case true:

						// Getting connection to Exchange online service
						writer.m_objArrParams[0] = new ThreadParams();
						// Same two-slot setup as the non-impersonating branch, with the same null
						// check afterwards.
						writer.m_objArrParams[1] = new ThreadParams();
						writer.m_objArrParams[0].f_objExchangeService = writer.m_objOffice365Engine.Authenticate(((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.UserName,
						                                                                                         ((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.Password,
						                                                                                         ExchangeVersion.Exchange2013,
						                                                                                         ((ExchangeUserCredentials)p_objCreateParam.userInfo).SamAccountName);
						writer.m_objArrParams[1].f_objExchangeService = writer.m_objOffice365Engine.Authenticate(((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.UserName,
                                                                                                                 ((ExchangeUserCredentials)p_objCreateParam.userInfo).UserAdmin.Password,
                                                                                                                 ExchangeVersion.Exchange2013,
                                                                                                                 ((ExchangeUserCredentials)p_objCreateParam.userInfo).SamAccountName);

			            if (writer.m_objArrParams[0].f_objExchangeService == null || writer.m_objArrParams[1].f_objExchangeService == null)
						{
							Office365EWSFactory.m_objLogFile.LogError("Office365EWSFactory", "CreateInstance", "=========== Writer Object null =======");
							return null;
						}
						break;
				}
			}
			catch (Exception ex) 
			{
				// Exceptions are logged here and not rethrown, so callers see only the return
				// value and never the cause. A writer made before the exception lacks its
				// connections, so null is returned for it too.
				Office365EWSFactory.m_objLogFile.LogError("Office365EWSFactory", "CreateInstance", ex);
				writer = null;
			}

			// Non-null only when both connections were created without an exception.
			return writer;
		}
	}
}
