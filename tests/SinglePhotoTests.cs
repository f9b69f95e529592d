/*
 * Runs DrawLogo on a single photo given by /P. It covers usage output for no arguments or /?, the
 * VO logo when no type is given, the LLD logo for type 1, and an untouched file when the logo for
 * its type is missing. It also calls ResizeImageByWidth directly from the library.
 */
using System.Drawing;
using System.IO;
using DrawLogo.Library;
using Xunit;

namespace DrawLogo.Tests
{
    public class SinglePhotoTests : DrawLogoRun
    {
        [Fact]
        public void NoArgumentsOrHelpPrintsUsageAndFails()
        {
            var noArguments = Run();
            Assert.Equal(255, noArguments.Code);
            Assert.Contains("La syntaxe de la commande est incorrecte", noArguments.Output);

            var help = Run("/?");
            Assert.Equal(255, help.Code);
            Assert.Contains("/TV tatouage\t--> Le tatouage VO.", help.Output);
        }

        [Fact]
        public void PhotoGetsVoLogoByDefault()
        {
            string photo = MakePhoto("photo.jpg");

            var result = Run("/TV", VoLogo, "/P", photo);

            Assert.Equal(0, result.Code);
            AssertStamped(photo, VoColor);
        }

        [Fact]
        public void PhotoOfType1GetsLldLogoEvenWithQualityOutOfRange()
        {
            string photo = MakePhoto("photo.jpg");

            // Quality 150 is outside 0-100. DrawLogo reports an error, yet it still stamps the
            // photo and exits with 0.
            var result = Run("/TL", LldLogo, "/P", photo, "/T", "1", "/Q", "150");

            Assert.Equal(0, result.Code);
            Assert.Contains("Erreur : incorrecte qualité, 150 hors de [0-100].", result.Output);
            AssertStamped(photo, LldColor);
        }

        [Fact]
        public void PhotoStaysUntouchedWithoutLogoForItsType()
        {
            string photo = MakePhoto("photo.jpg");
            byte[] before = File.ReadAllBytes(photo);

            // No /T is given, so the photo is treated as VO. Only the LLD logo is passed, so the
            // file must stay byte-for-byte the same.
            var result = Run("/TL", LldLogo, "/P", photo);

            Assert.Contains("Tatouage VO manquant. Aucune photo VO ne sera tatouée.", result.Output);
            Assert.Equal(before, File.ReadAllBytes(photo));
        }

        [Fact]
        public void ResizeImageByWidthKeepsProportions()
        {
            using (Bitmap image = new Bitmap(100, 50))
            using (Image resized = ImageProcessing.ResizeImageByWidth(image, 40))
            {
                // For a 100x50 image, width 40 gives height 50 * 40 / 100 = 20.
                Assert.Equal(new Size(40, 20), resized.Size);
            }
        }
    }
}
