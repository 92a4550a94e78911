// Stand-in: the device's OS-image tool. "ImgUpdate U <image>" checks the image file as its callers
// name it (<prefix>_<image>_<version>.bin: NK_, CE7_, WCE7_ from the installer and SystemAgent, or a debug
// image RD_*.bin) and exits with 0, or with the tool's error code; it writes no flash. "C <bmp>" checks a
// boot picture (a BMP file); "I <bmp>" writes it to the boot area, which is the file \DiskC\Bootcepc.bmp here.
using System;
using System.IO;

static class ImgUpdate
{
    const int ERR_OPEN_FILE = 0x10000004;
    const int ERR_FILE_TYPE = 0x10000005;
    const int ERR_INVALID_CMD = 0x10000020;
    const int ERR_BMP_FORMAT = 0x10000090;

    static int Main(string[] args)
    {
        if (args.Length == 2 && (args[0] == "C" || args[0] == "I"))
        {
            int err = CheckPicture(args[1]);
            if (err == 0 && args[0] == "I")
                File.Copy(args[1], "\\DiskC\\Bootcepc.bmp", true);
            return err;
        }
        if (args.Length != 2 || args[0] != "U")
            return ERR_INVALID_CMD;
        string image = args[1];
        if (!File.Exists(image))
            return ERR_OPEN_FILE;
        string[] parts = Path.GetFileNameWithoutExtension(image).Split('_');
        if (Path.GetExtension(image).Equals(".bin", StringComparison.OrdinalIgnoreCase) && parts[0].Equals("RD", StringComparison.OrdinalIgnoreCase))
            return 0;
        if (!Path.GetExtension(image).Equals(".bin", StringComparison.OrdinalIgnoreCase) || parts.Length != 3
            || parts[0].Length == 0 || parts[1].Length == 0 || parts[2].Length == 0)
            return ERR_FILE_TYPE;
        return 0;
    }

    static int CheckPicture(string picture)
    {
        if (!File.Exists(picture))
            return ERR_OPEN_FILE;
        byte[] head = new byte[2];
        using (FileStream f = File.OpenRead(picture))
            if (f.Read(head, 0, 2) != 2 || head[0] != 'B' || head[1] != 'M')
                return ERR_BMP_FORMAT;
        return 0;
    }
}
