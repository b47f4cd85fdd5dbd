// Stand-in for the ThoughtWorks.QRCode library, which no registry here serves: only what
// Configuracion calls, handing the encoding on to QRCoder.
using System;
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }
        public enum ERROR_CORRECTION { Q }

        ENCODE_MODE _qrCodeEncodeMode;
        public ENCODE_MODE QRCodeEncodeMode
        {
            get { return _qrCodeEncodeMode; }
            set { _qrCodeEncodeMode = value; }
        }
        int _qrCodeVersion;
        public int QRCodeVersion
        {
            get { return _qrCodeVersion; }
            set { _qrCodeVersion = value; }
        }
        ERROR_CORRECTION _qrCodeErrorCorrect;
        public ERROR_CORRECTION QRCodeErrorCorrect
        {
            get { return _qrCodeErrorCorrect; }
            set { _qrCodeErrorCorrect = value; }
        }

        /// <summary>
        /// The QR code of the text at QRCodeVersion; text that does not fit that version throws.
        /// </summary>
        public Bitmap Encode(string content)
        {
            QRCodeGenerator.ECCLevel nivel = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (QRCodeGenerator generador = new QRCodeGenerator())
            using (QRCodeData datos = generador.CreateQrCode(content, nivel, QRCodeEncodeMode == ENCODE_MODE.BYTE, false, QRCodeGenerator.EciMode.Default, QRCodeVersion))
            using (QRCoder.QRCode codigo = new QRCoder.QRCode(datos))
                return codigo.GetGraphic(4);
        }
    }
}
