using System;
using System.Collections;

namespace Quaretix.InShop.LayoutModule
{
    /// <summary>
    /// Image of an identifier: its path and size.
    /// </summary>
    [Serializable]
    public class ImageInfo
    {
        public string Path;
        /// <summary>
        /// int.MinValue means the size is unknown.
        /// </summary>
        public int Height = int.MinValue;
        public int Width = int.MinValue;

        public ImageInfo()
        {
        }

        public ImageInfo(string path, int height, int width)
        {
            Path = path;
            Height = height;
            Width = width;
        }

        /// <summary>
        /// Height and Width play no part here. Only Path decides emptiness.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Path); }
        }

        public override string ToString()
        {
            return Path ?? string.Empty;
        }
    }

    /// <summary>
    /// Images cache: image identifier -> ImageInfo.
    /// </summary>
    [Serializable]
    public class InShopImagesTable : Hashtable
    {
        /// <summary>
        /// Keys use ordinal case-insensitive comparison, so "Logo" and "LOGO" are one entry.
        /// </summary>
        public InShopImagesTable() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// Texts cache: text identifier -> text.
    /// </summary>
    [Serializable]
    public class InShopTextsTable : Hashtable
    {
        /// <summary>
        /// Keys ignore case, as in InShopImagesTable.
        /// </summary>
        public InShopTextsTable() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
