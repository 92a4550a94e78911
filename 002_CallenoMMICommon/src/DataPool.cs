/*
 * A process-wide image cache. DataPool.ImagePool is one shared ImageManager that loads each bitmap
 * from the Common resource folder once and reports its position. AddImageItem appends a new bitmap
 * to m_ImageList and records its name and position in m_ImageArray, which is re-sorted by name
 * after every add so that ImageIndex can binary-search it. Callers add an image first, then use
 * ImageIndex to find its slot in m_ImageList.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.MMICommon;
using System.Windows.Forms;
using System.Drawing;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 储存多个资料池的命名空间
    /// </summary>
    public class DataPool
    {
        /// <summary>
        /// 图片池
        /// </summary>
        public static ImageManager ImagePool = new ImageManager();
    }

    /// <summary>
    /// 图片管理器，可以储存共用图片，如此便不需于每个控件中都分别读存图片
    /// </summary>
    public class ImageManager
    {
        public ImageManager()
        {

                               
        }

        /// <summary>
        /// 图片资料
        /// </summary>
        public class ImageData
        {
            /// <summary>
            /// 图片名称
            /// </summary>
            public string m_ImageName;
            /// <summary>
            /// 图片号码
            /// </summary>
            public int    m_ImageIndex;
        }

        /// <summary>
        /// 实际储存Bitmap的阵列
        /// </summary>
        public List<Bitmap> m_ImageList = new List<Bitmap>();

        /// <summary>
        /// 储存图片名称及号码的阵列，用来在AddImage时排序使用
        /// </summary>
        List<ImageData> m_ImageArray = new List<ImageData>();

        /// <summary>
        /// 比较图名的类别
        /// </summary>
        public class myNameCompare : IComparer<ImageData>
        {
            /// <summary>
            /// string.Compare is culture-sensitive and case-sensitive. The same comparer sorts and
            /// searches m_ImageArray, which keeps BinarySearch consistent with the sort order.
            /// </summary>
            public int Compare(ImageData x, ImageData y)
            {
                return string.Compare(x.m_ImageName, y.m_ImageName);
            }
        }

        /// <summary>
        /// 加入图片进入此Class
        /// </summary>
        /// <param name="ImageName"></param>
        public void AddImageItem(string ImageName)
        {
            // A name already present is skipped, so each image is loaded at most once. A file
            // missing under \Common\ adds nothing and reports nothing.
            if (this.ImageIndex(ImageName) < 0)
            {
                FileInfo fi = new FileInfo(Paths.Res.RePath(@"\Common\" + ImageName));
                if (fi.Exists)
                {
                    m_ImageList.Add(new Bitmap(Paths.Res.RePath(@"\Common\" + ImageName)));
                    ImageData myImageData = new ImageData();
                    myImageData.m_ImageName = ImageName;
                    // This class only appends to m_ImageList, so a recorded position keeps
                    // pointing at the same bitmap.
                    myImageData.m_ImageIndex = m_ImageList.Count - 1;
                    m_ImageArray.Add(myImageData);
                    myNameCompare myNamC = new myNameCompare();
                    m_ImageArray.Sort(myNamC);
                }
            }
        }

        /// <summary>
        /// 得知此Class的图片清单中是否有特定图片
        /// </summary>
        /// <param name="ImageName">图号</param>
        /// <returns></returns>
        public int ImageIndex(string ImageName)
        {
            
            ImageData myImage = new ImageData();
            myImage.m_ImageName = ImageName;
            myNameCompare myNamC = new myNameCompare();
            // Returns the image's position in m_ImageList, or -1 when the name was never added,
            // for example because its file was missing.
            int i = m_ImageArray.BinarySearch(0, m_ImageArray.Count, myImage, myNamC);
            if (i >= 0)
            {
                ImageData myImageR = m_ImageArray[i];
                return myImageR.m_ImageIndex;

            }
                return -1;
        }
    }
}
