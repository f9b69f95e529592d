/*
 * Runs DrawLogo's /D job against the TDS stub. The test draws two photos under ged and writes a
 * TSV that the stub returns as the rows of CHARGER_GED_DOCUMENT_PHOTOS. It starts the stub on a
 * free loopback port, runs DrawLogo with a connection string to it, and checks the stamped photos.
 * It runs DrawLogo once more after killing the stub and expects the failure code.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DrawLogo.Tests
{
    public class DatabaseTests : DrawLogoRun
    {
        [Fact]
        public void EveryPhotoListedByTheStoredProcedureGetsTheLogoOfItsType()
        {
            string direct = MakePhoto(Path.Combine("ged", "AB-123 - 42", "doc.jpg"));
            string contract = MakePhoto(Path.Combine("ged", "CD-456 - 7", "CD-456 - 7 - C9 - 2", "doc.jpg"));
            string data = Directory.CreateDirectory(Path.Combine(Dir, "data")).FullName;
            // The contract row's CNT_ID C9 and CNT_SEQ 2 match the nested folder "CD-456 - 7 - C9
            // - 2". The third row has no Immat, so DrawLogo reports an empty parameter for that
            // row.
            File.WriteAllText(Path.Combine(data, "CHARGER_GED_DOCUMENT_PHOTOS.tsv"),
                "IdVO int\tImmat nvarchar\tCNT_ID nvarchar\tCNT_SEQ int\tNom nvarchar\tDirect bit\tIdSousType int\n" +
                "42\tAB-123\t\t\tdoc.jpg\t1\t3\n" +
                "7\tCD-456\tC9\t2\tdoc.jpg\t0\t1\n" +
                "8\t\t\t\tdoc.jpg\t1\t3\n");

            // Binding port 0 lets the OS pick a free port, which is read and released so the stub
            // can listen on it; another process could take it in between.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string connectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=Documents;User ID=sa;Password=x;Connect Timeout=3";
            string[] args = { "/D", "/TV", VoLogo, "/TL", LldLogo, "/G", Path.Combine(Dir, "ged") };

            using (Process server = StartMono(typeof(SqlServerStub.Program).Assembly.Location, new[] { port.ToString(), data }))
            {
                // Waits for the stub's first console line, printed after listener.Start, so
                // DrawLogo cannot connect before the stub is listening.
                server.StandardOutput.ReadLine();
                try
                {
                    var result = RunWith(connectionString, args);
                    Assert.Contains("Un des paramètres \"IdVO\", \"Immatriculation\", \"nom de document\" est vide.", result.Output);
                    AssertStamped(direct, VoColor);
                    AssertStamped(contract, LldColor);
                }
                finally
                {
                    server.Kill();
                }
            }

            // With the stub killed, nothing listens on the port, so the job's connection fails and
            // the test expects exit code 255.
            Assert.Equal(255, RunWith(connectionString, args).Code);
        }
    }
}
