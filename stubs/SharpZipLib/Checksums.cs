// Stand-in (shim): the code imports SharpZipLib's old namespace ICSharpCode.SharpZipLib.Checksums;
// the package's 1.x releases name it ICSharpCode.SharpZipLib.Checksum. This class hands on to the package's Crc32.
namespace ICSharpCode.SharpZipLib.Checksums
{
    public class Crc32
    {
        private readonly ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        public long Value
        {
            get { return crc.Value; }
        }

        public void Reset()
        {
            crc.Reset();
        }

        public void Update(byte[] buffer, int offset, int count)
        {
            crc.Update(new System.ArraySegment<byte>(buffer, offset, count));
        }
    }
}
