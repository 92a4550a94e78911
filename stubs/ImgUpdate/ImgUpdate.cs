// Stand-in: the device's OS-image tool. "ImgUpdate U <image>" checks the image file as its callers
// name it (<prefix>_<image>_<version>.bin: NK_, CE7_, WCE7_ or RD_ from the installer and SystemAgent)
// and exits with 0, or with the tool's error code; it writes no flash.
using System;
using System.IO;

static class ImgUpdate
{
    const int ERR_OPEN_FILE = 0x10000004;
    const int ERR_FILE_TYPE = 0x10000005;
    const int ERR_INVALID_CMD = 0x10000020;

    static int Main(string[] args)
    {
        if (args.Length != 2 || args[0] != "U")
            return ERR_INVALID_CMD;
        string image = args[1];
        if (!File.Exists(image))
            return ERR_OPEN_FILE;
        string[] parts = Path.GetFileNameWithoutExtension(image).Split('_');
        if (!Path.GetExtension(image).Equals(".bin", StringComparison.OrdinalIgnoreCase) || parts.Length != 3
            || parts[0].Length == 0 || parts[1].Length == 0 || parts[2].Length == 0)
            return ERR_FILE_TYPE;
        return 0;
    }
}
