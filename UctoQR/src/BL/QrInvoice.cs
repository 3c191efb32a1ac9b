using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace UctoQR.BL
{
    /// <summary>
    /// Třída uchovávající informace k vygenerování QR faktury
    /// </summary>
    public class QrInvoice
    {
        /// <summary>
        /// Definuje (polo)automaticky generovanou identifikaci dokladu. 
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Definuje (polo)automaticky generované datum a čas vystavení účetního dokladu. 
        /// </summary>
        public string DD { get; set; }
        /// <summary>
        /// Definuje celkovou částku pro úhradu dle dokladu.
        /// Formátovat na 2 rozhodná místa.
        /// </summary>
        public string AM { get; set; }
        /// <summary>
        /// Definuje typ platby, které bude odpovídat daný účetní doklad.
        /// Povolené hodnoty jsou:
        ///  B - Peněžní prostředky na BU
        ///  H - Hotovost do pokladny
        ///  K - Peněžní prostředky na kartě
        ///  O - Platba na jiný účet
        /// </summary>
        public string TP { get; set; }
        /// <summary>
        /// Definuje typ dokladu. 
        /// Povolené hodnoty jsou:
        ///  1 - Daňový doklad (FP)
        ///  2 - Dodací list (DL)
        ///  3 - Objednavka (OBJ)
        ///  4 - Pokladní doklad (PD)
        ///  5 - Faktura (FA)
        ///  6 - Nabídka (NAB)
        ///  7 - Došlá platba (DP)
        /// </summary>
        public string TD { get; set; }
        /// <summary>
        /// Automaticky generované datum zdanitelného plnění pro daný účetní doklad.
        /// </summary>
        public string SA { get; set; }
        /// <summary>
        /// Textový identifikátor plnění pro daný účetní doklad.
        /// </summary>
        public string MSG { get; set; }
        /// <summary>
        /// Evidenční číslo účtu. 
        /// ON může obsahovat pouze znaky 0-9-.
        /// </summary>
        public string ON { get; set; }
       
        public string VS { get; set; }
        public string VII { get; set; }
        public string INI { get; set; }
        public string VIR { get; set; }
        public string INR { get; set; }

        /// <summary>
        /// Datum zdanitelného plnění dle právních předpisů.
        /// </summary>
        public string DUZP { get; set; }
        /// <summary>
        /// Datum zdanitelného plnění v okamžiku přijetí platby.
        /// </summary>
        public string DPPD { get; set; }
        /// <summary>
        /// Celková částka vč. DPH.
        /// </summary>
        public string DT { get; set; }
        /// <summary>
        /// Základ daně pro nulovou sazbu DPH.
        /// </summary>
        public string TB0 { get; set; }
        /// <summary>
        /// Sazba DPH pro nulovou sazbu DPH.
        /// </summary>
        public string T0 { get; set; }
        /// <summary>
        /// Základ daně pro první sníženou sazbu DPH.
        /// </summary>
        public string TB1 { get; set; }
        /// <summary>
        /// Sazba DPH pro první sníženou sazbu DPH.
        /// </summary>
        public string T1 { get; set; }
        /// <summary>
        /// Základ daně pro druhou sníženou sazbu DPH.
        /// </summary>
        public string TB2 { get; set; }
        /// <summary>
        /// Sazba DPH pro druhou sníženou sazbu DPH.
        /// </summary>
        public string T2 { get; set; }
        /// <summary>
        /// Celková částka bez DPH.
        /// </summary>
        public string NTB { get; set; }
        /// <summary>
        /// Měna platby dle ISO 4217.
        /// </summary>
        public string CC { get; set; }
        /// <summary>
        /// Kurs měny.
        /// </summary>
        public string FX { get; set; }
        /// <summary>
        /// Cislo účtu zálohové faktury
        /// </summary>
        public string FXA { get; set; }
        /// <summary>
        /// Číslo bankovního účtu v mezinárodním formátu IBAN
        /// </summary>
        public string ACC { get; set; }
        /// <summary>
        /// Hash klíč systému
        /// </summary>
        public string CRC32 { get; set; }
        /// <summary>
        /// Jméno účetního systému
        /// </summary>
        public string XSW { get; set; }
        /// <summary>
        /// Adresa www stránky účetního systému
        /// </summary>
        public string XURL { get; set; }

        /// <summary>
        /// Vlastnosti sloužící pro generování Qr kódů.
        /// Vlastnost obsahuje řetězec pro Rychlou platbu.
        /// </summary>
        public string QrPlatbaString { get; set; }
        /// <summary>
        /// Vlastnosti sloužící pro generování Qr kódů.
        /// Vlastnost obsahuje řetězec pro definici faktury.
        /// </summary>
        public string QrFakturaString { get; set; }
      
        /// <summary>
        /// Metoda vytvoří řetězec pro Qr kód Faktury.
        /// </summary>
        public string MakeQrInvoiceString()
        {
            // Builds the standalone invoice code as key:value pairs, each followed by "*". The
            // header comes first, then the fields in a fixed order.
            StringBuilder sb = new StringBuilder();

            #region Verze specifikace
            sb.Append("SID*1.0*");
            #endregion

            #region Identifikace platby a dokladu
            // ID, DD and AM are always written, even when null or empty, so the output always has
            // these keys. A missing value gives an empty pair such as "ID:*".
            sb.AppendFormat("ID:{0}*",ID); 
            sb.AppendFormat("DD:{0}*",DD);
            sb.AppendFormat("AM:{0}*", AM);
            // Every optional field is skipped when null or empty. Values are appended exactly as
            // given, so a value that contains "*" would be read as the start of a new field.
            if (!string.IsNullOrEmpty(TP)) sb.AppendFormat("TP:{0}*",TP);
            if (!string.IsNullOrEmpty(TD)) sb.AppendFormat("TD:{0}*",TD);
            if (!string.IsNullOrEmpty(SA)) sb.AppendFormat("SA:{0}*",SA);
            if (!string.IsNullOrEmpty(MSG)) sb.AppendFormat("MSG:{0}*", MSG);
            #endregion
            #region Identifikace účtu
            if (!string.IsNullOrEmpty(ON)) sb.AppendFormat("ON:{0}*",ON);
            if (!string.IsNullOrEmpty(VS)) sb.AppendFormat("VS:{0}*",VS);
            if (!string.IsNullOrEmpty(VII)) sb.AppendFormat("VII:{0}*",VII);
            if (!string.IsNullOrEmpty(VIR)) sb.AppendFormat("VIR:{0}*",VIR);
            if (!string.IsNullOrEmpty(INI)) sb.AppendFormat("INI:{0}*",INI);
            if (!string.IsNullOrEmpty(INR)) sb.AppendFormat("INR:{0}*",INR);
            #endregion
            #region Datumy a Daňové sazby

            // Each tax base is written directly before its rate (TB0 before T0, TB1 before T1, TB2
            // before T2). Keeping each pair together keeps the output order stable.
            if (!string.IsNullOrEmpty(DUZP)) sb.AppendFormat("DUZP:{0}*", DUZP);
            if (!string.IsNullOrEmpty(DPPD)) sb.AppendFormat("DPPD:{0}*", DPPD);
            if (!string.IsNullOrEmpty(DT)) sb.AppendFormat("DT:{0}*", DT);

            if (!string.IsNullOrEmpty(TB0)) sb.AppendFormat("TB0:{0}*", TB0);
            if (!string.IsNullOrEmpty(T0)) sb.AppendFormat("T0:{0}*", T0);

            if (!string.IsNullOrEmpty(TB1)) sb.AppendFormat("TB1:{0}*", TB1);
            if (!string.IsNullOrEmpty(T1)) sb.AppendFormat("T1:{0}*", T1);

            if (!string.IsNullOrEmpty(TB2)) sb.AppendFormat("TB2:{0}*", TB2);
            if (!string.IsNullOrEmpty(T2)) sb.AppendFormat("T2:{0}*", T2);

            if (!string.IsNullOrEmpty(NTB)) sb.AppendFormat("NTB:{0}*", NTB);
            #endregion

            #region Ostatni
            if (!string.IsNullOrEmpty(CC)) sb.AppendFormat("CC:{0}*", CC);
            if (!string.IsNullOrEmpty(FX)) sb.AppendFormat("FX:{0}*", FX);
            if (!string.IsNullOrEmpty(FXA)) sb.AppendFormat("FXA:{0}*", FXA);
            if (!string.IsNullOrEmpty(ACC)) sb.AppendFormat("ACC:{0}*", ACC);         
            #endregion

            #region Extension Parameters
            // The extension keys are written with a hyphen ("X-SW", "X-URL"), although the
            // properties are named XSW and XURL.
            if (!string.IsNullOrEmpty(XSW)) sb.AppendFormat("X-SW:{0}*", XSW);
            if (!string.IsNullOrEmpty(XURL)) sb.AppendFormat("X-URL:{0}*", XURL);           
            #endregion


            // The result is stored in QrFakturaString as well as returned, so the property holds
            // whichever string was built last.
            QrFakturaString = sb.ToString();
            // Removes the separator after the last pair. The string never ends up empty here,
            // because the "SID*1.0*" header is always present. For example,
            // "SID*1.0*ID:1*DD:2*AM:3*" becomes "SID*1.0*ID:1*DD:2*AM:3".
            QrFakturaString = QrFakturaString.Remove(QrFakturaString.Length - 1);

            return QrFakturaString;
        }
        /// <summary>
        /// Metoda vytvoření řetězce pro generování Qr kodu Faktura s QrPlatba
        /// </summary>
        public string MakeQrInvoiceStringWithQrPay(string qrpaymentString)
        {
            // Appends an invoice block to an existing payment string. The given string is copied
            // unchanged and followed by "*" to open a new field. A null argument adds nothing, so
            // the result then starts with "*".
            StringBuilder sb = new StringBuilder();
            sb.Append(qrpaymentString);
            sb.Append("*");


            // Inside the block, pairs are separated by "%2A" (the percent-encoded "*"). This keeps
            // the whole block a single value of the outer X-INV field.
            StringBuilder sbFaktura = new StringBuilder();
            #region Identifikace faktury
            // Only ID and DD are always written in the block. AM, DT, VS, CC and ACC are never
            // written into it.
            sbFaktura.AppendFormat("ID:{0}%2A", ID);
            sbFaktura.AppendFormat("DD:{0}%2A", DD);
            if (!string.IsNullOrEmpty(TP)) sbFaktura.AppendFormat("TP:{0}%2A", TP);
            if (!string.IsNullOrEmpty(TD)) sbFaktura.AppendFormat("TD:{0}%2A", TD);
            if (!string.IsNullOrEmpty(SA)) sbFaktura.AppendFormat("SA:{0}%2A", SA);
            if (!string.IsNullOrEmpty(MSG)) sbFaktura.AppendFormat("MSG:{0}%2A", MSG);
            #endregion
            #region Identifikace účtu
            if (!string.IsNullOrEmpty(ON)) sbFaktura.AppendFormat("ON:{0}%2A", ON);
            if (!string.IsNullOrEmpty(VII)) sbFaktura.AppendFormat("VII:{0}%2A", VII);
            if (!string.IsNullOrEmpty(VIR)) sbFaktura.AppendFormat("VIR:{0}%2A", VIR);
            if (!string.IsNullOrEmpty(INI)) sbFaktura.AppendFormat("INI:{0}%2A", INI);
            if (!string.IsNullOrEmpty(INR)) sbFaktura.AppendFormat("INR:{0}%2A", INR); 
            #endregion
            #region Datumy a Daňové sazby

            if (!string.IsNullOrEmpty(DUZP)) sbFaktura.AppendFormat("DUZP:{0}%2A", DUZP);
            if (!string.IsNullOrEmpty(DPPD)) sbFaktura.AppendFormat("DPPD:{0}%2A", DPPD);

            if (!string.IsNullOrEmpty(TB0)) sbFaktura.AppendFormat("TB0:{0}%2A", TB0);
            if (!string.IsNullOrEmpty(T0)) sbFaktura.AppendFormat("T0:{0}%2A", T0);

            if (!string.IsNullOrEmpty(TB1)) sbFaktura.AppendFormat("TB1:{0}%2A", TB1);
            if (!string.IsNullOrEmpty(T1)) sbFaktura.AppendFormat("T1:{0}%2A", T1);

            if (!string.IsNullOrEmpty(TB2)) sbFaktura.AppendFormat("TB2:{0}%2A", TB2);
            if (!string.IsNullOrEmpty(T2)) sbFaktura.AppendFormat("T2:{0}%2A", T2);

            if (!string.IsNullOrEmpty(NTB)) sbFaktura.AppendFormat("NTB:{0}%2A", NTB);
            #endregion

            #region Ostatni
            // The block carries FX and FXA but not CC.
            if (!string.IsNullOrEmpty(FX)) sbFaktura.AppendFormat("FX:{0}%2A", FX);
            if (!string.IsNullOrEmpty(FXA)) sbFaktura.AppendFormat("FXA:{0}%2A", FXA);           
            #endregion

            #region Extension Parameters
            if (!string.IsNullOrEmpty(XSW)) sbFaktura.AppendFormat("X-SW:{0}%2A", XSW);
            if (!string.IsNullOrEmpty(XURL)) sbFaktura.AppendFormat("X-URL:{0}%2A", XURL);           
            #endregion

            // Wraps the block as one outer field. Both the block and the outer string keep their
            // final separators: the block ends with "%2A" and the result ends with "*". For
            // example, with "SPD*1.0" and ID "1", DD "2", the result is
            // "SPD*1.0*X-INV:ID:1%2ADD:2%2A*".
            sb.AppendFormat("X-INV:{0}*",sbFaktura.ToString());

            // Overwrites any string left in QrFakturaString by MakeQrInvoiceString.
            QrFakturaString = sb.ToString();

            return QrFakturaString;
        }
    }
}
