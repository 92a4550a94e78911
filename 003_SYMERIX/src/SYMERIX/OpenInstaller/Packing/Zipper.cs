/*
 * Builds and extracts ZIP archives with SharpZipLib, raising optional start and completed events
 * around each file. ZipFiles first expands "*" patterns through TransferFilenames. ZipOneFile then
 * writes each path as an entry whose size, time and attribute flags come from GetFileEntry. The
 * three public extraction methods open the archive read-only and pass each chosen entry to the
 * stream-based UnzipOneFile, which creates the parent folder, copies the bytes and restores the
 * stored attributes. UnzipDirectory maps entry names onto the target folder with ReplacePrefix and
 * rejects any result that IsInsideDirectory places outside it.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Collections;

namespace SYMERIX.OpenInstaller.Packing
{
	/// <summary>
	/// 压缩/解压工具
	/// </summary>
	internal class Zipper
	{
		/// <summary>
		/// 开始压缩某个文件时触发
		/// </summary>
		public event FileEventHandler ZipFileStart;
		/// <summary>
		/// 压缩完某个文件时触发
		/// </summary>
		public event FileEventHandler ZipFileCompleted;
		/// <summary>
		/// 开始解压某个文件时触发
		/// </summary>
		public event FileEventHandler UnzipFileStart;
		/// <summary>
		/// 解压完某个文件时触发
		/// </summary>
		public event FileEventHandler UnzipFileCompleted;

		/// <summary>
		/// 构造函数
		/// </summary>
		public Zipper()
		{
			// 对变量赋初值
			this.ZipFileStart = null;
			this.ZipFileCompleted = null;
			this.UnzipFileStart = null;
			this.UnzipFileCompleted = null;
		}

		#region 压缩文件
		/// <summary>
		/// 压缩多个文件、目录
		/// </summary>
		/// <param name="zipfile">生成的压缩文件</param>
		/// <param name="files">要压缩的文件或目录的列表</param>
		public void ZipFiles( string zipfile, string[] files )
		{
			// FileMode.Create truncates any existing archive at zipfile, so a failure midway
			// leaves a partial archive in its place.
			using( FileStream fso = new FileStream( zipfile, FileMode.Create ) )
			{
				ZipOutputStream zos = new ZipOutputStream( fso );

				// Level 9 is the strongest and slowest setting on SharpZipLib's 0–9 deflate scale.
				zos.SetLevel( 9 );

				// Wildcards are expanded before any entry is written, and each resulting path
				// becomes one entry. A directory path adds only a directory entry, not its
				// contents.
				foreach( string file in TransferFilenames( files ) )
				{
					this.ZipOneFile( zos, file );
				}
				
				// Finish writes the central directory that ZipFile needs to list the entries, so
				// it must run before the streams close.
				zos.Finish();
				zos.Close();
				fso.Close();
			}
		}
		#endregion
		#region 解压文件
		/// <summary>
		/// 解压zip文件包中的一个文件
		/// </summary>
		/// <param name="zipfile">zip文件路径</param>
		/// <param name="source">要解压的指定文件(文件完整路径)</param>
		/// <param name="destination">目标文件路径(文件完整路径)</param>
		public void UnzipFile( string zipfile, string source, string destination )
		{
			this.UnzipOneFile( zipfile, source, destination );
		}
		/// <summary>
		/// 解压zip文件包中的多个文件
		/// </summary>
		/// <param name="zipfile">zip文件路径</param>
		/// <param name="sources">要解压的文件列表</param>
		/// <param name="destinations">对应上面的文件列表的目标路径列表</param>
		public void UnzipFiles( string zipfile, string[] sources, string[] destinations )
		{
			// Sources and destinations are paired by index: ["a.txt","b.txt"] with
			// ["C:\x\a.txt","C:\y\b.txt"] sends each entry to the path in the same position.
			if( sources.Length != destinations.Length )
			{
				throw new ArgumentException( "The length must the same !", ( sources.ToString() + ", " + destinations.ToString() ) );
			}
			// One ZipFile serves the whole batch, whereas UnzipFile reopens the archive for its
			// single entry.
			using( FileStream fso = new FileStream( zipfile, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				ZipFile zipFile = new ZipFile( fso );

				for( int offset = 0; offset < sources.Length; offset++ )
				{
					ZipEntry zipEntry = zipFile.GetEntry( sources[offset] );
					// GetEntry matches the stored entry name exactly. A missing name aborts the
					// batch, and files already extracted stay on disk.
					if( zipEntry == null )
					{
						throw new ZipException( "Cannot fount this file in zip file ! ( " + sources[offset] + " )" );
					}
					this.UnzipOneFile( zipFile.GetInputStream( zipEntry ), zipEntry, destinations[offset] );
				}
			}
		}
		/// <summary>
		/// 解压某个目录下的所有文件到指定目录
		/// </summary>
		/// <param name="zipfile">zip文件路径</param>
		/// <param name="sourceDirectory">要解压的目录</param>
		/// <param name="destinationDirectory">目标目录</param>
		/// <param name="isRecursive">是否递归(包括下面的子目录)解压?</param>
		/// <remarks>
		/// sourceDirectory为空字符串("")或null表示解压缩包到改目录
		/// </remarks>
		public void UnzipDirectory( string zipfile, string sourceDirectory, string destinationDirectory, bool isRecursive )
		{
			using( FileStream fso = new FileStream( zipfile, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				ZipFile zipFile = new ZipFile( fso );

				foreach( ZipEntry zipEntry in zipFile )
				{
					// Directory entries only create folders; file entries are handled by the
					// branches below.
					if( zipEntry.IsDirectory )
					{
						// 如果是目录的话，则生成创建目标目录
						string destPath = ReplacePrefix( zipEntry.Name, sourceDirectory, destinationDirectory );
						// Example: with sourceDirectory "data/" and destinationDirectory
						// "C:\app\", the entry "data/img/" maps to "C:\app\img/". A name with ".."
						// that resolves above C:\app fails this check and stops the whole
						// extraction.
						if( !IsInsideDirectory( destPath, destinationDirectory ) )
						{
							throw new ZipException( "Entry is outside the destination directory ! ( " + zipEntry.Name + " )" );
						}
						// The folder is created only when its full path has a backslash after the
						// first character, which holds for drive-rooted paths such as C:\app\img.
						if( Path.GetFullPath( destPath ).LastIndexOf( "\\" ) > 0 )
						{
							if( !Directory.Exists( destPath ) )
							{
								Directory.CreateDirectory( destPath );
							}
							DirectoryInfo di = new DirectoryInfo( destPath );
							// The stored flags are OR-ed in, so flags already set on an existing
							// folder are kept.
							di.Attributes |= (FileAttributes)zipEntry.ExternalFileAttributes;
						}
					}
					else
					{
						if( isRecursive )
						{
							// 递归解压目录下的所有项目
							if( sourceDirectory == null || zipEntry.Name.IndexOf( sourceDirectory ) == 0 )
							{
								// Recursive mode takes every entry whose name starts with
								// sourceDirectory, at any depth, or every entry when
								// sourceDirectory is null.
								string destFile = ReplacePrefix( zipEntry.Name, sourceDirectory, destinationDirectory );
								if( !IsInsideDirectory( destFile, destinationDirectory ) )
								{
									throw new ZipException( "Entry is outside the destination directory ! ( " + zipEntry.Name + " )" );
								}
								this.UnzipOneFile( zipFile.GetInputStream( zipEntry ), zipEntry, destFile );
							}
						}
						else
						{
							// 只解压指定目录下的项目
							if( Path.GetDirectoryName( zipEntry.Name ) == sourceDirectory )
							{
								// Non-recursive mode takes only entries whose folder part, as
								// Path.GetDirectoryName returns it, equals sourceDirectory
								// exactly, so files in subfolders are skipped.
								string destFile = ReplacePrefix( zipEntry.Name, sourceDirectory, destinationDirectory );
								if( !IsInsideDirectory( destFile, destinationDirectory ) )
								{
									throw new ZipException( "Entry is outside the destination directory ! ( " + zipEntry.Name + " )" );
								}
								this.UnzipOneFile( zipFile.GetInputStream( zipEntry ), zipEntry, destFile );
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// 获取整个ZIP文件包中所有文件展开后的总大小
		/// </summary>
		/// <param name="zipfile">要统计的压缩包</param>
		/// <returns>ZIP文件包中所有文件展开后的总大小</returns>
		public long GetTotalFileSize( string zipfile )
		{
			long totalFileSize = 0;

			using( FileStream fso = new FileStream( zipfile, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				ZipFile zipFile = new ZipFile( fso );

				foreach( ZipEntry zipEntry in zipFile )
				{
					// The sum is in uncompressed bytes. Directory entries written by GetFileEntry
					// carry size 0 and add nothing.
					totalFileSize += zipEntry.Size;
				}
			}
			return totalFileSize;
		}
		#endregion
		#region 私有成员
		/// <summary>
		/// 将名称开头的源目录替换为目标目录
		/// </summary>
		/// <param name="name">条目名称</param>
		/// <param name="prefix">源目录</param>
		/// <param name="replacement">目标目录</param>
		/// <returns>替换后的路径</returns>
		private static string ReplacePrefix( string name, string prefix, string replacement )
		{
			// A null replacement acts as "", which leaves results relative to the current
			// directory.
			string dest = ( replacement == null ) ? "" : replacement;
			if( prefix == null || prefix.Length == 0 )
			{
				// With no prefix, the whole name goes under the replacement: ("bin/a.dll", "",
				// "C:\out") gives "C:\out\bin/a.dll".
				return Path.Combine( dest, name );
			}
			if( name.StartsWith( prefix ) )
			{
				// This is plain concatenation with no separator added: ("data/a.txt", "data/",
				// "C:\out\") gives "C:\out\a.txt". The separator must therefore come from the
				// caller's values.
				return dest + name.Substring( prefix.Length );
			}
			// Names lacking the prefix come back unchanged, and IsInsideDirectory then judges them
			// against the current directory.
			return name;
		}
		/// <summary>
		/// 判断路径是否位于指定目录之内
		/// </summary>
		/// <param name="path">要判断的路径</param>
		/// <param name="directory">目录</param>
		/// <returns>位于目录之内返回true</returns>
		private static bool IsInsideDirectory( string path, string directory )
		{
			string separator = Path.DirectorySeparatorChar.ToString();
			// A null or empty directory means the current directory.
			string basePath = Path.GetFullPath( ( directory == null || directory.Length == 0 ) ? "." : directory );
			if( !basePath.EndsWith( separator ) )
			{
				basePath += separator;
			}
			string fullPath = Path.GetFullPath( path );
			// Both paths end in a separator, so C:\out2\ fails against C:\out\ while C:\out itself
			// still matches.
			if( !fullPath.EndsWith( separator ) )
			{
				fullPath += separator;
			}
			// GetFullPath resolves ".." first, so C:\out\..\x becomes C:\x\ and fails. The
			// comparison ignores case, as Windows paths do.
			return fullPath.Length >= basePath.Length
				&& String.Compare( fullPath, 0, basePath, 0, basePath.Length, true ) == 0;
		}
		/// <summary>
		/// 压缩一个文件并写入到流中
		/// </summary>
		/// <param name="zs">压缩流</param>
		/// <param name="file">要压缩的文件</param>
		private void ZipOneFile( ZipOutputStream zs, string file )
		{
			ZipEntry entry = this.GetFileEntry( file );

			// Start is raised before PutNextEntry and carries the size that GetFileEntry read.
			if( this.ZipFileStart != null )
			{
				// 触发相应的事件
				this.ZipFileStart( this, new FileEventArgs( file, entry.Size ) );
			}
			// PutNextEntry closes the previous entry; bytes written after it belong to this entry
			// until the next call or Finish.
			zs.PutNextEntry( entry );
			if( !entry.IsDirectory )
			{
				using( FileStream fs = new FileStream( file, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				{
					byte[] buffer = new byte[4096];
					int readedLength = 0;
					// Bytes are copied in 4 KB chunks until Read returns 0 at end of file.
					while( ( readedLength = fs.Read( buffer, 0, buffer.Length ) ) > 0 )
					{
						zs.Write( buffer, 0, readedLength );
					}
				}
			}

			if( this.ZipFileCompleted != null )
			{
				// 触发相应的事件
				this.ZipFileCompleted( this, new FileEventArgs( file, entry.Size ) );
			}
		}
		/// <summary>
		/// 解压ZIP包中指定路径的单个文件
		/// </summary>
		/// <param name="zipfile">ZIP文件路径</param>
		/// <param name="source">要解压的文件(完整路径)</param>
		/// <param name="destination">解压后的目标路径(完整路径)</param>
		private void UnzipOneFile( string zipfile, string source, string destination )
		{
			// The archive is opened just for this one entry on behalf of UnzipFile.
			using( FileStream fso = new FileStream( zipfile, FileMode.Open, FileAccess.Read, FileShare.Read ) )
			{
				ZipFile zipFile = new ZipFile( fso );
				ZipEntry zipEntry = zipFile.GetEntry( source );
				if( zipEntry == null )
				{
					throw new ZipException( "Cannot fount this file in zip file ! ( " + source + " )" );
				}
				this.UnzipOneFile( zipFile.GetInputStream( zipEntry ), zipEntry, destination );
			}
		}
		/// <summary>
		/// 解压文件
		/// </summary>
		/// <param name="zs">压缩流</param>
		/// <param name="entry">单个文件ZipEntry</param>
		/// <param name="file">要解压到的目标路径(完整路径)</param>
		private void UnzipOneFile( Stream zs, ZipEntry entry, string file )
		{
			if( entry == null )
			{
				throw new ArgumentNullException();
			}
			// 触发相关相应的事件
			if( this.UnzipFileStart != null )
			{
				// Start fires before the folder is made or any byte is written.
				this.UnzipFileStart( this, new FileEventArgs( file, entry.Size ) );
			}

			// Parent folders are created on demand, so a destination may point into folders that
			// do not exist yet.
			string destDirectory = Path.GetDirectoryName( file );
			if( !Directory.Exists( destDirectory ) )
			{
				Directory.CreateDirectory( destDirectory );
			}

			try
			{
				// FileMode.Create overwrites any existing file at the destination.
				using( FileStream fd = new FileStream( file, FileMode.Create ) )
				{
					byte[] buffer = new byte[65536];
					int size = 0;

					// zs is the entry's decompressing stream; reading until 0 copies the whole
					// entry in 64 KB chunks.
					while( ( size = zs.Read( buffer, 0, buffer.Length ) ) > 0 )
					{
						fd.Write( buffer, 0, size );
					}

					System.IO.FileInfo fi = new System.IO.FileInfo( file );
					// This restores the attribute flags that GetFileEntry stored at packing time.
					fi.Attributes = (System.IO.FileAttributes)entry.ExternalFileAttributes;

					fd.Close();
				}
			}
			catch
			{
				// 如果由于权限之类的问题无法写入文件, 则忽略掉.
			}

			// 触发相关相应的事件
			if( this.UnzipFileCompleted != null )
			{
				// The catch above swallows every write failure, so this event fires even when the
				// file was not written.
				this.UnzipFileCompleted( this, new FileEventArgs( file, entry.Size ) );
			}
		}
		/// <summary>
		/// 获取压缩文件项，只带有文件名、日期和大小信息
		/// </summary>
		/// <param name="file">文件名或目录名</param>
		/// <returns>文件项</returns>
		/// <remarks>该文件或目录不会被实际压缩, 只是给出要安装的文件的信息</remarks>
		private ZipEntry GetFileEntry( string file )
		{
			// The entry name is the path exactly as given, so archives built from absolute paths
			// store absolute names.
			ZipEntry entry = new ZipEntry( file );
			FileInfo fi = new FileInfo( file );
			if( ( fi.Attributes & FileAttributes.Directory ) == 0 )
			{
				// Opening the file here also fails early, before the entry is written, if the file
				// can't be read.
				using( FileStream fs = new FileStream( file, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				{
					entry.DateTime = File.GetLastWriteTime( file );
					entry.Size = fs.Length;
				}
			}
			else
			{
				entry.DateTime = fi.LastWriteTime;
				// Directories store size 0, so GetTotalFileSize and the events count them as
				// empty.
				entry.Size = 0;
			}
			// The Windows attribute flags are stored as the entry's external attributes and
			// reapplied on extraction.
			entry.ExternalFileAttributes = (int)( new FileInfo( file ).Attributes );
			return entry;
		}
		/// <summary>
		/// 搜索目录中的匹配文件
		/// </summary>
		/// <param name="files">用户的输入列表</param>
		/// <returns>搜索得到的匹配的文件的列表</returns>
		private string[] TransferFilenames( string[] files )
		{
			ArrayList alist = new ArrayList();

			foreach( string file in files )
			{
				// 我们只支持通过*,不支持?
				string filename = Path.GetFileName( file );
				// Only "*" in the last path segment triggers a search. "?" and wildcards in folder
				// names are taken literally.
				if( filename.IndexOf( "*" ) >= 0 )
				{
					// Example: "C:\src\*.dll" splits into folder "C:\src\" and pattern "*.dll".
					// The search covers that folder only, not subfolders.
					string[] fs = Directory.GetFiles( file.Replace( filename, "" ), filename );
					if( fs.Length > 0 )
					{
						alist.AddRange( fs );
					}
				}
				else
				{
					// Plain paths pass through unchecked, so a missing file fails later in
					// GetFileEntry.
					alist.Add( file );
				}
			}

			return (string[])alist.ToArray( typeof( string ) );
		}
		#endregion

		#region 定义一个FileEventHandler处理相关事件
		/// <summary>
		/// FileEventHandler的委托实例
		/// </summary>
		/// <param name="sender">事件的触发者</param>
		/// <param name="e">传递给事件的处理者的参数</param>
		public delegate void FileEventHandler( object sender, FileEventArgs e );
		#endregion
	}
}
