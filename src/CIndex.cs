/*
 * Keeps an in-memory index of document header rows, which are also stored as binary records in
 * .dat files, one file per computer and block of 100 sequence numbers. Initialize takes the shared
 * file mutex and loads every file. SaveDocument appends a row to its file and then to the index.
 * ReIndex deletes one file and rebuilds the index from what remains on disk. Each row is held in a
 * hash by computer/sequence, in a sorted list in computer/sequence order and in a sorted list in
 * creation-time order. The lookup methods take WaitMutex, scan a sorted list from its end, then
 * call ReleaseMutex.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

 internal partial class CIndex
{
    public enum OpenIndexMode                   { Append = 1, Read = 2 }
    public enum TDocumentType                   { INVOICE = 1, DELIVERY = 3, ADVANCE_INVOICE = 6, PROFORMA_INVOICE = 13, RETURN = 21, ORDER = 27, DEPOSIT = 30 }
    
    /// <summary>
    /// Guards the in-memory collections; WaitMutex takes it only after m_pFileMutex, and
    /// ReleaseMutex frees it first, giving the two locks one fixed order.
    /// </summary>
    static                      Mutex           m_pIndexMutex               = new Mutex();
	/// <summary>
	/// Replaced by the mutex passed to Initialize, so file access here is serialized with any other
	/// code that holds that same mutex.
	/// </summary>
	static                      Mutex           m_pFileMutex                = new Mutex();
	public static               SortedList      m_aDocumentsByDate    ;
    
    /// <summary>
    /// Maps the padded computer/sequence key to its row, for direct lookup by GetIndexRow.
    /// </summary>
    static                      Hashtable       m_pIndex;
	/// <summary>
	/// Holds the same keys and rows as m_pIndex, but sorted. Both numbers are padded to ten digits,
	/// so string order equals numeric order for non-negative values. For example, computer 2
	/// sequence 15 gives "0000000002/0000000015", which sorts before "0000000002/0000000100".
	/// </summary>
	static                      SortedList      m_aDocumentsByComputerSequence;
    /// <summary>
    /// Maps the unpadded "computer/sequence" to the date key last stored for that row in
    /// m_aDocumentsByDate, so a row saved again can have its old date entry removed.
    /// </summary>
    static                      Hashtable       m_pDocumentsByDate_InternalHash;
    
    /// <summary>
    /// Naloži index.
    /// </summary>
	/// <param name="pFileMutex"></param>
	/// <returns></returns>
	public static bool Initialize( Mutex pFileMutex )
	{
		string sError;
		bool bRet = false;

		// Set before WaitMutex below, because WaitMutex waits on this field.
		m_pFileMutex	= pFileMutex;

		WaitMutex();

		try
		{
			bRet	= LoadIndex();
		}
		catch ( Exception pException )
		{
			sError	= "CIndex::Initialize: " + pException.Message + " " + pException.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
			bRet	= false;
		}

		ReleaseMutex();

		return bRet;
	}

	/// <summary>
	/// Zbriše docID/IN.dat in ga ponovno ustvari.
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	public static void ReIndex( int iComputer, int iSequence )
	{
		WaitMutex();

		try
		{
			// Only the file holding this computer's block of 100 sequences is deleted. ClearIndex
			// and LoadIndex then rebuild every collection from the remaining files, so that
			// block's rows drop out of memory as well.
			DeleteIndexFile( iComputer, iSequence );
			ClearIndex();
			LoadIndex();
		}
		catch ( Exception pException )
		{
			string sError	= "CIndex::ReIndex: " + pException.Message + " " + pException.StackTrace;
			CDebug.Debug( sError );
			CDebug.Write( sError );
			CDebug.SendMail( "Debug report", sError );
		}

		ReleaseMutex();
	}

	/// <summary>
	/// Najdi podatke o glavi dokumenta
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	/// <returns></returns>
	public static TIndexRow GetIndexRow( int iComputer, int iSequence )
	{
		try
		{
			TIndexRow						rRet = null;
			WaitMutex();

			try
			{
	            // The Hashtable indexer returns null for a missing key, so an unknown document
	            // yields null rather than an exception.
	            string sKey = string.Format("{0:0000000000}/{1:0000000000}", iComputer, iSequence);
	            rRet        = m_pIndex[sKey] as TIndexRow;
			}
			catch ( Exception pException )
			{
				CDebug.Debug( pException.Message + " " + pException.StackTrace );
				CDebug.Write( pException.Message + " " + pException.StackTrace );
			}

			ReleaseMutex();

			return rRet;
		}
		catch ( Exception pException )
		{
			string sMessage	= pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug( sMessage );
			CDebug.Write( sMessage );
			CDebug.SendMail( "Debug report", sMessage );
			CDebug.Show( sMessage, CDebug.Error );
			return null;
		}
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="bThreadSafe"></param>
	/// <param name="pIndexRow"></param>
	private static void AddIndexRow( bool bThreadSafe, TIndexRow pIndexRow )
	{
		if ( bThreadSafe )
			WaitMutex();
      
		try
		{
            string sKey                         = string.Format("{0:0000000000}/{1:0000000000}", pIndexRow.m_iComputer, pIndexRow.m_iSequence);
            m_pIndex[sKey]                      = pIndexRow;
            string sDocumentsByComputerSequence = string.Format("{0:0000000000}/{1:0000000000}", pIndexRow.m_iComputer, pIndexRow.m_iSequence);
            // SortedList.Add throws on a duplicate key, so an existing entry for this
            // computer/sequence is removed first; saving the same row twice replaces it.
            if (m_aDocumentsByComputerSequence.ContainsKey(sDocumentsByComputerSequence))
                m_aDocumentsByComputerSequence.Remove(sDocumentsByComputerSequence);
            m_aDocumentsByComputerSequence.Add(sDocumentsByComputerSequence, pIndexRow);

			// Year, month, day, hour, minute and second are zero-padded, so string order is
			// chronological. The padded computer and sequence at the end keep two rows created in
			// the same second distinct.
			string sInternalHash = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}/{6:0000000000}/{7:0000000000}",
											  pIndexRow.m_pCreated.Year,
											  pIndexRow.m_pCreated.Month,
											  pIndexRow.m_pCreated.Day,
											  pIndexRow.m_pCreated.Hour,
											  pIndexRow.m_pCreated.Minute,
											  pIndexRow.m_pCreated.Second,
											  pIndexRow.m_iComputer,
											  pIndexRow.m_iSequence);
            string sDocumentsByDate_InternalHash    = pIndexRow.m_iComputer + "/" + pIndexRow.m_iSequence;
            object oStored                          = m_pDocumentsByDate_InternalHash[sDocumentsByDate_InternalHash];
            var sInternalHashOld                    = oStored as string;
            // The old date key is removed first, so a row whose creation time changed leaves no
            // stale entry, and Add does not throw when the time is unchanged.
            if (sInternalHashOld != null && !sInternalHashOld.Equals(""))
                m_aDocumentsByDate.Remove(sInternalHashOld);
            m_aDocumentsByDate.Add( sInternalHash, pIndexRow );
            m_pDocumentsByDate_InternalHash[sDocumentsByDate_InternalHash] = sInternalHash;
		}
		catch( Exception pException )
		{
			CDebug.Write( "CIndex::SaveDocument: " + pException.Message + " " + pException.StackTrace );
			CDebug.Debug( "CIndex::SaveDocument: " + pException.Message + " " + pException.StackTrace );
		}

		if ( bThreadSafe )
			ReleaseMutex();
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="bThreadSafe"></param>
	/// <param name="pIndexRow"></param>
	/// <param name="pBinaryWriter">Če je NULL, se kliče OpenIndexFileForAppending, v nasprotnem primeru pa se podatki pišejo na ta podatek.
	/// Opomba: če je != null, potem moraš zaključiti metode OpenIndexFileForAppending in
	/// potem CloseIndexFile.
	/// </param>
	private static void WriteIndexRow( bool bThreadSafe, TIndexRow pIndexRow, BinaryWriter pBinaryWriter )
	{
		if ( bThreadSafe )
			WaitMutex();

		try
		{
			bool							bClose = false;
			// When no writer is given, the row's own block file is opened for appending and closed
			// again after this one row.
			if ( null == pBinaryWriter )
			{
			   pBinaryWriter		= OpenIndexFileForAppending( pIndexRow.m_iComputer, pIndexRow.m_iSequence );
			   bClose = true;
			}
			// The field order here must match ReadIndexRow exactly: computer, sequence, type byte,
			// document, cashier, six date bytes, deleted flag, office, user, optional total, text
			// number and a 0x0A terminator.
			pBinaryWriter.Write( pIndexRow.m_iComputer );
			pBinaryWriter.Write( pIndexRow.m_iSequence );
			// The type is stored in one byte; every TDocumentType value fits.
			pBinaryWriter.Write( (byte)pIndexRow.m_iType );
			pBinaryWriter.Write( pIndexRow.m_iDocument );
			pBinaryWriter.Write( pIndexRow.m_iCashier );
            // The year is stored as an offset from 1970 in one byte, so only years 1970 to 2225
            // round-trip; ReadIndexRow adds 1970 back.
            pBinaryWriter.Write((byte)(pIndexRow.m_pCreated.Year - 1970));
			pBinaryWriter.Write( (byte)pIndexRow.m_pCreated.Month );
			pBinaryWriter.Write( (byte)pIndexRow.m_pCreated.Day );
			pBinaryWriter.Write( (byte)pIndexRow.m_pCreated.Hour );
			pBinaryWriter.Write( (byte)pIndexRow.m_pCreated.Minute );
			pBinaryWriter.Write( (byte)pIndexRow.m_pCreated.Second );
			pBinaryWriter.Write( pIndexRow.m_bDeleted );

			// A missing office is written as -1, which ReadIndexRow turns back into null, so an
			// office number of -1 would also read back as null.
			if ( null == pIndexRow.m_iFursOffice )
				pBinaryWriter.Write( (int)-1 );
			else
				pBinaryWriter.Write( (int)pIndexRow.m_iFursOffice );

            pBinaryWriter.Write(pIndexRow.m_iUser);
			
			// A flag byte says whether a decimal total follows. m_iTotal must hold a boxed
			// decimal; unboxing any other type throws, and the exception is logged.
			if ( null == pIndexRow.m_iTotal )
				pBinaryWriter.Write( false );
			else
			{
				pBinaryWriter.Write( true );
				pBinaryWriter.Write( (decimal)pIndexRow.m_iTotal );
			}

			// BinaryWriter.Write(string) writes a length prefix and then the text, so null and
			// empty are both stored as an empty string and read back as "".
			if ( pIndexRow.m_sDocument == null || pIndexRow.m_sDocument.Equals("") )
				pBinaryWriter.Write("");
			else
				pBinaryWriter.Write( pIndexRow.m_sDocument );

			// Terminator byte that ReadIndexRow checks to detect a record read out of step.
			pBinaryWriter.Write( (byte)0x0A );
			// A writer passed in by the caller is left open for further rows.
			if ( bClose ) CloseIndexFile( pBinaryWriter );
		}	
		catch( Exception pException )
		{
			CDebug.Write( "CIndex::SaveDocument: " + pException.Message + " " + pException.StackTrace );
			CDebug.Debug( "CIndex::SaveDocument: " + pException.Message + " " + pException.StackTrace );
		}

		if ( bThreadSafe )
			ReleaseMutex();
	}

    /// <summary>
    /// Zapiše vrstico v indeksno datoteko.
    /// </summary>
    /// <param name="pIndexRow"></param>
    public static void WriteIndexRow(TIndexRow pIndexRow)
    {
        WriteIndexRow(true, pIndexRow, null);
    }

    /// <summary>
    /// Zapiše vrstico novega dokumenta v indeksno datoteko in v index.
    /// </summary>
    public static void SaveDocument(TIndexRow pIndexRow)
    {
        // Both locks are held across the file write and the memory update, so no locked reader
        // runs between the two; the inner calls pass false because the locks are already held.
        WaitMutex();
        WriteIndexRow(false, pIndexRow, null);
        AddIndexRow(false, pIndexRow);
        ReleaseMutex();
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="iComputer"></param>
    /// <param name="bIncludeDeleted"></param>
    /// <returns></returns>
    public static int LastSequence( int iComputer, bool bIncludeDeleted )
	{
		int						iRet	= 0;
		
		WaitMutex();

		try
		{
            // Walking backwards reaches each computer's highest sequence before its lower ones, so
            // the first match is its last sequence; the result is 0 when the computer has no
            // matching row.
            for (int i = m_aDocumentsByComputerSequence.Count - 1; i >= 0; i-- )
            {
                TIndexRow pRow = m_aDocumentsByComputerSequence.GetByIndex(i) as TIndexRow;
                if (pRow.m_iComputer != iComputer) continue;
                if (pRow.m_bDeleted && !bIncludeDeleted) continue;
                iRet = pRow.m_iSequence;
                break;
            }
		}
		catch( Exception pException )
		{
			CDebug.Debug( pException.Message + " " + pException.StackTrace );
			CDebug.Write( pException.Message + " " + pException.StackTrace );
		}

		ReleaseMutex();

		return iRet;
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="iCashier"></param>
	/// <param name="iType"></param>
	/// <param name="bIncludeDeleted"></param>
	/// <returns></returns>
	public static TIndexRow LastDocumentByDate( int iCashier, int iType, bool bIncludeDeleted )
	{
		TIndexRow						pRet		= null;

		WaitMutex();

		try
		{
            // Scans from the newest creation time, so the result is the latest document of this
            // cashier and type; for equal times the higher computer/sequence wins.
            for (int i = m_aDocumentsByDate.Count - 1; i >= 0; i-- )
            {
                TIndexRow pRow = m_aDocumentsByDate.GetByIndex(i) as TIndexRow;
                if (pRow.m_iCashier != iCashier) continue;
                if (pRow.m_iType != iType) continue;
                if (pRow.m_bDeleted && !bIncludeDeleted) continue;
                pRet = pRow; 
                break;
		    }
		}
		catch( Exception pException )
		{
			CDebug.Debug( pException.Message + " " + pException.StackTrace );
			CDebug.Write( pException.Message + " " + pException.StackTrace );
		}

		ReleaseMutex();

		return pRet;
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="iFursOffice"></param>
	/// <param name="iComputer"></param>
	/// <param name="bIncludeDeleted"></param>
	/// <returns></returns>
	public static TIndexRow LastDocumentByFursOfficeComputerTypeSequence( int iFursOffice, int iComputer, int iType, bool bIncludeDeleted )
	{
		TIndexRow						pRet		= null;

		WaitMutex();

		try
		{
            for (int i = m_aDocumentsByComputerSequence.Count - 1; i >= 0; i-- )
            {
                TIndexRow pRow = m_aDocumentsByComputerSequence.GetByIndex(i) as TIndexRow;
                // Rows without an office are skipped before the unboxing cast below, which would
                // throw on null.
                if (pRow.m_iFursOffice == null) continue;
                if ((int)pRow.m_iFursOffice != iFursOffice) continue;
                if (pRow.m_iComputer != iComputer) continue;
                if (pRow.m_iType != iType) continue;
                if (pRow.m_bDeleted && !bIncludeDeleted) continue;
                pRet = pRow; 
                break;
		    }
		}
		catch( Exception pException )
		{
			CDebug.Debug( pException.Message + " " + pException.StackTrace );
			CDebug.Write( pException.Message + " " + pException.StackTrace );
		}

		ReleaseMutex();

		return pRet;
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="bIncludeDeleted"></param>
	/// <returns></returns>
	public static TIndexRow LastDocumentByComputerTypeSequence( int iComputer, int iType, bool bIncludeDeleted )
	{
		TIndexRow						pRet		= null;

		WaitMutex();

		try
		{
            // The first match is the highest sequence of this computer with the given type; the
            // result is null when there is none.
            for (int i = m_aDocumentsByComputerSequence.Count - 1; i >= 0; i-- )
            {
                TIndexRow pRow = m_aDocumentsByComputerSequence.GetByIndex(i) as TIndexRow;
                if (pRow.m_iComputer != iComputer) continue;
                if (pRow.m_iType != iType) continue;
                if (pRow.m_bDeleted && !bIncludeDeleted) continue;
                pRet = pRow; 
                break;
			}
		}
		catch( Exception pException )
		{
			CDebug.Debug( pException.Message + " " + pException.StackTrace );
			CDebug.Write( pException.Message + " " + pException.StackTrace );
		}

		ReleaseMutex();

		return pRet;
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="sDocument"></param>
	/// <param name="iType"></param>
	/// <param name="iCashier"></param>
	/// <param name="bIncludeDeleted"></param>
	/// <returns></returns>
	public static TIndexRow GetDocumentByDocumentNumber( int iCashier, int iType, string sDocument, bool bIncludeDeleted )
	{
		TIndexRow										pIndexRow;
		TIndexRow										pRet		= null;

		WaitMutex();

		try
		{
			// Trimming lets " 42 " be treated as 42; null or empty text is passed on unchanged to
			// the check below.
			if ( sDocument != null && !sDocument.Equals("") )
				sDocument			= sDocument.Trim();
			// Text that CValidators.IsInteger accepts is compared with the numeric m_iDocument
			// after int.Parse; any other text is compared with m_sDocument.
			if ( CValidators.IsInteger( sDocument, false ) )
			{
				int										iDocument	= int.Parse( sDocument );
                for (int i = m_aDocumentsByDate.Count - 1; i >= 0; i-- )
                {
                    pIndexRow       = m_aDocumentsByDate.GetByIndex(i) as TIndexRow;
				    if ( pIndexRow.m_iCashier != iCashier ) continue;
				    if ( pIndexRow.m_iType != iType ) continue;
				    if ( pIndexRow.m_bDeleted && !bIncludeDeleted ) continue;
				    if ( pIndexRow.m_iDocument != iDocument ) continue;

				    pRet = pIndexRow;
				    break;
                }
			}
			else
			{
                for (int i = m_aDocumentsByDate.Count - 1; i >= 0; i-- )
                {
				    pIndexRow   = m_aDocumentsByDate.GetByIndex( i ) as TIndexRow;
				    if ( pIndexRow.m_iCashier != iCashier ) continue;
				    if ( pIndexRow.m_iType != iType ) continue;
				    if ( pIndexRow.m_bDeleted && !bIncludeDeleted ) continue;
				    // String != compares text, not references; the scan from the end returns the
				    // newest matching row by creation time.
				    if ( pIndexRow.m_sDocument != sDocument ) continue;
				    pRet = pIndexRow;
				    break;
                }
			}
		}
		catch( Exception pException )
		{
			CDebug.Debug( pException.Message + " " + pException.StackTrace );
			CDebug.Write( pException.Message + " " + pException.StackTrace );
		}

		ReleaseMutex();

		return pRet;
	}

	/// <summary>
	/// 
	/// </summary>
	public static void WaitMutex()
	{
		// Mutex ownership is reentrant, so code holding both locks can still call
		// OpenIndexFileForAppending, which waits on m_pFileMutex again. Each WaitMutex must be
		// paired with one ReleaseMutex on the same thread, because a Mutex can only be released by
		// the thread that owns it.
		m_pFileMutex.WaitOne();
		m_pIndexMutex.WaitOne();
	}

	/// <summary>
	/// 
	/// </summary>
	public static void ReleaseMutex()
	{
		m_pIndexMutex.ReleaseMutex();
		m_pFileMutex.ReleaseMutex();
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="iArchive"></param>
	/// <returns></returns>
	public static int LastArchive( int iArchive )
	{
		string		sFile;
		// Reads a stored number from the file named by iArchive in the last-archive folder. If the
		// file cannot be read or parsed, it is deleted and the loop runs again; that pass finds no
		// file and falls through to the scan below.
		while ( true )
		{
			if ( !CDirectory.Exists( CMobile.m_sDataFolder ) ) throw new Exception( "Ne najdem podatkovne mape programa. Preverite, če je podatkovna kartica vstavljena." );
			sFile			= string.Format( "{0}/{1}", CMobile.MOBILE_LASTARCHIVEFOLDER, iArchive );

			if ( CFile.Exists( sFile ) )
			{
				TextReader							pTR;
				pTR									= null;
				try
				{
					pTR								= new StreamReader( sFile );
					string							sLastArchive	= pTR.ReadToEnd();
					pTR.Close();

					int								iLast;
					iLast							= int.Parse( sLastArchive );
					return iLast;
				}
				catch ( Exception pException )
				{
					CDebug.Debug( pException.Message + " " + pException.StackTrace );
					try
					{
						pTR.Close();
					}
					catch ( Exception pException1 )
					{
						CDebug.Debug( pException1.Message + " " + pException1.StackTrace );
					}
					try
					{
						// If the unreadable file cannot be deleted, the method throws instead of
						// reading it again.
						CFile.Delete( sFile );
						continue;
					}
					catch ( Exception pException2 )
					{
						CDebug.Debug( pException2.Message + " " + pException2.StackTrace );
						throw new Exception( "Napaka pri računanju naslednje proste sekvence." );
					}
				}
			}
			break;
		}

		if ( !CFile.Exists( sFile ) )
		{
			// Without a stored number, the result is the largest number found in the names of
			// files one level below the archive folder, or 0 if there are none.
			int							iLargestSequence	= 0;
			int							iTemp;
			string						sArchiveFolder			= string.Format( "{0}/{1}", CMobile.MOBILE_ARCHIVEFOLDER, iArchive );

			if ( CDirectory.Exists( sArchiveFolder ) )
			{
				string[]				sDirs					= CDirectory.GetDirectories( sArchiveFolder );

				for ( int i = 0; i < sDirs.Length; i++ )
				{
					string				sDir					= sDirs[i];
					string[]			sFiles					= CDirectory.GetFiles( sDir );
					
					for ( int j = 0; j < sFiles.Length; j++ )
					{
						sFile			= sFiles[j];
						string			sFileOnly				= new FileInfo( sFile ).Name;

						try
						{
							string[]		sSplit		= sFileOnly.Split( new char[]{'.'} );

							// The text between the first and second dot is parsed, so a name like
							// "doc.57.dat" gives 57. Names with no such part, or with non-numeric
							// text there, are skipped by the empty catch.
							iTemp		= int.Parse( sSplit[1] );
							if ( iTemp > iLargestSequence ) iLargestSequence			= iTemp;
						}
						catch ( Exception )
						{
						}
					}

				}
			}
			return iLargestSequence;
		}
		else
			throw new Exception( "Napaka pri iskanju zaporedne sekvence zadnjega dokumenta." );
	}

	/// <summary>
	/// 
	/// </summary>
	private static void ClearIndex()
	{
		// ReIndex follows this with LoadIndex, which builds new collections.
		m_pIndex							= null;
		m_aDocumentsByComputerSequence		= null;
		m_aDocumentsByDate          		= null;
        m_pDocumentsByDate_InternalHash     = null;
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	/// <returns></returns>
	private static string GetIndexFile( int iComputer, int iSequence )
	{
        string                                          sRet;
		// Groups sequences in blocks of 100: sequences 1200 to 1299 all give 12 and so share one
		// file. The file name is the computer, then this number followed by XX, formatted through
		// CFormat.
		int												iTo100sysPart		= iSequence / 100;
		
		sRet				= string.Format( "{0}/{1}.{2}.dat", CMobile.MOBILE_INDEXFOLDER, iComputer, CFormat.Format(  iTo100sysPart.ToString() + "XX", CFormat.Right, "0", 10 ) );

		return sRet;
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="pBinaryReader"></param>
	/// <returns></returns>
	private static TIndexRow	ReadIndexRow( BinaryReader pBinaryReader )
	{
		TIndexRow						pRet;

		int								iComputer		= pBinaryReader.ReadInt32();
		int								iSequence		= pBinaryReader.ReadInt32();
		int								iType			= pBinaryReader.ReadByte();
		int								iDocument		= pBinaryReader.ReadInt32();
		int								iCashier		= pBinaryReader.ReadInt32();
        int                             iYear           = pBinaryReader.ReadByte() + 1970;
		int								iMonth			= pBinaryReader.ReadByte();
		int								iDay			= pBinaryReader.ReadByte();
		int								iHour			= pBinaryReader.ReadByte();
		int								iMinute			= pBinaryReader.ReadByte();
		int								iSecond			= pBinaryReader.ReadByte();
		bool							bDeleted		= pBinaryReader.ReadBoolean();
		
		// Boxed into ValueType so it can be set to null; -1 is the marker WriteIndexRow writes for
		// a missing office.
		ValueType						iFursOffice		= (ValueType)pBinaryReader.ReadInt32();
		if ( (int)iFursOffice == -1 ) iFursOffice		= null;
        int iUser = pBinaryReader.ReadInt32();

		ValueType						iTotal			= null;
		// Without the flag, the total stays null.
		if ( pBinaryReader.ReadBoolean() ) iTotal		= pBinaryReader.ReadDecimal();

		string							sDocument		= pBinaryReader.ReadString();

		// A wrong terminator means the reader is out of step with the record layout; the exception
		// ends loading of this file.
		byte							bEndOfLine		= pBinaryReader.ReadByte();
		if ( bEndOfLine != 0x0A )
			throw new Exception( "Unexpected character found." );
		// DateTime throws on impossible parts such as month 0, which also ends loading of the
		// file.
		DateTime						pCreated		= new DateTime( iYear, iMonth, iDay, iHour, iMinute, iSecond );
		pRet											= new TIndexRow( iComputer, iSequence, iType, iDocument, iCashier, pCreated, iFursOffice, bDeleted, iUser, iTotal, sDocument );
		return pRet;
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="pBinaryWriter"></param>
	private static void CloseIndexFile( BinaryReader pBinaryWriter )
	{
		FileStream					pFileStream				= null;
			
		// Each step is wrapped on its own, so a failure in one does not skip the others; errors
		// while closing are ignored.
		try { pFileStream = pBinaryWriter.BaseStream as FileStream; } catch { }
		try { pBinaryWriter.Close(); } catch { }
		try { pFileStream.Close(); } catch { }
	}
	
	/// <summary>
	/// 
	/// </summary>
	/// <param name="pBinaryWriter"></param>
	private static void CloseIndexFile( BinaryWriter pBinaryWriter )
	{
		// Same close sequence as the reader overload: writer first, then its underlying stream.
		FileStream				pFileStream		= null;
		try { pFileStream = pBinaryWriter.BaseStream as FileStream; } catch { }
		try { pBinaryWriter.Close(); } catch { }
		try { pFileStream.Close(); } catch { }
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	/// <returns></returns>
	private static BinaryReader	OpenIndexFileForReading( int iComputer, int iSequence )
	{
		BinaryReader					pRet;

		string							sFile				= GetIndexFile( iComputer, iSequence );
		try
		{
			m_pFileMutex.WaitOne();
			// FileMode.Open throws if the file is missing; the catch releases the mutex before
			// rethrowing, so the lock is not left held.
			FileStream					pFileStream			= new FileStream( sFile, FileMode.Open );
			BinaryReader				pBinaryReader		= new BinaryReader( pFileStream );
			m_pFileMutex.ReleaseMutex();
			pRet											= pBinaryReader;
		}
		catch( Exception pException )
		{
			m_pFileMutex.ReleaseMutex();
			throw pException;
		}

		return pRet;
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	/// <returns></returns>
	private static BinaryWriter	OpenIndexFileForAppending( int iComputer, int iSequence )
	{
		BinaryWriter						pBinaryWriter		= null;
		BinaryWriter						pRet;

		string							sFile				= GetIndexFile( iComputer, iSequence );
		try
		{
			m_pFileMutex.WaitOne();
			// FileMode.Append creates the file if it does not exist and writes at its end, so each
			// block file grows by one record per write.
			FileStream					pFileStream			= new FileStream( sFile, FileMode.Append );
			pBinaryWriter									= new BinaryWriter( pFileStream );
			m_pFileMutex.ReleaseMutex();
			pRet											= pBinaryWriter;
		}
		catch( Exception pException )
		{
			m_pFileMutex.ReleaseMutex();
			throw pException;
		}

		return pRet;
	}

	/// <summary>
	/// Zbriše indeksno datoteko.
	/// </summary>
	/// <param name="iComputer"></param>
	/// <param name="iSequence"></param>
	private static void	DeleteIndexFile( int iComputer, int iSequence )
	{
		string							sFile				= GetIndexFile( iComputer, iSequence );
		CFile.Delete( sFile );
	}

	/// <summary>
	/// 
	/// </summary>
	public class TIndexRow
	{
		public                  int             m_iComputer;
		public                  int             m_iSequence;
		public                  int             m_iType;
		public                  int             m_iDocument;
        public                  int             m_iCashier;

        public                  DateTime        m_pCreated;

        /// <summary>
        /// Holds a boxed int or null for no office; WriteIndexRow and
        /// LastDocumentByFursOfficeComputerTypeSequence unbox it as int.
        /// </summary>
        public                  ValueType       m_iFursOffice;
        public                  bool            m_bDeleted;
        public                  int             m_iUser;
        /// <summary>
        /// Holds a boxed decimal or null for no total.
        /// </summary>
        public                  ValueType       m_iTotal;
        public                  string          m_sDocument;
		
		public TIndexRow( int iComputer,
							int iSequence,
							int iType,
							int iDocument,
                            int iCashier,
							DateTime pCreated,
							ValueType iFursOffice,
							bool bDeleted,
							int iUser,
                            ValueType iTotal,
							string sDocument )
		{
			m_iComputer											= iComputer;
			m_iSequence											= iSequence;
			m_iType												= iType;
			m_iDocument											= iDocument;
			m_iCashier											= iCashier;
			m_pCreated											= pCreated;
			m_iFursOffice										= iFursOffice;
			m_bDeleted											= bDeleted;
			m_iUser												= iUser;
			m_iTotal											= iTotal;
			m_sDocument											= sDocument;
		}
	}

	/// <summary>
	/// Za sortiranje mojih itemsov v laden component.
	/// </summary>
	public class CIndexRowComparer : CComparer
	{
		public override object GetValue( object pObject, Column pColumn )
		{
			object										pRet;
			TIndexRow									pIndexRow	= pObject as TIndexRow;

			// Column names are matched exactly, including case, and each returns the boxed field
			// value the comparer sorts on.
			if ( pColumn.m_sColumn == "iComputer" ) pRet = pIndexRow.m_iComputer;
			else if ( pColumn.m_sColumn == "iSequence" ) pRet = pIndexRow.m_iSequence;
			else if ( pColumn.m_sColumn == "iType" ) pRet = pIndexRow.m_iType;
			else if ( pColumn.m_sColumn == "iDocument" ) pRet = pIndexRow.m_iDocument;
			else if ( pColumn.m_sColumn == "iCashier" ) pRet = pIndexRow.m_iCashier;
			else if ( pColumn.m_sColumn == "pCreated" ) pRet = pIndexRow.m_pCreated;
			else if ( pColumn.m_sColumn == "iFursOffice" ) pRet = pIndexRow.m_iFursOffice;
			else if ( pColumn.m_sColumn == "bDeleted" ) pRet = pIndexRow.m_bDeleted;
			else if ( pColumn.m_sColumn == "iUser" ) pRet = pIndexRow.m_iUser;
			else if ( pColumn.m_sColumn == "iTotal" ) pRet = pIndexRow.m_iTotal;
			else if ( pColumn.m_sColumn == "sDocument" ) pRet = pIndexRow.m_sDocument;

			else
			{
				// An unknown column is logged and gives null instead of throwing.
				CDebug.Debug( "CIndex::CIndexRowComparer::GetValue: Column " + pColumn.m_sColumn + " does not exist." );
				pRet	= null;
			}
			
			return pRet;
		}
	}

	/// <summary>
	/// Reads every index file into the lists. A file that breaks off keeps the rows read before
	/// the break, and the load reports false.
	/// </summary>
	private static bool LoadIndex()
	{
		bool							bRet				= true;

		// New collections replace the old ones, so rows from an earlier load do not remain.
		m_pIndex							= new Hashtable();
		m_aDocumentsByComputerSequence		= new SortedList();
		m_aDocumentsByDate					= new SortedList();
		m_pDocumentsByDate_InternalHash		= new Hashtable();

		foreach ( string sFile in CDirectory.GetFiles( CMobile.MOBILE_INDEXFOLDER, "*.dat" ) )
		{
			// FileShare.ReadWrite lets the file be opened while other handles on it, including
			// writers, are open.
			BinaryReader				pBinaryReader		= new BinaryReader( new FileStream( sFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) );
			try
			{
				// Reads records up to the end of the stream; a record cut short makes ReadIndexRow
				// throw, which ends this file's loop.
				while ( pBinaryReader.BaseStream.Position < pBinaryReader.BaseStream.Length )
					AddIndexRow( false, ReadIndexRow( pBinaryReader ) );
			}
			catch ( Exception pException )
			{
				CDebug.Debug( "CIndex::LoadIndex: " + sFile + " " + pException.Message );
				CDebug.Write( "CIndex::LoadIndex: " + sFile + " " + pException.Message );
				bRet							= false;
			}
			// The reader is closed whether or not the file loaded fully, and the next file is
			// still read.
			CloseIndexFile( pBinaryReader );
		}

		return bRet;
	}
}
