/*
 * Resolves the folders the screens read resources and NC data from. Res builds an ordered list of
 * resource roots: the OCRes folder, then product folders, then standard MMI folders under the
 * shared root. RePath returns the first root holding a requested file, also accepting a .mas file
 * in place of the named extension. Dir and CncDir expose fixed folders derived from paths looked
 * up once through Cnc.LookupDirs or Cnc.LookupCncDirs, building each on first read and caching it.
 * All state is static, so every caller sees the same resolved paths.
 */
using System;
using System.IO;
using Calleno.OpenCNC;
using System.Collections.Generic;

namespace Calleno.MMICommon
{
	/// <summary>
	/// 路徑的相關定義
	/// </summary>
	#region public class Paths----------------------------------------------------
	public class Paths
	{
		public Paths()
		{
		}

		/// <summary>
		/// Results of Tools.NcFile.CheckNCFileValid as the screens name them.
		/// </summary>
		public class LibApi
		{
			public class NcFileResult
			{
				/// <summary>
				/// Lets screens compare a status against Paths.LibApi.NcFileResult.OK instead of
				/// naming EFileStatus.Normal directly.
				/// </summary>
				public const Tools.NcFile.EFileStatus OK = Tools.NcFile.EFileStatus.Normal;
			}
		}

		// 要給別人用的靜態變數一定要new過，不然就是null Pointer Exception
		// 只能確定c#的Static是建構物件時 執行第一個！ 但若再Init方法，
		// 就必須確定 執行順序， new Paths最後的執行

		#region public class Res---------------------------------------------------
		/// <summary>
		/// MMI靜態資料集合 (路徑相關)
		/// </summary>
		public class Res
		{
			#region Public Static---------------------------------------------------
			/// <summary>
			/// Full path of the shared directory, or empty when the lookup gives nothing; every
			/// resource root below is built from it.
			/// </summary>
			public static string RootDir;

			/// <summary>
			/// 目錄搜尋的順序
			/// </summary>
			public static List<string> ListRes;

			#endregion
			#region Constructor-----------------------------------------------------

			public Res()
			{
				RootDir = "";
				string szTemp = Cnc.LookupDirs("Shared");
				// On Windows the separator already is a backslash, so the Replace only changes the
				// path on other platforms; a null or empty lookup leaves RootDir empty.
				if(szTemp != null && szTemp.Length > 0)
					RootDir = System.IO.Path.GetFullPath(szTemp).Replace(System.IO.Path.DirectorySeparatorChar, '\\');

				// Order matters: RootDir must be set before these constructors read it, and
				// ListRes is built last because it reads the Roots they fill.
				new Std();
				new Prd();
				new Maker();
				ListRes = GetAllResList();
			}
			#endregion
			#region Static Methods--------------------------------------------------
			/// <summary>
			/// Tries the OCRes root, then the product roots, then the standard roots, returning the
			/// first path that exists. When a level finds nothing it returns the bare name, which
			/// File.Exists then checks against the working directory, so a relative file there is
			/// returned early. If no level matches, the name is returned unchanged.
			/// </summary>
			public static string RePath(string szFilename) 
			{
				string szTargetResource = "";							
				szTargetResource = Maker.RePath(szFilename);
				if(File.Exists(szTargetResource))
					return szTargetResource;

				szTargetResource = Prd.RePath(szFilename);
				if(File.Exists(szTargetResource))
					return szTargetResource;

				szTargetResource = Std.RePath(szFilename);
				if(File.Exists(szTargetResource))
					return szTargetResource;

				return szFilename;
			} //shall RePath();
			/// <summary>
			/// Flattens the search order into one list: Maker.Root first, then Prd.Roots, then
			/// Std.Roots, the same order RePath tries them in.
			/// </summary>
			private static List<string> GetAllResList()
			{
				List<string> listResRoot = new List<string>();

				//Add From Crafter.
				listResRoot.Add(Maker.Root);

				//Add From Customization Parameter In NCSTD.
				listResRoot.AddRange(Prd.Roots);
			
				//Add From Standard MMI.
				listResRoot.AddRange(Std.Roots);
				return listResRoot;
			}

			#endregion
			#region Private static--------------------------------------------------
			/// <summary>
			/// Runs the Res constructor at the latest on first access to a Res static field, so
			/// reading any Res static fills RootDir, the nested roots and ListRes.
			/// </summary>
			private static Res m_Platform = new Res();
			#endregion
			#region Sub Class-------------------------------------------------------
			public class Std
			{
				#region constructor & destructor----------------------------------------
				public Std() 
				{
					Roots = GetMMIResList(); 
				}
				#endregion

