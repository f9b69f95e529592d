/*
 * Checks that DrawLogo finds a GED photo from vehicle id, registration and name, going one folder
 * deeper when a contract id and sequence are given. It expects type 3 to get the VO logo and type
 * 1 the LLD logo. It also checks that leaving out /I makes DrawLogo print the missing-parameter
 * usage and exit with 255.
 */
using System.IO;
using Xunit;

namespace DrawLogo.Tests
{
    public class GedDocumentTests : DrawLogoRun
    {
        [Fact]
        public void DocumentsFoundFromTheirInfoGetTheLogoOfTheirType()
        {
            string direct = MakePhoto(Path.Combine("ged", "AB-123 - 42", "doc.jpg"));
            string contract = MakePhoto(Path.Combine("ged", "AB-123 - 42", "AB-123 - 42 - C9 - 2", "doc.jpg"));
            string ged = Path.Combine(Dir, "ged");

            Assert.Equal(0, Run("/TV", VoLogo, "/G", ged, "/V", "42", "/I", "AB-123", "/N", "doc.jpg", "/T", "3").Code);
            Assert.Equal(0, Run("/TL", LldLogo, "/G", ged, "/V", "42", "/I", "AB-123", "/N", "doc.jpg", "/CI", "C9", "/CS", "2", "/T", "1").Code);
            AssertStamped(direct, VoColor);
            AssertStamped(contract, LldColor);

            var missing = Run("/TV", VoLogo, "/G", ged, "/V", "42", "/N", "doc.jpg");
            Assert.Equal(255, missing.Code);
            Assert.Contains("Paramètres manquants.", missing.Output);
            Assert.Contains("/I immat\t--> Immatriculation du véhicule.", missing.Output);
        }
    }
}
