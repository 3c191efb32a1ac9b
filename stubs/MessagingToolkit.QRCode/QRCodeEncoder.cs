// Stand-in for MessagingToolkit.QRCode, which no package registry here serves. It holds only the
// members UctoQR calls and hands the encoding on to QRCoder.
using System;
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { ALPHA_NUMERIC }

        public enum ERROR_CORRECTION { M }

        /// <summary>
        /// QRCoder picks the alphanumeric mode by itself whenever the text allows it.
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        /// <summary>
        /// Pixels per module.
        /// </summary>
        public int QRCodeScale { get; set; }

        /// <summary>
        /// Black modules on white, with the white quiet zone of 4 modules round the symbol.
        /// </summary>
        public Bitmap Encode(string content)
        {
            var level = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (var data = QRCodeGenerator.GenerateQrCode(content, level))
            {
                return new QRCoder.QRCode(data).GetGraphic(QRCodeScale);
            }
        }
    }
}