				#region Static members--------------------------------------------------
				public static List<string> Roots;

				#endregion
				#region Static methods--------------------------------------------------
				/// <summary>
				/// Roots is ordered deepest first, so the last entry is the shallowest existing
				/// standard folder; an empty list makes the index -1 and throws.
				/// </summary>
				public static string GetBasicRoot()
				{
					int roots = Roots.Count;
					return Roots[roots-1];
				}
				/// <summary>
				/// Checks every root for the exact name before any root for the .mas variant, so an
				/// exact match in a later root beats a .mas file in an earlier one. Example:
				/// "Ui\Main.ice" is looked up as root\Ui\Main.ice, then as root\Ui\Main.mas.
				/// </summary>
				public static string RePath(string szFilename) 
				{
					for(int i=0; i<Roots.Count; i++)
					{
						if(File.Exists(Roots[i] + "\\" + szFilename) )
							return Roots[i] + "\\" + szFilename ;
					}

					//for ICE mode, reference "*.mas" instead of "*.ice"
					for(int i=0; i<Roots.Count; i++)
					{
						if(File.Exists(Roots[i] + "\\" + Path.GetDirectoryName(szFilename)  + 
							"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas") )
							return Roots[i] + "\\" + Path.GetDirectoryName(szFilename) + 
								"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas";
					}

					return szFilename;
				} //shall RePath();
				#endregion
				#region Private methods-------------------------------------------------
				/// <summary>
				/// StdMMIResource is a space-separated list of folder names that nest inside each
				/// other, so "A B C" becomes "A", "A\B", "A\B\C". They are then added deepest
				/// first, keeping only those that exist under RootDir, so a more specific folder is
				/// searched before its parents.
				/// </summary>
				private List<string> GetMMIResList()
				{
					List<string> retList = new List<string>();

					string szTempPath = Cnc.LookupDirs("StdMMIResource");
					string[] szResPath = szTempPath.Split(' ');

					for(int i=1; i<szResPath.Length; i++)
						szResPath[i] = szResPath[i-1] + "\\" + szResPath[i] ;

					for(int i=szResPath.Length; i > 0; i--)
					{
						if( Directory.Exists(Path.Combine(RootDir, szResPath[i-1])) )
						{
							retList.Add(Path.Combine(RootDir, szResPath[i-1]));
						}
					}
					return retList;
				}		
				#endregion
			}

			public class Maker
			{
				#region Constructor-----------------------------------------------------
				public Maker() 
				{
					// Reassigns the values the static initializers gave, using RootDir as the Res
					// constructor set it, so they match the resolved shared root.
					Root = RootDir + "\\" + "OCRes";
					Common = Root + "\\" + "Common";
					CHT = Root + "\\" + "CHT";
					CHS = Root + "\\" + "CHS";
				}
				#endregion
				#region Public Static--------------------------------------------------
				public static string Root = RootDir + "\\" + "OCRes";
				public static string Common = Root + "\\" + "Common";
				public static string CHT = Root + "\\" + "CHT";
				public static string CHS = Root + "\\" + "CHS";

				#endregion
				#region Static method---------------------------------------------------
				
				public static string RePath(string szFilename) 
				{
					if(File.Exists(Root + "\\" + szFilename) )
						return Root + "\\" + szFilename ;

					//for ICE mode, reference "*.mas" instead of "*.ice"
					if(File.Exists(Root + "\\" + Path.GetDirectoryName(szFilename)  + 
						"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas") )
						return Root + "\\" + Path.GetDirectoryName(szFilename) + 
							"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas";

					return szFilename;
				} //shall RePath();

				/// <summary>
				/// Returns the full path of each immediate subfolder of Root;
				/// DirectoryInfo.GetDirectories throws if Root does not exist.
				/// </summary>
				public static List<string> GetLanguageDirs()
				{
					List<string> listDir = new List<string>();
					DirectoryInfo tempDir = new DirectoryInfo(Root);
					DirectoryInfo[] temp = tempDir.GetDirectories();
					for(int i=0;i<temp.Length;i++)
					{
						listDir.Add(temp[i].FullName);
					}
					return listDir;
				}
				#endregion
			}

