/*
 * Reads a weight from a balance for a caller and shows the balance's messages while it waits. The
 * caller sets the connection and weighing fields, m_aArguments and m_pReturnFunction, then shows
 * the page; InitializePage starts CBalance.GetWeight with them. CBalance reports through
 * OnResponse, which hands each report to the UI thread. There, ProcessResponse logs new messages
 * and, on a Successful or Aborted status, answers the caller. Both buttons call Die on the
 * balance, and the manual-entry one first sets m_bCustomAmount.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using QuareTra;
	internal class CPageBalance : CPage, IDisposable 
	{
		public delegate void ProcessResponseDelegate(BalanceEventArgs pEventArgs);
		public delegate void ReturnFunction(bool bDialogResult, object[] aArguments);

		#region Variables
		public static CPageBalance m_pInstance;
		
		public BalanceType m_iType;
		public BalanceFormat m_iFormat;
		public string m_sPortName;
		public ValueType m_iMinWeight;
		public ValueType m_iMaxWeight;
		public ValueType m_iRound;
		public bool m_bUseReflection;
		public bool m_bSecureConnection;
		public bool m_bCustomAmount;
		public bool m_bLog;

		/// <summary>
		/// Last successful report, with m_bCustomAmount copied in, for the caller to read once the
		/// callback runs.
		/// </summary>
		public BalanceEventArgs m_pValue;
		
		/// <summary>
		/// Caller's arguments, handed back with the answer; the field is cleared before the
		/// callback runs.
		/// </summary>
		public object[] m_aArguments;
		
		public CPageBalance.ReturnFunction m_pReturnFunction;

        public CPanel m_pLayout;
        public CLabel m_pMessages;
        public CButton m_pCustomAmount;
        public CButton m_pCancel;

        public CBalance m_pBalance;
        /// <summary>
        /// Message shown last; a report that repeats it adds no new line.
        /// </summary>
        public string m_sLastMessage;
		#endregion
		
		#region Constructors and Destructors
		public CPageBalance()
 		{
			string sMessage;
				
			try
			{
				// One balance object per page, with its Response event wired only here.
				m_pBalance=new CBalance();
				m_pBalance.Response+=new BalanceEventHandler(OnResponse);

                #region Layout
				m_pLayout=new CPanel();
                m_pLayout.Initialize("<table>" +
	                                    "<tr height=\"20px\">" +
		                                    "<td width=\"*\" style=\"font-size: 10px; font-weight: bold; color: white\" bgcolor=\"#000080\">Branje teže artikla s tehtnice</td>" +
	                                    "</tr>" +
	                                    "<tr height=\"*\">" +
		                                    "<td width=\"*\" id=\"pMessages\"></td>" +
	                                    "</tr>" +
	                                    "<tr height=\"1px\" bgcolor=\"#606060\"></tr>" +
	                                    "<tr height=\"42px\" bgcolor=\"#606060\">" +
		                                    "<td width=\"70px\" id=\"pCancel\"></td>" +
		                                    "<td width=\"1px\"></td>" +
		                                    "<td width=\"70px\" id=\"pCustomAmount\"></td>" +
		                                    "<td width=\"*\"></td>" +
	                                    "</tr>" +
                                    "</table>");

				Controls.Add(m_pLayout);
				
				m_pMessages=new CLabel();
				m_pMessages.TextAlign=ContentAlignment.TopLeft;
				m_pMessages.ReadOnly=true;
				m_pMessages.BackColor=Color.White;
				m_pLayout["pMessages"].Controls.Add(m_pMessages);
				
				m_pCancel=new CButton();
				m_pCancel.Submit+=new EventHandler(OnSubmit);
				m_pCancel.Text="Prekliči";
				CMobile.ButtonStyle(m_pCancel, CMobile.ButtonType.Cancel);
				m_pLayout["pCancel"].Controls.Add(m_pCancel);

				m_pCustomAmount=new CButton();
				m_pCustomAmount.Submit+=new EventHandler(OnSubmit);
				m_pCustomAmount.Text="Ročni vnos";
				CMobile.ButtonStyle(m_pCustomAmount, CMobile.ButtonType.Function);
				m_pLayout["pCustomAmount"].Controls.Add(m_pCustomAmount);
                #endregion
			}
			catch (System.Exception pException)
			{
				sMessage=pException.Message+"("+pException.StackTrace+")\n\nSTACK TRACE: \n"+Environment.StackTrace;
				
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);		
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			base.Dispose(bDisposing);
		}
		#endregion
		
		#region Properties
		public static CPageBalance Instance
		{
			get
			{
				string sMessage;
				
				try
				{
					if(m_pInstance==null) m_pInstance=new CPageBalance();
				}
				catch(Exception pException)
				{
					sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
	
					CDebug.Debug(sMessage);
					CDebug.Write(sMessage);
					CDebug.SendMail("Debug report", sMessage);
					CDebug.Show(sMessage, CDebug.Error);				
				}
				finally
				{					
				}   
				return m_pInstance;
			}
		}
		#endregion
		
		#region Methods
		public override bool InitializePage()
		{
			string sMessage;
			
			try
			{
				// Each opening clears the manual-entry flag and the message log before a new
				// reading starts.
				m_bCustomAmount=false;
				m_pMessages.Text=null;
				// Starts reading with the fields the caller set; the outcome arrives later through
				// OnResponse.
				m_pBalance.GetWeight(m_iType, m_sPortName, m_bUseReflection, m_bSecureConnection, m_iFormat, m_iMinWeight, m_iMaxWeight, m_iRound, m_bLog);

				return true;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
	
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{
			}   
			return false;
		}

		public void OnResponse(object pSender, BalanceEventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				CRunnable	pRunnable;
				
				// The report is wrapped with the object[] overload of ProcessResponse and run on
				// the UI thread, because handling it updates controls.
				CAction pAction=new CAction(this.ProcessResponse);
				pRunnable=new CRunnable(pAction, new object[] { pEventArgs });
				Application.Context.RunOnUiThread(pRunnable);
				return;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
	
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
		}
		
		public void OnSubmit(object pSender, EventArgs pEventArgs)
		{
			string sMessage;
			
			try
			{
				if(pSender==m_pCancel) m_pBalance.Die();
				// The flag is set before Die is called, and ProcessResponse copies it into a
				// Successful report so the caller can tell a manual entry.
				if(pSender==m_pCustomAmount) { m_bCustomAmount=true; m_pBalance.Die(); }
				return;
			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
		}
 		
 		public void ProcessResponse(BalanceEventArgs pEventArgs)
 		{
			string sMessage;
			
 			try
 			{
				//show message!
				if(pEventArgs.m_sMessage!=m_sLastMessage)
				{
					// Consecutive reports with the same message produce a single line.
					m_pMessages.Text+=(pEventArgs.m_sMessage+"\r\n");
					m_sLastMessage=pEventArgs.m_sMessage;
				}
				
				switch(pEventArgs.m_iStatus)
				{
					case BalanceStatus.Successful:
					{
						object[] aArguments;
					
						// The arguments are taken and the field cleared before the callback, so
						// the callback may set new ones for another reading.
						aArguments=m_aArguments;
						m_aArguments=null;
						
						if(m_pReturnFunction!=null)
						{
							// m_pValue is set only on success, and the callback field is cleared
							// only after the callback returns.
							m_pValue=pEventArgs;
							m_pValue.m_bCustomAmount=m_bCustomAmount;
							m_pReturnFunction(true, aArguments);
							m_pReturnFunction=null;
						}
						
						// Resetting the last message lets the next reading show its first message
						// even when it equals the last one shown here.
						m_sLastMessage = null;
										
						break;
					}
					
					case BalanceStatus.Aborted:
					{
						object[] aArguments;
						
						aArguments=m_aArguments;
						m_aArguments=null;
						
						if(m_pReturnFunction!=null)
						{
							m_pReturnFunction(false, aArguments);
							m_pReturnFunction=null;
						}
													
						m_sLastMessage=null;
						
						break;
					}
					
					// Any other status only adds its message and leaves the caller waiting.
					default:
					{
						break;
					}
				}
				
				return;
 			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return;
 		}
 		
		/// <summary>
		/// Entry point for the CAction run on the UI thread; aArguments[0] is the BalanceEventArgs.
		/// </summary>
		public bool ProcessResponse(object[] aArguments)
		{
			string sMessage;
			
 			try
 			{
 				BalanceEventArgs pBalanceEventArgs;

				pBalanceEventArgs=aArguments[0] as BalanceEventArgs;

				ProcessResponse(pBalanceEventArgs);				
            	return true;
 			}
			catch(Exception pException)
			{
				sMessage = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			
				CDebug.Debug(sMessage);
				CDebug.Write(sMessage);
				CDebug.SendMail("Debug report", sMessage);
				CDebug.Show(sMessage, CDebug.Error);				
			}
			finally
			{				
			}
			return false;
 		}
 		
#endregion
	}
