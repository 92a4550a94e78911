/*
 * A file name pattern and two folder paths for SB zip archives.
 */
namespace ObmeTec
{
	public class SB
	{
        public const string FilePattern = @"SB_????????.zip";

        public const string Dir_DiskC = @"\DiskC\SB\";

        public const string Dir_DiskA = @"\DiskA\SB\";
	}
}