			public class Prd
			{
				#region Public Static--------------------------------------------------
				public static string PrdDir;
				public static List<string> Roots;//(Prd)
				#endregion
				#region Constructor-----------------------------------------------------
				public Prd() 
				{
					PrdDir = RootDir + "\\PrdMMIRes";
					Roots = GetMMIResList(); //(Prd)
				}
				#endregion
				#region Static Method---------------------------------------------------
				public static string RePath(string szFilename) 
				{
					for(int i=0; i<Roots.Count; i++)
					{
						if(File.Exists(Roots[i] + "\\" + szFilename) )
							return Roots[i] + "\\" + szFilename ;
					}

					//for ICE mode, reference "*.mas" instead of "*.ice"
					for(int i=0; i<Roots.Count; i++)
					{
						if(File.Exists(Roots[i] + "\\" + Path.GetDirectoryName(szFilename)  + 
							"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas") )
							return Roots[i] + "\\" + Path.GetDirectoryName(szFilename) + 
								"\\" + Path.GetFileNameWithoutExtension(szFilename) + ".mas";
					}

					return szFilename;
				} //shall RePath();
				#endregion
				#region Private methods-------------------------------------------------
				/// <summary>
				/// Each subfolder of PrdMMIRes becomes a root, added in reverse of the order
				/// GetDirectories returns them. A missing PrdMMIRes gives an empty list, so
				/// Prd.RePath finds nothing and falls through.
				/// </summary>
				private List<string> GetMMIResList()
				{
					List<string> retList = new List<string>();
					if ( Directory.Exists(PrdDir) )
					{
						DirectoryInfo rootDir = new DirectoryInfo(PrdDir);
						DirectoryInfo[] sortDir = rootDir.GetDirectories(); 

						for ( int i=sortDir.Length; i>0; i--)
						{
							retList.Add(sortDir[i-1].FullName);
						}
					}

					return retList;
				}
				#endregion
			}
			#endregion
		}
		#endregion

		#region public class Dir---------------------------------------------------
		/// <summary>
		/// Each property builds its path on first read from LookupDirs values taken once when the
		/// class initializes, then caches it, so later changes to those settings are not seen. The
		/// ".." segments stay in the string and are not normalized.
		/// </summary>
		public class Dir
		{
			public static string GNC
			{
				get
				{
					if(m_GNC != null)
						return m_GNC;
					m_GNC = m_NcFiles + "\\..\\" + "GNcFiles";
					return m_GNC;
				}
			}

			public static string User
			{
				get
				{
					if(m_User != null)
						return m_User;
					// A configured RegDir wins; otherwise User sits beside the NC files folder.
					// UserTmp and PtrScr are built from this property, so they follow the same
					// choice.
					if(m_RegDir != null)
					{
						m_User = m_RegDir;
					}
					else
					{
						m_User = m_NcFiles + "\\..\\" + "User";
					}
					return m_User;
				}
			}

			public static string UserTmp
			{
				get
				{
					if(m_UserTmp != null)
						return m_UserTmp;
					m_UserTmp = User + "\\" + "Tmp";
					return m_UserTmp;
				}
			}
			

			public static string UserDisk
			{
				get
				{
					if(m_UserDisk != null)
						return m_UserDisk;
					m_UserDisk = m_NcFiles + "\\..\\..";
					return m_UserDisk;
				}
			}

			public static string PtrScr
			{
				get
				{
					if(m_PtrScr != null)
						return m_PtrScr;
					m_PtrScr = User + "\\" + "PtrScr";
					return m_PtrScr;
				}
			}

			public static string Macro
			{
				get
				{
					if(m_Macro != null)
						return m_Macro;
					m_Macro = m_System + "\\" + "Macro";
					return m_Macro;
				}
			}

			public static string Ladder
			{
				get
				{
					if(m_Ladder != null)
						return m_Ladder;
					m_Ladder = m_System + "\\" + "Ladder";
					return m_Ladder;
				}
			}

			public static string Param
			{
				get
				{
					if(m_Param != null)
						return m_Param;
					m_Param = m_System + "\\" + "Data";
					return m_Param;
				}
			}

			public static string Sys
			{
				get
				{
					return m_System;
				}
			}

			public static string SysRes
			{
				get
				{
					if(m_SysRes != null)
						return m_SysRes;
					m_SysRes = m_System + "\\" + "Res";
					return m_SysRes;
				}
			}
			private static string m_GNC = null;
			private static string m_User = null;
			private static string m_UserTmp = null;
			private static string m_UserDisk = null;
			private static string m_PtrScr = null;
			private static string m_Macro = null;
			private static string m_Ladder = null;
			private static string m_Param = null;
			private static string m_SysRes = null;
			private static readonly string m_RegDir = Cnc.LookupDirs("RegDir");
			private static readonly string m_NcFiles = Cnc.LookupDirs("NcFiles");
			private static readonly string m_System = Cnc.LookupDirs("System");
		}
		#endregion

