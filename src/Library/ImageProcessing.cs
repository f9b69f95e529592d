/*
 * Stamps a logo into the top-left corner of a JPEG photo, overwriting the same file, and resizes
 * images. The path-based SetLogoToImage loads the logo and hands it to the Image-based overload,
 * which redraws the photo, draws the logo over it and re-encodes it as JPEG. Results come back as
 * SUCCES_CODE or ERROR_CODE, and each photo attempt is logged through Utils.WriteToLogFile.
 */
using System.Drawing;
using System;
using DrawLogo.Library;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace DrawLogo.Library
{
    public class ImageProcessing
    {
        /// <summary>
        /// Ajoute du tatouage à une image JPEG
        /// </summary>
        /// <param name="imgPath">chemin d'image JPEG</param>
        /// <param name="logoPath">chemin d'image tatouage</param>
        public static int SetLogoToImage(string imgPath, string logoPath, long qualite)
        {
            // Any failure, including a missing or unreadable logo file, becomes ERROR_CODE instead
            // of an exception.
            try
            {
                Image imgLogo = Image.FromFile(logoPath);
                return SetLogoToImage(imgPath, imgLogo, qualite);
            }
            catch
            {
                return Constants.ERROR_CODE;
            }
        }

        public static int SetLogoToImage(string imgPath, Image imgLogo, long qualite)
        {
            int ret = Constants.SUCCES_CODE;

            // With a null logo nothing is read or written and SUCCES_CODE is returned, so photos
            // without a loaded logo are silently skipped.
            if (imgLogo != null)
            {
                try
                {
                    Image originalImage = Image.FromFile(imgPath);

                    // Copying into a new bitmap lets the source be disposed before saving;
                    // Image.FromFile keeps the file locked until disposal, so saving to the same
                    // path would otherwise fail. Indexed pixel formats make Graphics.FromImage
                    // throw, which lands in the catch below.
                    Bitmap bitmap = new Bitmap(originalImage.Width, originalImage.Height, originalImage.PixelFormat);
                    using (Graphics grp = Graphics.FromImage(bitmap))
                    {
                        grp.DrawImage(originalImage, new Rectangle(0, 0, originalImage.Width, originalImage.Height));
                        originalImage.Dispose();
                        originalImage = null;

                        // Drawn at its natural size, 5 pixels in from the top-left corner.
                        grp.DrawImage(imgLogo, 5, 5, imgLogo.Width, imgLogo.Height);
                    }

                    ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");
                    Encoder encoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters codecParams = new EncoderParameters(1);

                    // qualite is the JPEG quality from 0 to 100; Program keeps it in that range.
                    codecParams.Param[0] = new EncoderParameter(encoder, qualite);
                    bitmap.Save(imgPath, codecInfo, codecParams);
                    bitmap.Dispose();
                    Utils.WriteToLogFile(string.Format("Réussi pour {0}.", imgPath));
                }
                catch (Exception ex)
                {
                    Utils.WriteToLogFile(string.Format("Erreur pour {0}. Message d'erreur: {1}.", imgPath, ex.Message));
                    ret = Constants.ERROR_CODE;
                }
            }

            return ret;
        }

        /// <summary>
        /// Redimentionne l'image
        /// </summary>
        /// <param name="originalImg"> Image à redimentionner</param>
        /// <param name="newSize">Nouvelle taille d'image</param>
        private static Image ResizeImage(Image originalImg, Size newSize)
        {
            Bitmap bitmap = new Bitmap(newSize.Width, newSize.Height);

            Graphics gr = Graphics.FromImage(bitmap);
            gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
            gr.DrawImage(originalImg, 0, 0, newSize.Width, newSize.Height);
            gr.Dispose();

            return bitmap;
        }

        public static Image ResizeImageByWidth(Image toResizeImage, int imageWidth)
        {
            // Keeps the aspect ratio: 800x600 to width 400 gives ratio 0.5 and height 300;
            // fractional heights are truncated, so 1000x333 to width 500 gives 166.
            float ratio = (float)imageWidth / toResizeImage.Width;
            int imageHeight = (int)(toResizeImage.Height * ratio);

            return ResizeImage(toResizeImage, new Size(imageWidth, imageHeight));
        }

        /// <summary>
        /// Returns the first installed encoder with the given MIME type, or null when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
    }
}
