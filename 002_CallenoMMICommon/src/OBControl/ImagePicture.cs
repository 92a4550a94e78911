/*
 * Provides two shared image lists, built together on first access of either property: device icons
 * with their unavailable variants, and three SRI device state bitmaps. Callers address the images
 * by index, so the order of the AddPictureToImageList calls fixes what each index shows.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Calleno.MMICommon.OBControl
{
    public class ImagePicture
    {
        private static ImageList m_NormalImageList;
        private static ImageList m_SRIImageList;

        public static ImageList NormalImageList
        {
            get
            {
                if (m_NormalImageList == null)
                {
                    InitialImagePicture();
                }
                return m_NormalImageList;
            }
        }
        public static ImageList SRIImageList
        {
            get
            {
                if (m_SRIImageList == null)
                {
                    InitialImagePicture();
                }
                return m_SRIImageList;
            }
        }

        /// <summary>
        /// Both lists are created here, so reading one property also fills the other, and later
        /// reads of either skip the initialisation.
        /// </summary>
        private static void InitialImagePicture()
        {
            m_NormalImageList = new ImageList();
            m_SRIImageList = new ImageList();

            InitialImageList();
        }

        private static void InitialImageList()
        {
            // Normal list indices: 0 and 1 floppy/USB, 2 and 3 USB disk, 4 and 5 CF card, 6 and 7
            // internet; each pair is the available image followed by the _NO image.
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\FloppyUSB.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\FloppyUSB_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\USBDisk.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\USBDisk_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\CF_Card.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\CF_Card_NO.JPG"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\Internet.jpg"));
            AddPictureToImageList(m_NormalImageList, Paths.Res.RePath ("\\Common\\Image\\Internet_NO.JPG"));

            // SRI list indices: 0 normal, 1 warning, 2 disabled.
            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath ("\\Common\\Image\\SRI_DeviceNormal.bmp"));
            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath ("\\Common\\Image\\SRI_DeviceWarning.bmp"));
            AddPictureToImageList(m_SRIImageList, Paths.Res.RePath ("\\Common\\Image\\SRI_DeviceDisable.bmp"));
        }

        /// <summary>
        /// A missing file is replaced by a blank 40 by 40 bitmap, so every later index keeps its
        /// position.
        /// </summary>
        private static void AddPictureToImageList(ImageList imageList, string szImageFileName)
        {
            FileInfo m_FileInfo = new FileInfo(szImageFileName);
            if (true == m_FileInfo.Exists)
            {
                imageList.Images.Add(new Bitmap(szImageFileName));
            }
            else
            {
                imageList.Images.Add(new Bitmap(40, 40));
            }
        }
    }
}
