/*
 * Gives each test its own temp folder holding a red and a green 20x20 PNG logo, and draws solid
 * blue 64x48 JPEG photos there on request. It starts DrawLogo.exe, or any other assembly, under
 * mono with stdout captured, and returns the exit code and output. Photos are checked by sampling
 * one pixel inside the logo and one outside it. xUnit builds a new instance for each test, so each
 * test gets a fresh folder, and Dispose deletes it afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DrawLogo.Tests
{
    /// <summary>
    /// Runs the built DrawLogo.exe under mono, in a folder of images drawn for each test:
    /// a red VO logo, a green LLD logo and the blue JPEG photos that MakePhoto draws.
    /// </summary>
    public abstract class DrawLogoRun : IDisposable
    {
        protected static readonly Color PhotoColor = Color.Blue;
        protected static readonly Color VoColor = Color.Red;
        protected static readonly Color LldColor = Color.Lime;

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each instance gets a folder name
        /// of its own.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "drawlogo-" + Guid.NewGuid().ToString("N"));
        protected readonly string VoLogo;
        protected readonly string LldLogo;

        protected DrawLogoRun()
        {
            VoLogo = Draw("vo.png", VoColor, 20, 20, ImageFormat.Png);
            LldLogo = Draw("lld.png", LldColor, 20, 20, ImageFormat.Png);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        protected string MakePhoto(string relativePath)
        {
            return Draw(relativePath, PhotoColor, 64, 48, ImageFormat.Jpeg);
        }

        private string Draw(string relativePath, Color color, int width, int height, ImageFormat format)
        {
            string path = Path.Combine(Dir, relativePath);
            // Creates nested folders such as ged/AB-123 - 42 first, because Bitmap.Save does not
            // create them.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(path, format);
            }
            return path;
        }

        /// <summary>The logo covers (5,5)-(24,24); the rest keeps the photo's colour, give or take JPEG loss.</summary>
        protected static void AssertStamped(string photo, Color logoColor)
        {
            using (Bitmap bitmap = new Bitmap(photo))
            {
                Assert.Equal(ImageFormat.Jpeg, bitmap.RawFormat);
                // Pixel (15,15) lies inside the logo area and (50,40) outside it on a 64x48 photo.
                AssertNear(logoColor, bitmap.GetPixel(15, 15));
                AssertNear(PhotoColor, bitmap.GetPixel(50, 40));
            }
        }

        private static void AssertNear(Color expected, Color actual)
        {
            // Every channel must differ by less than 40. For example, expected Lime (0,255,0)
            // accepts (30,220,10) but rejects (0,200,0).
            Assert.True(Math.Abs(expected.R - actual.R) < 40 && Math.Abs(expected.G - actual.G) < 40 && Math.Abs(expected.B - actual.B) < 40,
                string.Format("expected {0}, got {1}", expected, actual));
        }

        protected static (int Code, string Output) Run(params string[] args)
        {
            // A null connection string leaves DRAWLOGO_CONNECTION_STRING unset for the child.
            return RunWith(null, args);
        }

        protected static (int Code, string Output) RunWith(string connectionString, params string[] args)
        {
            using (Process process = StartMono(typeof(DrawLogo.Program).Assembly.Location, args, connectionString))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full stdout pipe while the test waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        protected static Process StartMono(string exe, string[] args, string connectionString = null)
        {
            // Each argument is wrapped in double quotes, so paths with spaces such as "AB-123 -
            // 42" reach the program as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // Makes mono write console text as UTF-8, matching StandardOutputEncoding, so accented
            // messages compare equal to the test strings.
            info.EnvironmentVariables["LANG"] = "C.UTF-8";
            if (connectionString != null)
            {
                info.EnvironmentVariables["DRAWLOGO_CONNECTION_STRING"] = connectionString;
            }
            return Process.Start(info);
        }
    }
}
