/*
 * Reads payment and invoice settings from the UctoQR.xml configuration, encodes them as a QR code,
 * draws the code with a caption into a PNG and stamps that image onto one page of an existing PDF.
 * Main runs MakeAndRunQR. MakeAndRunQR switches the config file, fills the static fields through
 * ReadConfiguration, normalizes the text fields, builds the SPD payment string through GetPlatba
 * and the IBAN helpers, and writes the output PDF. All settings live in static fields shared by
 * these methods. Every error path goes through WriteError, which logs to uctoqr.log and ends the
 * process with exit code 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using MessagingToolkit.QRCode.Codec;
using System.Configuration;
using System.Diagnostics;
using UctoQR.BL;


namespace UctoQR
{
    /// <summary>
    /// All state is held in static fields, so the methods depend on ReadConfiguration having run
    /// first. GetIbanAccountFromCzechBankAccount also reads the static konstanta field rather than
    /// a parameter.
    /// </summary>
    class Program
    {
        /// <summary>
        /// QR scale passed to the encoder. MakeAndRunQR accepts only 1 to 5, and a value of 1 also
        /// selects the smaller 5 pt caption font.
        /// </summary>
        static int qrMeritko;
        /// <summary>
        /// Image position on the PDF page in points, given to SetAbsolutePosition, which measures
        /// the image's lower-left corner from the page's lower-left corner.
        /// </summary>
        static int qrLeft;
        static int qrBottom;
        /// <summary>
        /// 0 encodes payment plus invoice, 1 payment only, 2 invoice only. Any other value encodes
        /// the payment string and leaves the caption empty.
        /// </summary>
        static int qrType;
        /// <summary>
        /// When 1 and the chosen page number is above 1, the code is stamped on the first page
        /// instead.
        /// </summary>
        static int pageDisplay;
        static string platbaPredciscli;
        static string ucet;
        /// <summary>
        /// Bank code. When it is empty, ucet is used as the complete IBAN instead of being
        /// converted.
        /// </summary>
        static string kod;
        /// <summary>
        /// Digits appended after bank code, prefix and account number before the mod-97 remainder
        /// is taken.
        /// </summary>
        static string konstanta;
        static string castka;
        static string mena;
        static string splatnost;
        static string zprava;
        static string vs;
        static string ks;
        static string ss;
        static string rn;
        static string sourcePDF;
        static string targetPDF;
        static string imgFile;
        /// <summary>
        /// Compared with exactly "Y", case-sensitive. Any other value, including null, leaves the
        /// result unopened.
        /// </summary>
        static string runAR;
        static string pdfPassword;
        /// <summary>
        /// Compared with exactly "Y". Any other value keeps the source PDF and leaves the result at
        /// outputPDF.
        /// </summary>
        static string overWriteSource;
        /// <summary>
        /// The three streams are opened in MakeAndRunQR's try block and closed in its finally
        /// block.
        /// </summary>
        static Stream inputPdfStream;
        static Stream inputImageStream;
        static Stream outputPdfStream;
        static QrInvoice qrFaktura;
        static string attachementFilename;
        /// <summary>
        /// Page count of the attachFilename PDF. It stays 0 when that setting is empty or the file
        /// cannot be read.
        /// </summary>
        static int attachementPdfPageCount;
        static string SETUP_FILE;

        static void Main(string[] args)
        {
            // Path of the setup program in the program's folder, started when components are
            // missing.
            SETUP_FILE = string.Format("{0}\\{1}", Application.StartupPath, "SETUPQR.EXE");
            try
            {
                MakeAndRunQR();
            }
            catch (FileNotFoundException ex)
            {
                // A FileNotFoundException reaching here is treated as missing components. Yes
                // starts SETUPQR.EXE with /DIR set to the program folder; No ends with exit code
                // 1.
                if(MessageBox.Show("Před prvním spuštěním programu UctoQR musíte doinstalovat nezbytné komponenty.\nChcete spustit instalaci nyní?", "Účto QR", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Process.Start(new ProcessStartInfo(SETUP_FILE, "/DIR=" + Application.StartupPath));
                }
                else
                {
                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                // WriteError also terminates the process after logging.
                MessageBox.Show("Chyba: " + ex.Message, "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
        }
        static void ReadConfiguration()
        {
            // int.Parse throws on a missing or non-numeric scale, left, bottom, qrType or
            // pageDisplay setting. The catch then shows the message and WriteError ends the
            // process, so no later setting is read.
            try
            {
                qrMeritko      = int.Parse(ConfigurationManager.AppSettings["scale"]);
                qrLeft = int.Parse(ConfigurationManager.AppSettings["left"]);
                qrBottom = int.Parse(ConfigurationManager.AppSettings["bottom"]);
                qrType = int.Parse(ConfigurationManager.AppSettings["qrType"]);
                pageDisplay = int.Parse(ConfigurationManager.AppSettings["pageDisplay"]);
                // Missing string settings come back as null from AppSettings, and the later checks
                // treat null like empty.
                platbaPredciscli = ConfigurationManager.AppSettings["prefix"];
                ucet           = ConfigurationManager.AppSettings["account"];
                kod            = ConfigurationManager.AppSettings["code"];
                konstanta      = ConfigurationManager.AppSettings["konstanta"];
                castka         = ConfigurationManager.AppSettings["amount"];
                mena           = ConfigurationManager.AppSettings["currency"];
                splatnost      = ConfigurationManager.AppSettings["dueDate"];
                zprava         = ConfigurationManager.AppSettings["msg"];
                vs             = ConfigurationManager.AppSettings["vs"];
                ks             = ConfigurationManager.AppSettings["ks"];
                ss             = ConfigurationManager.AppSettings["ss"];
                rn             = ConfigurationManager.AppSettings["rn"];
                sourcePDF      = ConfigurationManager.AppSettings["inputPDF"];
                targetPDF      = ConfigurationManager.AppSettings["outputPDF"];
                imgFile        = ConfigurationManager.AppSettings["qrImage"];
                pdfPassword    = ConfigurationManager.AppSettings["password"];
                runAR          = ConfigurationManager.AppSettings["runAR"];
                overWriteSource = ConfigurationManager.AppSettings["overwriteSource"];
                attachementFilename = ConfigurationManager.AppSettings["attachFilename"];

                #region QrInvoice

                // qrFaktura is created once and reused; each call overwrites its properties. The
                // ACC line below needs platbaPredciscli, ucet, kod and konstanta, all read above.
                if(qrFaktura == null)
                {
                    qrFaktura = new QrInvoice();
                }

                qrFaktura.ID   = ConfigurationManager.AppSettings["id"];
                qrFaktura.DD   = ConfigurationManager.AppSettings["dd"];
                qrFaktura.AM   = ConfigurationManager.AppSettings["am"];
                qrFaktura.TP   = ConfigurationManager.AppSettings["tp"];
                qrFaktura.TD   = ConfigurationManager.AppSettings["td"];
                qrFaktura.SA   = ConfigurationManager.AppSettings["sa"];
                qrFaktura.MSG  = ConfigurationManager.AppSettings["inv-msg"];
                qrFaktura.ON   = ConfigurationManager.AppSettings["on"];
                // The same "vs" key feeds both the payment variable symbol and the invoice VS.
                qrFaktura.VS   = ConfigurationManager.AppSettings["vs"];
                qrFaktura.VII  = ConfigurationManager.AppSettings["vii"];
                qrFaktura.INI  = ConfigurationManager.AppSettings["ini"];
                qrFaktura.VIR  = ConfigurationManager.AppSettings["vir"];
                qrFaktura.INR  = ConfigurationManager.AppSettings["inr"];
                qrFaktura.DUZP = ConfigurationManager.AppSettings["duzp"];
                qrFaktura.DPPD = ConfigurationManager.AppSettings["dppd"];
                qrFaktura.DT   = ConfigurationManager.AppSettings["dt"];
                qrFaktura.TB0  = ConfigurationManager.AppSettings["tb0"];
                qrFaktura.T0   = ConfigurationManager.AppSettings["t0"];
                qrFaktura.TB1  = ConfigurationManager.AppSettings["tb1"];
                qrFaktura.T1   = ConfigurationManager.AppSettings["t1"];
                qrFaktura.TB2  = ConfigurationManager.AppSettings["tb2"];
                qrFaktura.T2   = ConfigurationManager.AppSettings["t2"];
                qrFaktura.NTB  = ConfigurationManager.AppSettings["ntb"];
                qrFaktura.CC   = ConfigurationManager.AppSettings["cc"];
                qrFaktura.FX   = ConfigurationManager.AppSettings["fx"];
                qrFaktura.FXA  = ConfigurationManager.AppSettings["fxa"];
                // As in the payment part, without a bank code the account is already a complete IBAN.
                qrFaktura.ACC  = string.IsNullOrEmpty(kod) ? ucet : GetIbanAccountFromCzechBankAccount(platbaPredciscli, ucet, kod);
                qrFaktura.XSW  = ConfigurationManager.AppSettings["xsw"];
                qrFaktura.XURL = ConfigurationManager.AppSettings["xurl"];
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba při čtení konfigurace:\n" + ex.Message, "ÚčtoQR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
        }
        /// <summary>
        /// Runs the whole pipeline in order: config, scale check, text normalization, payment and
        /// invoice strings, QR bitmap, captioned PNG, PDF stamping, then optional replace and open.
        /// The PNG is written to qrImage and read back from there for stamping, so that path must
        /// be writable.
        /// </summary>
        static void MakeAndRunQR()
        {
            // ConfigurationManager loads the configuration on first access, so the file switch has
            // to happen before ReadConfiguration.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", "UctoQR.xml");
            ReadConfiguration();
            // A scale outside 1..5 ends the process through WriteError once the message box is
            // closed.
            if (!CheckScale(qrMeritko))
            {
                MessageBox.Show("Chyba: Povolený rozsah hodnot je 1 .. 5");
                WriteError(new Exception("Chyba: Povolený rozsah hodnot je 1 .. 5"));
            }

            // The attachment page count is later subtracted from the source PDF's page count to
            // pick the stamped page.
            if (!string.IsNullOrEmpty(attachementFilename))
            {
                attachementPdfPageCount = GetPdfPagesCount(attachementFilename);
            }

            QRCodeEncoder encoder     = new QRCodeEncoder();
            // The encoder uses alphanumeric mode with medium (M) error correction.
            encoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.ALPHA_NUMERIC;
            encoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
            encoder.QRCodeScale       = qrMeritko;

            // The test is true for any non-empty value, including whitespace only. Whitespace-only
            // text trims to an empty string, and GetPlatba then omits it.
            if((!string.IsNullOrEmpty(zprava) || !string.IsNullOrWhiteSpace(zprava)))
            {
                // The QR alphanumeric set holds digits, uppercase A-Z, space and $%*+-./: only. It
                // has no lowercase or accented letters, and this step maps the text toward that
                // set.
                zprava = zprava.Trim().ToUpper();
                zprava = RemoveDiacritics(zprava);
            }
            
            // Example: " Praha, Nové Město " becomes "PRAHA  NOVE MESTO". The comma turns into a
            // space, leaving two spaces, and anything past 35 characters is cut off.
            if(!string.IsNullOrEmpty(rn) || !string.IsNullOrWhiteSpace(rn))
            {
                rn = rn.Trim().ToUpper();
                rn = RemoveDiacritics(rn);
                rn = rn.Replace(",", " ");
                rn = rn.Trim();
                if(rn.Length> 35)
                {
                    rn = rn.Substring(0, 35);
                }
            }

            // GetPlatba converts the account to an IBAN again; the same conversion already ran for
            // qrFaktura.ACC in ReadConfiguration.
            string platba = GetPlatba(platbaPredciscli, ucet, kod, konstanta, castka, mena, splatnost, zprava, vs, ks, ss, rn);


            // All three strings are built whatever qrType is; only the one chosen below is
            // encoded.
            string faktura = qrFaktura.MakeQrInvoiceString();

            string platbaAFaktura = qrFaktura.MakeQrInvoiceStringWithQrPay(platba);

            Bitmap qrCode;
            switch(qrType)
            {
                case 0: //QR Platba + F
                    qrCode = encoder.Encode(platbaAFaktura);
                    break;
                case 1: //QR Platba
                    qrCode = encoder.Encode(platba);
                    break;
                case 2: //QR Faktura
                    qrCode = encoder.Encode(faktura);
                    break;
                default:
                    qrCode = encoder.Encode(platba);
                    break;
            }

            try
            {
                Pen qrBoundsPen = new Pen(Color.Black, 0.5f);
                // The canvas adds 50 px to each dimension of the code bitmap for margin and
                // caption.
                Image qrCanvas = new Bitmap(qrCode.Size.Width + 50, qrCode.Size.Height + 50, PixelFormat.Format32bppArgb);
                Graphics qrCanvasGraphic = Graphics.FromImage(qrCanvas);
                qrCanvasGraphic.FillRectangle(System.Drawing.Brushes.White, 0, 0, qrCode.Size.Width + 50, qrCode.Size.Height + 50);

                // Integer division makes this 12 for any code size. With a 100 px code, (150/2 -
                // 100/2)/2 = 25/2 = 12, and an odd width such as 101 gives (75 - 50)/2 = 12 too.
                float qrOffset = ((qrCanvas.Size.Width / 2) - (qrCode.Size.Width / 2)) / 2;
                // The label box starts at the bottom edge of the code, so its white fill leaves the
                // code whole; it is as wide as the code and 25 px high.
                Rectangle labelBox = new Rectangle(Convert.ToInt32(qrOffset), Convert.ToInt32(qrOffset) + qrCode.Size.Height, qrCode.Size.Width, 25);

                // With the 12 px offset, the border's right edge at width + 24 leaves 12 px to the
                // right of the code, matching the left margin.
                qrCanvasGraphic.DrawRectangle(qrBoundsPen, new Rectangle(0, 0, qrCode.Size.Width + 24, qrCode.Size.Height + 25));
                qrCanvasGraphic.DrawImage(qrCode, qrOffset, qrOffset);

                StringFormat labelFormat = new StringFormat();
                labelFormat.Alignment = StringAlignment.Center;
                labelFormat.LineAlignment = StringAlignment.Center;
                Font labelFont = null;
                
                // Only scale 1 reaches this branch, since the scale check allows 1 to 5.
                if(qrMeritko < 2)
                {
                    labelFont = new Font("Arial", 5, FontStyle.Regular, GraphicsUnit.Point);
                }
                else
                {
                    labelFont = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Point);
                }
                
                qrCanvasGraphic.FillRectangle(Brushes.White, labelBox);
                // Single-bit grid-fit text and no smoothing keep the caption free of anti-aliased
                // grey pixels.
                qrCanvasGraphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                qrCanvasGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                string legendaQrCode = string.Empty;
                // Same cases as the encoding switch; the default leaves the caption empty.
                switch (qrType)
                {
                    case 0:
                        legendaQrCode = "QR Platba + F";
                        break;
                    case 1:
                        legendaQrCode = "QR Platba";
                        break;
                    case 2:
                        legendaQrCode = "QR Faktura";
                        break;
                    default:
                        break;
                }
                qrCanvasGraphic.DrawString(legendaQrCode, labelFont, Brushes.Black, labelBox, labelFormat);
                qrCanvasGraphic.DrawRectangle(new Pen(Color.White, 0.0f), labelBox);

                // Always saved as PNG whatever the extension of qrImage is. An unusable path here
                // surfaces as the GDI+ error handled below.
                qrCanvas.Save(imgFile, ImageFormat.Png);

                #region PDF document building
                // The source is opened for reading with shared read access; the output file is
                // created or truncated and locked for other access.
                inputPdfStream = new FileStream(sourcePDF, FileMode.Open, FileAccess.Read, FileShare.Read);
                inputImageStream = new FileStream(imgFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                outputPdfStream =
                    new FileStream(targetPDF, FileMode.Create, FileAccess.Write, FileShare.None);
                byte[] pdfPass = null;
                PdfReader reader = null;
                PdfStamper stamper = null;

                // A configured password is passed to PdfReader as UTF-8 bytes. The stamper is then
                // opened in append mode, which writes the stamp as an incremental update after the
                // original file content.
                if(!string.IsNullOrEmpty(pdfPassword))
                {
                    pdfPass = System.Text.Encoding.UTF8.GetBytes(pdfPassword);
                    reader = new PdfReader(inputPdfStream,pdfPass);
                    stamper = new PdfStamper(reader, outputPdfStream, '1',true);
                }
                else
                {
                    reader = new PdfReader(inputPdfStream);
                    stamper = new PdfStamper(reader, outputPdfStream);
                }

                // For a 5-page source with a 2-page attachment this gives 3, the last page before
                // the attachment; with no attachment it is the last page. The value must be at
                // least 1 for GetOverContent.
                int pages = (reader.NumberOfPages - attachementPdfPageCount);

                // pageDisplay 1 moves the stamp to page 1 of a multi-page document; a single-page
                // result is unchanged.
                if(pages > 1 && pageDisplay == 1) //if docuemnt is more then single page and 1 means first page
                {
                    pages = 1;
                }

                // Over-content is drawn above the existing page content, so the page cannot cover
                // the code.
                PdfContentByte canvas = stamper.GetOverContent(pages);
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(inputImageStream);

                image.SetAbsolutePosition(qrLeft, qrBottom);
                canvas.AddImage(image);
                // Closing the stamper writes the stamped PDF to outputPdfStream.
                stamper.Close();
                #endregion

                #region SaveandRun
                Thread.Sleep(3000);
                // File.Replace moves the new PDF over the source path, which must no longer be held
                // open. The opened file is then the replaced source.
                if(overWriteSource == "Y")
                {
                    inputPdfStream.Close();
                    File.Replace(targetPDF, sourcePDF, null);
                    targetPDF = sourcePDF;
                }

                if (runAR == "Y")
                {
                    // Starting a file path opens it in the application associated with PDF files.
                    Process.Start(targetPDF);
                }
                #endregion
            }

            catch (IOException ex)
            {
                MessageBox.Show("Chyba: " + ex.Message, "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            catch (Exception ex)
            {
                // GDI+ errors get an extra hint about the qrImage path, the file written by
                // qrCanvas.Save.
                if(ex.Message.Contains("GDI+"))
                {
                    MessageBox.Show("Chyba: " + ex.Message + "\n[Pravděpodobně chybně zadaná cesta v parametru <qrImage>].", "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Chyba: " + ex.Message, "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                WriteError(ex);
            }
            finally
            {
                // Runs after success or a handled error. With overwriteSource the input stream was
                // closed already, and closing a stream again has no effect.
                inputPdfStream.Close();
                inputImageStream.Close();
                outputPdfStream.Close();
            }


        }
        /// <summary>
        /// Builds the SPD payment string. ACC, AM and CC are always present; DT, MSG, X-KS, X-SS,
        /// X-VS and RN follow in that order, each only when non-empty. Example: IBAN CZ..., amount
        /// 100.00, CZK and VS 123 give SPD*1.0*ACC:CZ...*AM:100.00*CC:CZK*X-VS:123. Values are
        /// appended as given, with '*' as the field separator.
        /// </summary>
        static string GetPlatba(string predcisli, string ucet, string kod, string konstanta, string castka, string mena, string splatnost, string zprava, string vs, string ks, string ss, string rn)
        {
            string platba = string.Empty;
            string iban = string.Empty;

            // An empty bank code means ucet already holds the IBAN.
            if (string.IsNullOrEmpty(kod))
            {
                iban = ucet;
            }
            else
            {
                iban = GetIbanAccountFromCzechBankAccount(predcisli, ucet, kod);
            }

            try
            {

                platba = "SPD*1.0*ACC:" + iban +
                         "*AM:" + castka +  //celkova castka k uhrade
                         "*CC:" + mena;     // custom currency

                if (!string.IsNullOrEmpty(splatnost))
                {
                    platba += "*DT:" + splatnost; //datum splatnosti, pokud je v budoucnu false		
                }

                if (!string.IsNullOrEmpty(zprava)) //toto user spravne nebude zadavat, ale... :-(
                {
                    platba += "*MSG:" + zprava;  //doplnkova zprava pro prijemce									
                }

                if (!string.IsNullOrEmpty(ks)) //konstatni symbol, pevna delka 4 cislice
                {
                    platba += "*X-KS:" + ks;
                }

                if (!string.IsNullOrEmpty(ss)) //specificky symbol pro zaplaceni uctu smlouvou, pevna delka cislice
                {
                    platba += "*X-SS:" + ss;
                }

                if (!string.IsNullOrEmpty(vs)) //variabilni symbol, delka max 10 jednotek
                {
                    platba += "*X-VS:" + vs;
                }

                if (!string.IsNullOrEmpty(rn)) //RN *RN:RuianID - nove dobrovolne https://github.com/qr-platba/standard/blob/master/standardy/QR%20Platba%20verze%201.0.docx 
                {
                    platba += "*RN:" + rn;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba: " + ex.Message, "Účto QR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            return platba;
        }
        static string GetQRInvoice()
        {

            return null;
        }

        /// <summary>
        /// Builds the same string as GetPlatba but takes no rn, so it never adds an RN field.
        /// </summary>
        static string GetQrInvoiceWithPayment(string predcisli, string ucet, string kod, string konstanta, string castka, string mena, string splatnost, string zprava, string vs, string ks, string ss)
        {
            string platba = string.Empty;
            string iban = string.Empty;

            if (string.IsNullOrEmpty(kod))
            {
                iban = ucet;
            }
            else
            {
                iban = GetIbanAccountFromCzechBankAccount(predcisli, ucet, kod);
            }

            try
            {

                platba = "SPD*1.0*ACC:" + iban +
                         "*AM:" + castka +  //celkova castka k uhrade
                         "*CC:" + mena;     // custom currency

                if (!string.IsNullOrEmpty(splatnost))
                {
                    platba += "*DT:" + splatnost; //datum splatnosti, pokud je v budoucnu false		
                }

                if (!string.IsNullOrEmpty(zprava)) //toto user spravne nebude zadavat, ale... :-(
                {
                    platba += "*MSG:" + zprava;  //doplnkova zprava pro prijemce									
                }

                if (!string.IsNullOrEmpty(ks)) //konstatni symbol, pevna delka 4 cislice
                {
                    platba += "*X-KS:" + ks;
                }

                if (!string.IsNullOrEmpty(ss)) //specificky symbol pro zaplaceni uctu smlouvou, pevna delka cislice
                {
                    platba += "*X-SS:" + ss;
                }

                if (!string.IsNullOrEmpty(vs)) //variabilni symbol, delka max 10 jednotek
                {
                    platba += "*X-VS:" + vs;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba: " + ex.Message, "Účto QR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            return platba;
        }
        /// <summary>
        /// Builds a Czech IBAN. The prefix is padded to 6 digits and the account to 10. The check
        /// digits follow the ISO 7064 mod-97 rule: 98 minus the remainder of kod + prefix + account
        /// + konstanta. The result is CZ, two check digits, then kod, prefix and account.
        /// </summary>
        public static string GetIbanAccountFromCzechBankAccount(string predcisli, string ucet, string kod)
        {
            predcisli = GetPredcisli(predcisli);
            ucet = GetCisloUctu(ucet);

            var bankAccount = kod + predcisli + ucet + konstanta;
            var start = 0;
            long modulus = -1;
            string modulusStrFinal;

            try
            {
                // When start equals the length, Substring returns an empty string and the
                // remainder is taken again unchanged, so that last pass does no harm.
                while (start <= bankAccount.Length)
                {
                    string equa;

                    // The long number is reduced piece by piece. The first piece is 9 digits;
                    // later pieces are the previous remainder followed by 8 more digits when the
                    // remainder has one digit, or 7 when it has two, so each piece has at most 9
                    // digits. Example: a first piece 080000000 leaves 26, so the next piece is 26
                    // followed by 7 more digits.
                    if (modulus < 0)
                    {
                        equa = bankAccount.Substring(start, Math.Min(9, bankAccount.Length - start));
                        start = start + 9;
                    }
                    else if (modulus >= 0 && modulus <= 9)
                    {
                        equa = modulus.ToString() + bankAccount.Substring(start, Math.Min(8, bankAccount.Length - start));
                        start = start + 8;
                    }
                    else
                    {
                        equa = modulus.ToString() + bankAccount.Substring(start, Math.Min(7, bankAccount.Length - start));
                        start = start + 7;
                    }
                    modulus = long.Parse(equa) % 97;
                }
            }
            catch(Exception ex)
            {
                // A non-digit character makes long.Parse throw. The message names the account, and
                // WriteError ends the process before the lines below run.
                MessageBox.Show("Chyba: číslo účtu " + predcisli +"-"+ucet + "/" + kod + " není pravděpodobně validní.","Účto QR",MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            // A remainder of 95 gives 3, which the 00 format writes as 03; a remainder of 0 gives
            // 98.
            modulus = 98 - modulus;
            modulusStrFinal = string.Format("{0:00}", modulus);
            return "CZ" + modulusStrFinal + kod + predcisli + ucet;
        }
        /// <summary>
        /// Computes the same CZ, check digits, bank code, prefix, account layout with int
        /// remainders and the same padding. A parse error shows the account and ends the process
        /// through WriteError.
        /// </summary>
        static string GetIbanAccount(string predcisli, string ucet, string kod)
        {
            predcisli = GetPredcisli(predcisli);
            ucet = GetCisloUctu(ucet);

            var bankAccount = kod + predcisli + ucet + konstanta;
            var ibanAccount = string.Empty;
           

            var modulus = 97;
            var returnValue = 0;
            int i = 0;
            string equa = "";
            int m = 0;
            string resNumberStr = "";

            try
            {
                while (i <= bankAccount.Length)
                {
                    if (returnValue == 0)
                    {
                        resNumberStr = bankAccount.Substring(i, i + 9);
                        equa = resNumberStr;
                        i += 9;
                    }
                    else if (returnValue > 0 && returnValue < 9)
                    {
                        m = bankAccount.Length - i;
                        if (m > 8)
                        {
                            m = 8;
                        }
                        resNumberStr = bankAccount.Substring(i, m);
                        equa = returnValue.ToString() + resNumberStr;
                        i += 8;
                    }
                    else
                    {
                        m = bankAccount.Length - i;
                        if (m >= 7)
                        {
                            m = 7;
                        }
                        resNumberStr = bankAccount.Substring(i, m);
                        equa = returnValue.ToString() + resNumberStr;
                        i += 7;
                    }

                    returnValue = int.Parse(equa) % modulus;
                }

                //prevedeni na IBAN akční číslo
                returnValue = 98 - returnValue;
                ibanAccount = "CZ" + returnValue.ToString() + kod + predcisli + ucet;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Chyba: číslo účtu " + predcisli + "-" + ucet + "/" + kod + " není pravděpodobně validní.", "Účto QR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }

            return ibanAccount;
        }

        /// <summary>
        /// Returns the page count of the given PDF, or 0 when the file does not exist or cannot be
        /// read. Both cases show a message but, unlike other errors, do not end the process, so the
        /// stamp then goes to the source's last page.
        /// </summary>
        static int GetPdfPagesCount(string filename)
        {
            int _pdfPagesCount = 0;

            FileStream attachedStream = null;
            PdfReader _pdfr = null;

            try
            {
                if (!File.Exists(filename))
                {
                    MessageBox.Show(string.Format("Soubor {0} neexistuje", filename), "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return _pdfPagesCount;
                }

                attachedStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                _pdfr = new PdfReader(attachedStream);

                _pdfPagesCount = _pdfr.NumberOfPages;
                _pdfr.Close();
                attachedStream.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba: " + ex.Message, "Účto QR - chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);

                if (_pdfr != null)
                {
                    _pdfr.Close();
                }

                if (attachedStream != null)
                {
                    attachedStream.Close();
                }
            }

            return _pdfPagesCount;
        }
        /// <summary>
        /// Left-pads with zeros to 6 digits, so 19 becomes 000019. A value longer than 6 is
        /// returned unchanged because the loop count is negative. A null value throws on Length,
        /// and WriteError ends the process.
        /// </summary>
        static string GetPredcisli(string value)
        {
            string predcisli = string.Empty;
            try
            {
                if (value.Length != 6)
                {
                    int count = value.Length;
                    int index = (6 - count);
                    string zeroValue = "0";

                    for (int i = 0; i < index; i++)
                    {
                        predcisli += zeroValue;
                    }
                    predcisli += value;
                }
                else
                {
                    predcisli = value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba: " + ex.Message + "\n[předčíslí]", "Účto QR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            return predcisli;
        }
        /// <summary>
        /// Left-pads with zeros to 10 digits, so 123457 becomes 0000123457. Longer values are
        /// returned unchanged, and null ends the process through WriteError.
        /// </summary>
        static string GetCisloUctu(string value)
        {
            string result = string.Empty;

            try
            {
                if (value.Length != 10)
                {
                    int count = value.Length;
                    int index = (10 - count);
                    string zeroValue = "0";

                    for (int i = 0; i < index; i++)
                    {
                        result += zeroValue;
                    }
                    result += value;
                }
                else
                {
                    result = value;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba: " + ex.Message + "\n[číslo účtu]", "Účto QR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                WriteError(ex);
            }
            return result;
        }
        /// <summary>
        /// Logs the message and any inner message, then always ends the process with exit code 1,
        /// so no caller continues after calling it.
        /// </summary>
        static void WriteError(Exception ex)
        {
            if (ex.InnerException != null)
            {
                SaveErrorToLog(ex.Message, ex.InnerException.Message);
            }
            else
            {
                SaveErrorToLog(ex.Message, null);
            }
            Environment.Exit(1);
        }
        static bool CheckScale(int scale)
        {
            if (scale >= 1 && scale <= 5)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores the three values in the shared fields used for IBAN conversion and always returns
        /// true without examining them.
        /// </summary>
        static bool CheckBankAccount(string predcisli, string cucet, string skod)
        {
            platbaPredciscli = predcisli;
            ucet = cucet;
            kod = skod;
            return true;
        }

        /// <summary>
        /// Appends one line to uctoqr.log in the folder of the executable named by the first
        /// command-line argument. The line holds a dd.MM.yyyy - HH:mm timestamp, the message and
        /// the details. Any failure to open or write the log ends the process with exit code 1.
        /// </summary>
        static void SaveErrorToLog(string message, string innerMessage)
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) + "\\uctoqr.log", true);

                string logMessage = string.Format("{0:dd.MM.yyyy - HH:mm} | Chyba: {1} | Podrobnosti: {2} ", DateTime.Now, message, innerMessage);
                writer.WriteLine(logMessage);
            }
            catch
            {
                Environment.Exit(1);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// FormD splits accented letters into a base letter plus combining marks. Those marks are
        /// NonSpacingMark and are dropped, so ŘÍJEN becomes RIJEN. Letters without a decomposition
        /// stay as they are.
        /// </summary>
        static string RemoveDiacritics(string data)
        {
            data = data.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(data[i]) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(data[i]);
                }
            }
            return sb.ToString();
        }
    }
}
