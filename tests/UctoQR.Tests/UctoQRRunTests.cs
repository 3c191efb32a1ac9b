/*
 * End-to-end tests that run the built UctoQR.exe under Mono, each in its own temporary folder. The
 * constructor copies the program, its settings and its libraries into the folder. Each test writes
 * input PDFs with MakePdf, calls Run with setting overrides, and checks the exit code, which pages
 * hold an image (PagesWithImage) and the text decoded from qr.png (ReadQr). Dispose deletes the
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace UctoQR.Tests
{
    /// <summary>
    /// Runs the built UctoQR.exe under Mono as a user does: from its own folder, with UctoQR.xml's
    /// settings as UctoQR.exe.config, under the X display that the test command provides.
    /// </summary>
    public class UctoQRRunTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the GUID gives every test a separate
        /// folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "uctoqr-" + Guid.NewGuid().ToString("N"));

        public UctoQRRunTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                string name = Path.GetFileName(file);
                // Takes every UctoQR.* file, every library and the setup program; one test later
                // deletes a library.
                if (name.StartsWith("UctoQR.") || name.EndsWith(".dll") || name == "SETUPQR.EXE")
                    File.Copy(file, Path.Combine(dir, name));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StampsPaymentWithInvoiceOnLastInvoicePage()
        {
            MakePdf("faktura.pdf", 3);
            MakePdf("priloha.pdf", 1);
            var run = Run("msg", "Úhrada faktury č. 2026001", "rn", "Vinohradská 1234, Praha 2, Česká republika",
                          "attachFilename", "priloha.pdf");

            Assert.Equal(0, run.ExitCode);
            // The output keeps three pages and only the second has an image; the one-page
            // attachment adds no page.
            Assert.Equal(new[] { false, true, false }, PagesWithImage("faktura_qr.pdf"));
            // The expected text has the message and address uppercased with no diacritics, the
            // commas turned to spaces, the address cut short, and the invoice fields inside X-INV.
            Assert.Equal("SPD*1.0*ACC:CZ6508000000192000145399*AM:1250.00*CC:CZK*DT:20261231"
                         + "*MSG:UHRADA FAKTURY C. 2026001*X-KS:0308*X-VS:2026001*RN:VINOHRADSKA 1234  PRAHA 2  CESKA RE"
                         + "*X-INV:ID:2026001%2ADD:20261213%2ATD:5%2ADUZP:20261213%2A*", ReadQr("qr.png"));
        }

        [Fact]
        public void InvoiceWithCompleteIbanGoesOnFirstPageForPageDisplayOne()
        {
            MakePdf("faktura.pdf", 2);
            // With qrType 2 the code holds the SID invoice string, and pageDisplay 1 puts it on
            // the first of the two pages.
            var run = Run("pageDisplay", "1", "qrType", "2", "prefix", "", "code", "", "account", "CZ6508000000192000145399");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { true, false }, PagesWithImage("faktura_qr.pdf"));
            Assert.Equal("SID*1.0*ID:2026001*DD:20261213*AM:1250.00*TD:5*VS:2026001*DUZP:20261213*DT:20261231*CC:CZK"
                         + "*ACC:CZ6508000000192000145399", ReadQr("qr.png"));
        }

        [Fact]
        public void ProtectedPdfIsOpenedWithOwnerPassword()
        {
            MakePdf("faktura.pdf", 1, "vlastnik");
            var run = Run("password", "vlastnik");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { true }, PagesWithImage("faktura_qr.pdf", "vlastnik"));
        }

        [Fact]
        public void OverwriteSourceReplacesInputWithPaymentCode()
        {
            MakePdf("faktura.pdf", 1);
            var run = Run("overwriteSource", "Y", "qrType", "1");

            Assert.Equal(0, run.ExitCode);
            // The stamped result replaces faktura.pdf itself.
            Assert.Equal(new[] { true }, PagesWithImage("faktura.pdf"));
            Assert.False(File.Exists(Path.Combine(dir, "faktura_qr.pdf")));
            Assert.Equal("SPD*1.0*ACC:CZ6508000000192000145399*AM:1250.00*CC:CZK*DT:20261231*MSG:PLATBA FAKTURY"
                         + "*X-KS:0308*X-VS:2026001", ReadQr("qr.png"));
        }

        [Fact]
        public void ScaleOutsideRangeIsLoggedAndEndsWithCodeOne()
        {
            MakePdf("faktura.pdf", 1);
            var run = Run("scale", "9");

            Assert.Equal(1, run.ExitCode);
            // The minute can pass 14:59 during the run, so the hour may read 14 or 15.
            Assert.Matches(@" - 1[45]:\d\d \| Chyba: Chyba: Povolený rozsah hodnot je 1 \.\. 5", File.ReadAllText(Path.Combine(dir, "uctoqr.log")));
            Assert.False(File.Exists(Path.Combine(dir, "faktura_qr.pdf")));
        }

        [Fact]
        public void MissingComponentOffersTheSetupProgram()
        {
            File.Delete(Path.Combine(dir, "iTextSharp.LGPLv2.Core.dll"));
            var run = Run();

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("SETUPQR: installing into " + dir, run.Output);
        }

        /// <summary>
        /// Writes the settings, each pair of arguments overriding one key, starts UctoQR.exe and
        /// answers each message box with Return until it ends.
        /// </summary>
        (int ExitCode, string Output) Run(params string[] settings)
        {
            var config = new XmlDocument();
            config.Load(Path.Combine(dir, "UctoQR.xml"));
            // Arguments come in key-value pairs, and each key must already exist as an add
            // element, or the cast gives null and SetAttribute throws.
            for (int i = 0; i < settings.Length; i += 2)
                ((XmlElement)config.SelectSingleNode("//add[@key='" + settings[i] + "']")).SetAttribute("value", settings[i + 1]);
            config.Save(Path.Combine(dir, "UctoQR.exe.config"));

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "UctoQR.exe") + "\"")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Local time in the afternoon, where a 12-hour clock in the log would show.
            int offset = 14 - DateTime.UtcNow.Hour;
            // Etc/GMT names invert the sign: at UTC hour 9 the offset is 5, giving Etc/GMT-5,
            // which is UTC+5 and local 14:xx; at UTC hour 20 it gives Etc/GMT+6, again 14:xx.
            start.EnvironmentVariables["TZ"] = "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset);
            var process = Process.Start(start);
            // Reading starts before any wait, so a full output pipe cannot stall the program.
            var output = process.StandardOutput.ReadToEndAsync();
            // Presses Return after each half-second the program keeps running, which dismisses
            // message boxes; it stops trying after 120 steps, about a minute.
            for (int i = 0; i < 120 && !process.WaitForExit(500); i++)
                Process.Start("xdotool", "key Return").WaitForExit();
            // A process still running is killed, and the wait that follows lets ExitCode be read.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            return (process.ExitCode, output.Result);
        }

        void MakePdf(string name, int pages, string ownerPassword = null)
        {
            var document = new Document();
            var writer = PdfWriter.GetInstance(document, new FileStream(Path.Combine(dir, name), FileMode.Create));
            // An empty user password with permissions 0 lets the file open but withholds changes,
            // so stamping needs the owner password.
            if (ownerPassword != null) writer.SetEncryption(true, "", ownerPassword, 0);
            document.Open();
            for (int page = 1; page <= pages; page++)
            {
                if (page > 1) document.NewPage();
                document.Add(new Paragraph(name + " " + page));
            }
            document.Close();
        }

        bool[] PagesWithImage(string name, string ownerPassword = "")
        {
            var reader = new PdfReader(Path.Combine(dir, name), System.Text.Encoding.UTF8.GetBytes(ownerPassword));
            var pages = new bool[reader.NumberOfPages];
            for (int page = 1; page <= pages.Length; page++)
                pages[page - 1] = reader.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject) != null;
            reader.Close();
            return pages;
        }

        string ReadQr(string name)
        {
            var zbar = Process.Start(new ProcessStartInfo("zbarimg", "-q --raw " + name)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Output is read in full before the wait, and the trailing newline is removed.
            string text = zbar.StandardOutput.ReadToEnd().TrimEnd('\n');
            zbar.WaitForExit();
            return text;
        }
    }
}
