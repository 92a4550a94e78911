/*
 * A small progress form that zips files into one archive, extracts an archive into a folder, and
 * sums archive contents by top-level folder. Compress and Uncompress show the form, copy data in
 * 4096-byte blocks through SharpZipLib streams, update the bar and percentage label as entries are
 * handled, and hide the form before returning. Both return an empty string on success. On low disk
 * space or an error they return a localized ResMap message instead of throwing. fetchZipDirList is
 * static and does not use the form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

using ICSharpCode.SharpZipLib.Zip;


namespace Calleno.MMICommon
{
	/// <summary>
	/// Zip BOX
	/// </summary>
	public class ZipBox : System.Windows.Forms.Form
	{
		
		private System.Windows.Forms.Label m_Lab_ZipInfo;
		private System.Windows.Forms.ProgressBar m_Zip_ProgressBar;
		private System.Windows.Forms.Label m_Lab_Percent;

		public ZipBox()
		{
			InitializeComponent();
		}

		public void PutTitle(string strTitle)
		{
			this.Text = strTitle;
		}

		public void PutContext(string strContext)
		{
			m_Lab_ZipInfo.Text = strContext;
		}

		/// <summary>
		/// files and displayfiles are paired by index: files[i] is read from disk and stored under
		/// the entry name displayfiles[i]. level goes to SetLevel, and an empty strComment leaves
		/// the archive without a comment.
		/// </summary>
		public string Compress(string[] files, string[] displayfiles, string zipFileName, int level, string strComment)
		{
			this.Show();
			m_Lab_Percent.Text = "0%";
			try
			{
				string[] filenames = files;
				
				// Only the folder part of zipFileName, up to its last backslash, is checked. A
				// name with no backslash makes Substring throw, which ends in the catch's failure
				// message.
				if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf(@"\"))) < 1000)
				{
					// if Memory < 1MB Cancel Operation and return
					this.Hide();
					return ResMap.Lookup("MMI::Common::LeakMemory");
				}

				FileStream fileStream = new FileStream(zipFileName, FileMode.Create);
				using( ZipOutputStream outStream = new ZipOutputStream(fileStream))
				{
					outStream.SetLevel(level);
					int j=0;
					for (int i = 0; i < filenames.Length; i++)
					{
						string filename = filenames[i];
						ZipEntry entry = new ZipEntry(displayfiles[j]);
						
						outStream.PutNextEntry(entry);
						using (FileStream fileStreamSrc = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read ))
						{
							long srclength = 0; 
							fileStreamSrc.Seek(0,SeekOrigin.End);
							srclength = fileStreamSrc.Position;
							fileStreamSrc.Seek(0,SeekOrigin.Begin);

							// Each source file is measured by seeking to its end. Its whole size
							// must fit in the target drive's free space before any bytes are
							// copied.
							if (Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf(@"\"))) < System.Convert.ToUInt64(srclength))
							{
								// if free space < source file size Cancel Operation and return
								outStream.Close();
								fileStreamSrc.Close();
								this.Hide();
								return ResMap.Lookup("MMI::Common::LeakMemory");	
							}

							byte[] buffer = new byte[4096];
							int size = 0;
							while ((size = fileStreamSrc.Read(buffer, 0, buffer.Length)) > 0)
							{
								outStream.Write(buffer, 0, size);
							}
							fileStreamSrc.Close();
						}
						j++;
						// update progressbar
						m_Zip_ProgressBar.Value = (j * 100) / filenames.Length;
						m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString()+"%";
						// Update repaints the form at once, so progress shows while this loop
						// keeps the thread busy.
						this.Update();
					}
					if (strComment.Length != 0)
					{
						outStream.SetComment(strComment);
					}			
					outStream.Finish();
					outStream.Close();
					fileStream.Close();
				}

			}
			catch (Exception e)
			{
				// Any exception, such as a missing source file, returns the zip failure message
				// followed by the exception text.
				this.Hide();
				string strErrorMsg = ResMap.Lookup("MMI::ZipFileFail") + "\n" + e.Message;
				return strErrorMsg;			
			}

			this.Hide();
			return "";

		}

		/// <summary>
		/// Extracts entries of zipFileName under strTargetDir. An empty usedFolder extracts every
		/// entry; otherwise only entries that pass FindFolderInList are written.
		/// </summary>
		public string Uncompress(string zipFileName, string strTargetDir, string[] usedFolder)
		{
			this.Show();
			m_Lab_Percent.Text = "0%";
			try
			{
                using (ZipInputStream zipFileStream = new ZipInputStream(System.IO.File.OpenRead(zipFileName)))
				{
					//Write Directory if not exist
					Disk.Dir.CheckAndCreate(strTargetDir);

					ZipEntry zipEntry;
					// The archive is read once beforehand to count its entries, which gives the
					// divisor for the percentage. j counts skipped entries and written files.
					int intEntryTotal = GetTotalEntry(zipFileName);
					int j = 0;

					while ((zipEntry = zipFileStream.GetNextEntry()) != null)
					{
						if (!FindFolderInList(	zipEntry.Name , usedFolder))
						{
							j++;
							continue;
						}

						// An entry whose size is zero or less skips the free-space check.
						if (zipEntry.Size > 0 && Disk.GetFreeSpace(strTargetDir) < (ulong)zipEntry.Size)
						{
							// if free space < entry size Cancel Operation and return
							zipFileStream.Close();
							this.Hide();
							return ResMap.Lookup("MMI::Common::LeakMemory");
						}

						const int cisize= 4096;
						byte[] buffer = new byte[cisize];
						int size = cisize;

						// Zip entry names use forward slashes; they are turned into backslashes so
						// they can be joined to strTargetDir.
						string tmpStr=zipEntry.Name.Replace("/","\\");
						// An entry whose resolved path falls outside strTargetDir, for example one
						// named "..\x", is skipped and not written.
						if (!IsInsideFolder(strTargetDir, strTargetDir + "\\" + tmpStr))
						{
							j++;
							continue;
						}
						//Write Directory if not exist
						CreateFolderByName(strTargetDir + "\\" + tmpStr);
						if (!zipEntry.IsDirectory)
						{
                            // A file that fails to write ends the extraction with the failure
                            // message, as any other error does.
                            try
                            {
                                using (FileStream streamWriter = new FileStream(strTargetDir + "\\" + tmpStr, FileMode.Create))
                                {
                                    while (true)
                                    {
                                        size = zipFileStream.Read(buffer, 0, buffer.Length);
                                        if (size <= 0) { break; }
                                        streamWriter.Write(buffer, 0, size);
                                    }
                                    streamWriter.Close();
                                }
                            }
                            catch
							{
								this.Hide();
								return ResMap.Lookup("MMI::UnZipFileFail");
							}
							j++;
						}

						// update progressbar
						m_Zip_ProgressBar.Value = (j * 100) / intEntryTotal;
						m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString()+"%";
						this.Update();
					} 
					zipFileStream.Close();
				}			
			}
			catch (Exception)
			{
				this.Hide();
				// Errors while opening or reading the archive, or creating the target folder, end
				// here with the unzip failure message.
				return ResMap.Lookup("MMI::UnZipFileFail");				
			}
			this.Hide();
			return "";
		}

		/// <summary>
		/// Fetch folder and database size in zip file.
		/// </summary>
		/// <param name="zipFileName">zip file path</param>
		public static System.Collections.Generic.List<FolderSizeInfo> fetchZipDirList(string zipFileName)
		{
			try
			{
				// Returns null for a name without the .zip extension, a missing file, or any read
				// error. Otherwise it returns one item per top-level folder, holding the summed
				// entry sizes.
				if (Disk.File.ExtNotEqu(zipFileName, ".zip") || !System.IO.File.Exists(zipFileName))
					return null;

				System.Collections.Generic.List<FolderSizeInfo> folderInZip = new System.Collections.Generic.List<FolderSizeInfo>();

				System.IO.FileStream fileStream = System.IO.File.OpenRead(zipFileName);

                using (ZipInputStream zipFileStream = new ZipInputStream(fileStream))
				{
					ZipEntry zipEntry;
					FolderSizeInfo fsInfo = new FolderSizeInfo();
					string lastName = "";
					int findPoint = 0;

					while ((zipEntry = zipFileStream.GetNextEntry()) != null)
					{
						bool isInArray = false;

						// This is the length of the top-level folder name. An entry with no
						// separator (the installer's configuration file) is in no folder: skipped.
						findPoint = zipEntry.Name.IndexOf("\\") > -1 ? zipEntry.Name.IndexOf("\\") : zipEntry.Name.IndexOf("/");
						if (findPoint < 0) continue;

						// A name already stored, or equal to the folder currently being summed,
						// counts as known. A known name adds to the current total instead of
						// starting a new one.
						for (int j = folderInZip.Count - 1; j >= 0; j--)
						{
							if (folderInZip[j].Name == zipEntry.Name.Substring(0, findPoint))
							{
								isInArray = true;
								break;
							}
						}
						if (!isInArray && fsInfo.Name == zipEntry.Name.Substring(0, findPoint))
						{
							isInArray = true;
						}

						lastName = zipEntry.Name.Substring(0, findPoint);

						// A new folder name closes the current total. For example, with "A/x" 10,
						// "A/y" 5 and "B/z" 7, A is stored with 15 when B/z arrives, and B starts
						// at 7. A total of zero is not stored.
						if (!isInArray)
						{
							if (fsInfo.FolderSize > 0)
							{
								folderInZip.Add(fsInfo);
							}
							fsInfo = new FolderSizeInfo();
							fsInfo.Name = zipEntry.Name.Substring(0, findPoint);
						}

						fsInfo.FolderSize += zipEntry.Size;
					}

					bool isInArrays = false;

					// After the loop, the last folder's total is added unless its name is already
					// in the list, so the example above ends as A:15, B:7.
					for (int iii = folderInZip.Count - 1; iii >= 0; iii--)
					{
						if (folderInZip[iii].Name == lastName.Substring(0, findPoint))
						{
							isInArrays = true;
							break;
						}
					}
					if (!isInArrays)
						folderInZip.Add(fsInfo);

					zipFileStream.Close();
				}
				return folderInZip;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// A top-level folder name and the sum of the sizes of its entries.
		/// </summary>
		public struct FolderSizeInfo
		{
			public string Name;
			public long FolderSize;
		}


		/// <summary>
		/// Find Unzip file in wich folder defined
		/// </summary>
		bool FindFolderInList(string unzipFileName, string[] usedFolder)
		{
			// An empty filter accepts every entry. Matching is a substring test anywhere in the
			// name, so "NC" accepts both "NC/a" and "MyNC/b".
			if (usedFolder.Length < 1)
				return true;
			for (int i = 0; i < usedFolder.Length; i++)
			{
				string s = usedFolder[i];
				if (unzipFileName.IndexOf(s) > -1)
				{
					return true;
				}
			}
			return false;
		}

		// to compute how many files in a zip file,
		// it must be called to create correct progress range.
		int GetTotalEntry(string FileName)
		{			
			// Opens the archive separately and counts every entry, directories included.
			int intCount=0;
            using (ZipInputStream zipFileStream = new ZipInputStream(File.OpenRead(FileName)))
			{
				while (zipFileStream.GetNextEntry() != null)
				{
					intCount++;
				}
			}

			return intCount;
		}

		/// <summary>
		/// True only if strPath, once fully resolved, lies under strBaseDir. A path that cannot be
		/// resolved gives false, so Uncompress skips that entry.
		/// </summary>
		bool IsInsideFolder(string strBaseDir, string strPath)
		{
			try
			{
				// The trailing separator keeps "C:\Data" from matching "C:\Data2\x". Case is
				// ignored, as in Windows paths.
				string strBase = Path.GetFullPath(strBaseDir + "\\").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string strFull = Path.GetFullPath(strPath);
				return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Creates the folder that holds FileName, which is everything before its last backslash.
		/// For a directory entry ending in a backslash, that is the directory itself.
		/// </summary>
		void CreateFolderByName(string FileName)
		{
			Disk.Dir.CheckAndCreate(FileName.Substring(0,FileName.LastIndexOf("\\")));
		}

		#region Windows Form 設計工具產生的程式碼
		/// <summary>
		/// 設計工具支援所必須的方法 - 請勿使用程式碼編輯工具修改
		/// 這個方法的內容。
		/// </summary>
		void InitializeComponent()
		{
			this.m_Lab_ZipInfo = new Label();
			this.m_Zip_ProgressBar = new ProgressBar();
			this.m_Lab_Percent = new Label();
			this.SuspendLayout();
			// 
			// m_Lab_ZipInfo
			// 
			this.m_Lab_ZipInfo.Location = new Point(4, 24);
			this.m_Lab_ZipInfo.Name = "m_Lab_ZipInfo";
			this.m_Lab_ZipInfo.Size = new Size(330, 36);
			this.m_Lab_ZipInfo.Text = "Zip Files";
			// 
			// m_Zip_ProgressBar
			// 
			this.m_Zip_ProgressBar.Location = new Point(12, 66);
			this.m_Zip_ProgressBar.Name = "m_Zip_ProgressBar";
			this.m_Zip_ProgressBar.Size = new Size(270, 21);
			// 
			// m_Lab_Percent
            // 
            m_Lab_Percent.Font = new Font(MMIConfig.DefAppFontType, (12 * MMIConfig.FontStretch), FontStyle.Regular);
			this.m_Lab_Percent.Location = new Point(288, 66);
			this.m_Lab_Percent.Name = "m_Lab_Percent";
            this.m_Lab_Percent.Size = new Size(45, 19);
			this.m_Lab_Percent.Text = "0%";
			// 
			// ZipBox
			// 
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.ClientSize = new Size(332, 114);
			this.Location = new Point((Screen.PrimaryScreen.Bounds.Width - this.Width) / 2,
				(Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
			this.Controls.Add(this.m_Lab_Percent);
			this.Controls.Add(this.m_Zip_ProgressBar);
			this.Controls.Add(this.m_Lab_ZipInfo);
			this.Name = "CopyBox";
			this.Text = ResMap.Lookup("MMI::ZipFile");
			this.ResumeLayout(false);

		}
		#endregion



	}
}
