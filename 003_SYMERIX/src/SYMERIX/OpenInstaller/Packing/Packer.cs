/*
 * Wraps a Zipper so installer code can pack files, unpack single files or whole directories from a
 * package, and read its total file size, with each call passed straight through. Zipper's per-file
 * unzip notifications are re-raised as UnpactFileStart with this Packer as sender, so Packer
 * subscribers see progress.
 */
namespace SYMERIX.OpenInstaller.Packing{
	internal class Packer
	{
		private Zipper _zipper;

		/// <summary>
		/// Where a single file of a package, e.g. its configuration, is unpacked to be read.
		/// </summary>
		public static readonly string TempFolder = System.IO.Path.GetTempPath().TrimEnd( System.IO.Path.DirectorySeparatorChar );

		public delegate void FileEventHandler(object sender, FileEventArgs e);

		public event FileEventHandler UnpactFileStart;

		public Packer()
		{
			_zipper = new Zipper();
			_zipper.UnzipFileStart += new Zipper.FileEventHandler( _zipper_UnzipFileStart );

            UnpactFileStart = null;
		}

		public void Packing(string outfile, string[] files)
		{
			_zipper.ZipFiles(outfile, files);
		}

		public void Unpacking(
			string package,
			string filename,
			string outfile)
		{
			_zipper.UnzipFile( package, filename, outfile );
		}

		public void UnpackingDirectory(string package, string sourceDirectory, string destinationDirectory, bool isRecursive)
		{
			_zipper.UnzipDirectory( package, sourceDirectory, destinationDirectory, isRecursive);
		}

		public long GetTotalFileSize( string package )
		{
			return _zipper.GetTotalFileSize( package );
		}

		/// <summary>
		/// Forwards the Zipper's event arguments unchanged; when nothing is subscribed, the
		/// notification is dropped.
		/// </summary>
		private void _zipper_UnzipFileStart(object sender, FileEventArgs e)
		{
            if (UnpactFileStart != null)
            {
                UnpactFileStart( this, e );
            }
		}

	}
}