		#region public class CncDir------------------------------------------------
		/// <summary>
		/// Same layout as Dir but read through LookupCncDirs, with NC, Data and SysData added;
		/// Param and Data both resolve to System\Data.
		/// </summary>
		public class CncDir
		{
			public static string NC
			{
				get
				{
					if(m_NC != null)
						return m_NC;
					// The current NC directory is used in place of the NcFiles setting whenever it
					// is non-blank after trimming.
					string dir = Cnc.LookupCncDirs("CncCurDir");
					if(dir != null)
						dir = dir.Trim();
					if(dir == null || dir == "")
						dir = Cnc.LookupCncDirs("NcFiles").Trim();
					// Strips trailing backslashes but keeps at least one character, so "D:\Nc\\"
					// becomes "D:\Nc" and a lone "\" stays.
					while(dir.Length > 1 && dir.Substring(dir.Length - 1, 1) == "\\")
						dir = dir.Substring(0, dir.Length - 1);
					// Cached from the first read, so a later change of the current directory is
					// not picked up through this property.
					m_NC = dir;
					return m_NC;
				}
			}
			public static string GNC
			{
				get
				{
					if(m_GNC != null)
						return m_GNC;
					m_GNC = m_NcFiles + "\\..\\" + "GNcFiles";
					return m_GNC;
				}
			}

			public static string User
			{
				get
				{
					if(m_User != null)
						return m_User;
					if(m_RegDir != null)
					{
						m_User = m_RegDir;
					}
					else
					{
						m_User = m_NcFiles + "\\..\\" + "User";
					}
					return m_User;
				}
			}

			public static string UserTmp
			{
				get
				{
					if(m_UserTmp != null)
						return m_UserTmp;
					m_UserTmp = User + "\\" + "Tmp";
					return m_UserTmp;
				}
			}

			public static string UserDisk
			{
				get
				{
					if(m_UserDisk != null)
						return m_UserDisk;
					m_UserDisk = m_NcFiles + "\\..\\..";
					return m_UserDisk;
				}
			}

			public static string PtrScr
			{
				get
				{
					if(m_PtrScr != null)
						return m_PtrScr;
					m_PtrScr = User + "\\" + "PtrScr";
					return m_PtrScr;
				}
			}

			public static string Macro
			{
				get
				{
					if(m_Macro != null)
						return m_Macro;
					m_Macro = m_System + "\\" + "Macro";
					return m_Macro;
				}
			}

			public static string Ladder
			{
				get
				{
					if(m_Ladder != null)
						return m_Ladder;
					m_Ladder = m_System + "\\" + "Ladder";
					return m_Ladder;
				}
			}

			public static string Param
			{
				get
				{
					if(m_Param != null)
						return m_Param;
					m_Param = m_System + "\\" + "Data";
					return m_Param;
				}
			}

			public static string Sys
			{
				get
				{
					return m_System;
				}
			}

			public static string SysRes
			{
				get
				{
					if(m_SysRes != null)
						return m_SysRes;
					m_SysRes = m_System + "\\" + "Res";
					return m_SysRes;
				}
			}
            public static string Data
            {
                get
                {
                    if (m_szData != null)
                        return m_szData;
                    m_szData = m_System + "\\" + "Data";
                    return m_szData;
                }
            }
			public static string SysData
			{
				get
				{
					if(m_szSysData != null)
						return m_szSysData;
					m_szSysData = m_System + "\\" + "SysData";
					return m_szSysData;
				}
			}

			private static string m_NC = null;
			private static string m_GNC = null;
			private static string m_User = null;
			private static string m_UserTmp = null;
			private static string m_UserDisk = null;
			private static string m_PtrScr = null;
			private static string m_Macro = null;
			private static string m_Ladder = null;
			private static string m_Param = null;
			private static string m_SysRes = null;
			private static string m_szData = null;
			private static string m_szSysData = null;
			
			private static readonly string m_RegDir = Cnc.LookupCncDirs("RegDir");
			private static readonly string m_NcFiles = Cnc.LookupCncDirs("NcFiles");
			private static readonly string m_System = Cnc.LookupCncDirs("System");
		}
		#endregion
	}
	#endregion
}
