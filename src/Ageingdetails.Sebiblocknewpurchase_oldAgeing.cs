/*
 * Exports four passes of text files from an ageing XML file, matched against client rows from an
 * Oracle query, and returns a table listing every file written. The query result gets a primary
 * key so each ageing row can be looked up by the same key column. Each pass writes a cash file and
 * a derivatives file, and the third pass also writes an ageing file. Each row goes into a file
 * only if its matched type code fits the pass and the amount for that file is non-zero. After each
 * file is closed, its row count, size and write time are recorded through the shared library
 * object. Both outcome and errors are reported through loLdcommon.gcErrormessage, and
 * loLdcommon.gcConn is left disposed and null once the try block has run, so the caller must
 * supply a fresh open connection before the next call.
 */
namespace Ageing
{
	public partial class Ageingdetails : BLL.BllDisposable
	{
		/// <summary>
		/// tblFilename is null after every failure that sets a message, and also when the output
		/// folder can't be created. tnIgnoreprovider equal to 1 turns off the per-pass type-code
		/// filter, so every matched row is a candidate in all four passes.
		/// </summary>
		public void Sebiblocknewpurchase_oldAgeing(string tcFirmfilter, string tcFilepath, out System.Data.DataTable tblFilename, Ldcommon.ldclasslibrary loLdcommon, string tcAgeingfile, string tcBlockcashfile, string tcBlockderfile, int tnIgnoreprovider, System.DateTime tdFinancedate, string tcBlockAgeingfile)
		{
			// The out parameter must be assigned before any return, so it gets an empty table here
			// even though the failure paths below replace it with null.
			tblFilename = new System.Data.DataTable();
			// Both checks below return before the try block, so the finally block does not run on
			// these paths and gcConn stays set and undisposed.
			if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(1);
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				tblFilename = null;
				return;
			}
			// This rejects a 32-bit process on a 64-bit system. Nothing is opened at this point,
			// so returning early leaves nothing to clean up.
			if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
			{
				loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(205);
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				tblFilename = null;
				return;
			}
			// The writers are declared outside the try so the catch block can close whichever of
			// them were open when an exception was thrown.
			System.IO.StreamWriter streamWriter = null;
			System.IO.StreamWriter streamWriter2 = null;
			System.IO.StreamWriter streamWriter3 = null;
			// lcStr holds the SQL currently being built or run, so the error log in the catch
			// block records the query that was in progress.
			string lcStr = string.Empty;
			try
			{
				// The cash and derivatives file names are checked here, and the ageing file name
				// in the next branch, before any query or file work is done. A missing name sets a
				// message and returns a null table, and the finally block still disposes the
				// connection.
				if (string.IsNullOrEmpty(tcBlockcashfile))
				{
					loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301761);
					tblFilename = null;
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
				}
				else if (string.IsNullOrEmpty(tcBlockderfile))
				{
					loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301761);
					tblFilename = null;
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
				}
				else if (string.IsNullOrEmpty(tcBlockAgeingfile))
				{
					// The ageing file name has its own message key, separate from the one shared
					// by the cash and derivatives checks.
					loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304005);
					tblFilename = null;
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
				}
				else
				{
					System.Data.DataTable dataTable = new System.Data.DataTable();
					// The whole ageing file is loaded into memory. ReadXml on a DataTable needs
					// the file to carry its own schema, and an unreadable file throws, which ends
					// up in the catch block.
					dataTable.ReadXml(tcAgeingfile);

					System.Data.DataTable dataTable2 = new System.Data.DataTable();
					// The caller's firm filter has one substring swapped for another and is
					// wrapped between a lookup prefix and suffix before it is added to the WHERE
					// text. The filter text is pasted straight into the SQL, so it must already be
					// valid query syntax.
					string lcFilter = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301876) + tcFirmfilter.Replace(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(5278), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301941)) + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(5330);
					lcStr = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302004);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302097);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302229);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302334);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(33014);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302405);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302518);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302623);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302688);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302787);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302878);
					// The query is built by concatenating fixed lookup pieces, with the firm
					// filter inserted before the two closing pieces.
					lcStr += lcFilter;

					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(25854);
					lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302913);
					// The adapter is stored on the shared object rather than in a local, so the
					// finally block can dispose it whatever path is taken.
					loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcStr, loLdcommon.gcConn);
					loLdcommon.moDataadapter.Fill(dataTable2);
					// No client rows means nothing can be matched, so the run stops with a message
					// and a null result, and no files are created.
					if (dataTable2.Rows.Count == 0)
					{
						loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(302990);
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tblFilename = null;
						if (dataTable != null)
						{
							dataTable.Dispose();
						}
						dataTable = null;
						if (dataTable2 != null)
						{
							dataTable2.Dispose();
						}
						dataTable2 = null;
					}
					else
					{
						// A primary key is needed for Rows.Find below. If the query returns
						// duplicate values in this column, setting the key throws and control
						// passes to the catch block.
						dataTable2.PrimaryKey = new System.Data.DataColumn[]
						{
							dataTable2.Columns[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122857)]
						};
						string lcPath;
						// A blank path falls back to the system temp folder. A non-blank path is
						// trimmed but must otherwise be usable as given.
						if (tcFilepath.Trim() == "")
						{
							lcPath = System.IO.Path.GetTempPath();
						}
						else
						{
							lcPath = tcFilepath.Trim();
						}
						// The folder is created only when it is missing. If creation fails, the
						// method returns a null table and does not set a new message here.
						if (!System.IO.Directory.Exists(lcPath) && !loLdcommon.Createdirectory(lcPath))
						{
							tblFilename = null;
						}
						else
						{
							// lnSr counts every ageing row scanned, matched or not. lnMf counts
							// lines in the cash file and lnDebitbalancesr counts lines in the
							// derivatives file. All three are reset before each later pass.
							int lnSr = 0;
							int lnMf = 0;
							int lnDebitbalancesr = 0;
							// Each pass puts its files under lcPath, after a pass-specific piece
							// is inserted before the caller's file name. The same caller names are
							// reused in every pass, so the pass piece is what keeps the files
							// apart.
							string lcFilenameandPathCash = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303087) + tcBlockcashfile;
							string lcFilenameandPathDeriv = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303087) + tcBlockderfile;
							// This second query is run only to fill tblFilename, which gives the
							// output table the columns the file-path and count rows are written
							// into.
							lcStr = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303100);
							lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303171);
							lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303214);
							lcStr += A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303235);

							loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcStr, loLdcommon.gcConn);
							loLdcommon.moDataadapter.Fill(tblFilename);
							// Every file gets a row holding its full path and a zero in the second
							// column, so the caller gets one row per file on top of whatever the
							// query returned. In all, nine rows are added over the four passes.
							System.Data.DataRow dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathCash;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathDeriv;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							// StreamWriter overwrites any file already at this path, so rerunning
							// with the same names replaces the earlier output.
							streamWriter = new System.IO.StreamWriter(lcFilenameandPathCash);
							streamWriter2 = new System.IO.StreamWriter(lcFilenameandPathDeriv);
							for (int i = 0; i <= dataTable.Rows.Count - 1; i++)
							{
								// lnSr is incremented before the lookup, so unmatched rows still
								// count. For example, 10 ageing rows with 3 matches give lnSr = 10
								// whatever is written.
								lnSr++;
								// The lookup uses the same key column that was set as primary key
								// on the query result, so it joins each ageing row to its client
								// row or returns null.
								System.Data.DataRow dataRow2 = dataTable2.Rows.Find(new object[]
								{
									dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122857)]
								});
								if (dataRow2 != null)
								{
									// Passes one and two accept a type code of 2, pass three
									// accepts 5 and pass four accepts 7. Convert.ToInt32 throws if
									// the code is null or not numeric.
									if (System.Convert.ToInt32(dataRow2[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303293)]) == 2 || tnIgnoreprovider == 1)
									{
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)])) && System.Convert.ToDouble(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)]) != 0.0)
										{
											lnMf++;
											// When the checked column of the matched client row is
											// non-blank, the first field comes from another column
											// of that row. Otherwise it falls back to the ageing
											// row's own code, so the line always holds two trimmed
											// fields between a lookup prefix and suffix.
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303347) + System.Convert.ToString(!string.IsNullOrWhiteSpace(System.Convert.ToString(dataRow2[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303352)])) ? dataRow2[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303383)] : dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(3704) + System.Convert.ToString(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303414));
										}
										// The derivatives file is decided separately from the cash
										// file, so one ageing row can add a line to both files, to
										// only one, or to neither.
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)])) && System.Convert.ToDouble(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)]) != 0.0)
										{
											lnDebitbalancesr++;
											streamWriter2.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303347) + System.Convert.ToString(!string.IsNullOrWhiteSpace(System.Convert.ToString(dataRow2[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303352)])) ? dataRow2[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303383)] : dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(3704) + System.Convert.ToString(dataTable.Rows[i][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303414));
										}
									}
								}
							}
							// Closing flushes the buffered text, which must happen before the
							// FileInfo and GetLastWriteTime calls below read the file's size and
							// time.
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
							if (streamWriter2 != null)
							{
								streamWriter2.Close();
							}
							// The statistics record gets the total rows scanned and the lines
							// written, so for 10 rows of which 2 qualified, it stores 10 and 2,
							// together with the file's length and last write time.
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304114), lcFilenameandPathCash, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnMf, new System.IO.FileInfo(lcFilenameandPathCash).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathCash), 0, 0.0);
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304157), lcFilenameandPathDeriv, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnDebitbalancesr, new System.IO.FileInfo(lcFilenameandPathDeriv).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0.0);
							// The second pass repeats the first with a different folder piece and
							// a different line suffix. The filter, amount tests and field choice
							// are the same.
							lcFilenameandPathCash = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303516) + tcBlockcashfile;
							lcFilenameandPathDeriv = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303516) + tcBlockderfile;
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathCash;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathDeriv;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							streamWriter = new System.IO.StreamWriter(lcFilenameandPathCash);
							streamWriter2 = new System.IO.StreamWriter(lcFilenameandPathDeriv);
							// The counters are reset so each pass records only its own totals.
							// Without the reset, the second pass would report first-pass counts
							// added to its own.
							lnSr = 0;
							lnMf = 0;
							lnDebitbalancesr = 0;
							// This is the same scan as the first pass, run over the same in-memory
							// tables, so no query is run again.
							for (int j = 0; j <= dataTable.Rows.Count - 1; j++)
							{
								lnSr++;
								System.Data.DataRow dataRow3 = dataTable2.Rows.Find(new object[]
								{
									dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122857)]
								});
								if (dataRow3 != null)
								{
									if (System.Convert.ToInt32(dataRow3[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303293)]) == 2 || tnIgnoreprovider == 1)
									{
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)])) && System.Convert.ToDouble(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)]) != 0.0)
										{
											lnMf++;
											// This differs from the first pass only in the closing
											// lookup suffix appended to the line.
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303347) + System.Convert.ToString(!string.IsNullOrWhiteSpace(System.Convert.ToString(dataRow3[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303352)])) ? dataRow3[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303383)] : dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(3704) + System.Convert.ToString(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303545));
										}
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)])) && System.Convert.ToDouble(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)]) != 0.0)
										{
											lnDebitbalancesr++;
											streamWriter2.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303347) + System.Convert.ToString(!string.IsNullOrWhiteSpace(System.Convert.ToString(dataRow3[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303352)])) ? dataRow3[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303383)] : dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(3704) + System.Convert.ToString(dataTable.Rows[j][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303545));
										}
									}
								}
							}
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
							if (streamWriter2 != null)
							{
								streamWriter2.Close();
							}
							// These statistics rows use their own lookup keys, so each pass's
							// files are recorded under separate labels.
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304196), lcFilenameandPathCash, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnMf, new System.IO.FileInfo(lcFilenameandPathCash).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathCash), 0, 0.0);
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304243), lcFilenameandPathDeriv, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnDebitbalancesr, new System.IO.FileInfo(lcFilenameandPathDeriv).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0.0);
							// The third pass uses different folder pieces for cash and for
							// derivatives, and the ageing file shares the derivatives piece.
							lcFilenameandPathCash = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303634) + tcBlockcashfile;
							lcFilenameandPathDeriv = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303653) + tcBlockderfile;
							string lcFilenameandPathAgeing = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303653) + tcBlockAgeingfile;
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathCash;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathDeriv;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathAgeing;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							streamWriter = new System.IO.StreamWriter(lcFilenameandPathCash);
							streamWriter2 = new System.IO.StreamWriter(lcFilenameandPathDeriv);
							// The third writer exists only in this pass. It is created before the
							// scan, so the ageing file is created even if no row qualifies, and it
							// is then empty.
							streamWriter3 = new System.IO.StreamWriter(lcFilenameandPathAgeing);
							lnSr = 0;
							lnMf = 0;
							lnDebitbalancesr = 0;
							// lnAgeingsr counts derivatives rows written in this pass. It also
							// controls the one-time header in the ageing file.
							int lnAgeingsr = 0;
							for (int k = 0; k <= dataTable.Rows.Count - 1; k++)
							{
								lnSr++;
								System.Data.DataRow dataRow4 = dataTable2.Rows.Find(new object[]
								{
									dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122857)]
								});
								if (dataRow4 != null)
								{
									// Only type code 5 qualifies in this pass, unless the ignore
									// flag is set.
									if (System.Convert.ToInt32(dataRow4[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303293)]) == 5 || tnIgnoreprovider == 1)
									{
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)])) && System.Convert.ToDouble(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)]) != 0.0)
										{
											lnMf++;
											// From the third pass on, the lines hold only the
											// trimmed ageing code. Each qualifying cash row writes
											// two lines with different suffixes, so lnMf counts
											// rows, not lines: 3 rows give 6 lines and lnMf = 3.
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304286));
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304329));
										}
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)])) && System.Convert.ToDouble(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)]) != 0.0)
										{
											lnDebitbalancesr++;
											streamWriter2.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304372));
											lnAgeingsr++;
											// The header is written just before the first data
											// line. If no rows qualify, the ageing file has no
											// header either.
											if (lnAgeingsr == 1)
											{
												streamWriter3.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304415));
											}
											// Every derivatives line in this pass is matched by a
											// line in the ageing file, so the two files always
											// have the same number of data rows.
											streamWriter3.WriteLine(System.Convert.ToString(dataTable.Rows[k][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304476));
										}
									}
								}
							}
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
							if (streamWriter2 != null)
							{
								streamWriter2.Close();
							}
							if (streamWriter3 != null)
							{
								streamWriter3.Close();
							}
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304505), lcFilenameandPathCash, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnMf, new System.IO.FileInfo(lcFilenameandPathCash).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathCash), 0, 0.0);
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304554), lcFilenameandPathDeriv, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnDebitbalancesr, new System.IO.FileInfo(lcFilenameandPathDeriv).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0.0);
							// The ageing file gets its own statistics record, with lnAgeingsr as
							// its line count.
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304599), lcFilenameandPathAgeing, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnAgeingsr, new System.IO.FileInfo(lcFilenameandPathAgeing).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathAgeing), 0, 0.0);
							// The fourth pass shares one folder piece for both files and accepts
							// type code 7. Otherwise its output format is the same as the third
							// pass, without the ageing file.
							lcFilenameandPathCash = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303940) + tcBlockcashfile;
							lcFilenameandPathDeriv = lcPath + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303940) + tcBlockderfile;
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathCash;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							dataRow = tblFilename.NewRow();
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(301431)] = lcFilenameandPathDeriv;
							dataRow[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303274)] = 0;
							tblFilename.Rows.Add(dataRow);
							streamWriter = new System.IO.StreamWriter(lcFilenameandPathCash);
							streamWriter2 = new System.IO.StreamWriter(lcFilenameandPathDeriv);
							lnSr = 0;
							lnMf = 0;
							lnDebitbalancesr = 0;
							// The loop bound is Count - 1 with <=, so an empty ageing table runs
							// no iterations, and the files are created empty.
							for (int l = 0; l <= dataTable.Rows.Count - 1; l++)
							{
								lnSr++;
								System.Data.DataRow dataRow5 = dataTable2.Rows.Find(new object[]
								{
									dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122857)]
								});
								if (dataRow5 != null)
								{
									if (System.Convert.ToInt32(dataRow5[A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303293)]) == 7 || tnIgnoreprovider == 1)
									{
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)])) && System.Convert.ToDouble(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122987)]) != 0.0)
										{
											lnMf++;
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304286));
											streamWriter.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304329));
										}
										if (!string.IsNullOrWhiteSpace(System.Convert.ToString(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)])) && System.Convert.ToDouble(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(122935)]) != 0.0)
										{
											lnDebitbalancesr++;
											streamWriter2.WriteLine(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(303672) + System.Convert.ToString(dataTable.Rows[l][A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123497)]).Trim() + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304372));
										}
									}
								}
							}
							if (streamWriter != null)
							{
								streamWriter.Close();
							}
							if (streamWriter2 != null)
							{
								streamWriter2.Close();
							}
							// Close has already released the files. Dispose and clearing the
							// references follow the same pattern the catch block uses.
							if (streamWriter != null)
							{
								streamWriter.Dispose();
							}
							if (streamWriter2 != null)
							{
								streamWriter2.Dispose();
							}
							streamWriter = null;
							streamWriter2 = null;
							// Disposing the tables here is safe because their values are no longer
							// needed. The statistics calls below read only from the files on disk
							// and the counters.
							if (dataTable != null)
							{
								dataTable.Dispose();
							}
							dataTable = null;
							if (dataTable2 != null)
							{
								dataTable2.Dispose();
							}
							dataTable2 = null;
							lcStr = null;
							dataRow = null;
							// The fourth pass's statistics are recorded after the local cleanup.
							// They depend only on the paths and counters, which are still set.
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304652), lcFilenameandPathCash, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnMf, new System.IO.FileInfo(lcFilenameandPathCash).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathCash), 0, 0.0);
							loLdcommon.setUserImportFilesstat(tdFinancedate, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(304693), lcFilenameandPathDeriv, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), 0, lnSr, lnDebitbalancesr, new System.IO.FileInfo(lcFilenameandPathDeriv).Length, System.IO.File.GetLastWriteTime(lcFilenameandPathDeriv), 0, 0.0);
							// On success, the status field is set to a fixed lookup text, so the
							// caller reads the same field for both success and failure.
							loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123516);
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// lnStep stays 0 unless the stack trace contains the marker found by the pattern
				// below.
				int lnStep = 0;
				// The match must also be past the start of the trace. A match at index 0 is
				// treated the same as no match.
				if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123589)) && System.Text.RegularExpressions.Regex.Match(ex.StackTrace, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123589)).Index > 0)
				{
					// The number is taken from six characters past where the second lookup text
					// starts, up to the first carriage return or newline. It is then converted to
					// an integer.
					lnStep = System.Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf(A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123600), 0) + 6).Split('\r', '\n')[0]);
				}
				// Each writer that was open when the exception happened is closed here. This
				// releases the partly written file, but that file is not listed in the statistics.
				if (streamWriter != null)
				{
					streamWriter.Close();
				}
				if (streamWriter2 != null)
				{
					streamWriter2.Close();
				}
				if (streamWriter3 != null)
				{
					streamWriter3.Close();
				}
				if (streamWriter != null)
				{
					streamWriter.Dispose();
				}
				if (streamWriter2 != null)
				{
					streamWriter2.Dispose();
				}
				streamWriter = null;
				streamWriter2 = null;
				// The message combines the lookup prefix, the exception text, the method name
				// found by reflection, and the step number. It replaces any earlier status in
				// gcErrormessage.
				loLdcommon.gcErrormessage = A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123613) + ex.Message + System.Environment.NewLine + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123660) + System.Reflection.MethodBase.GetCurrentMethod().Name + A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(123679) + lnStep.ToString();
				// The log entry gets the stack trace, the composed message, the firm filter and
				// lcStr. lcStr holds the last query built, or null if the failure came after the
				// final cleanup.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, tcFirmfilter, A.c5017699bd238949a5e6169185bb7bd00.cefacc22d6b4f97f3e9b910add22e9b3f(6957), lcStr);
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
			}
			finally
			{
				// The finally block runs after every path inside the try, successful or not, so
				// the adapter is released whichever query ran last.
				if (loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;
				// The shared connection is disposed and cleared on every path that reaches the
				// try. Any later use of loLdcommon.gcConn needs a new connection assigned first.
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
