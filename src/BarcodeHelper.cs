/*
 * Renders text as a QR code bitmap with QRCoder, using the lowest error-correction level and 20
 * pixels per module, with an optional centred icon sized as a percentage of the code.
 */
using QRCoder;
using System.Drawing;

namespace ScanToolkit
{
    public class BarcodeHelper
    {
        public static Bitmap GenerateQRCode(string content, Color primaryColor = default, Color backgroundColor = default, Bitmap iconImg = null, int iconSize = 0)
        {
            Bitmap generatedImage = null;
            QRCodeGenerator.ECCLevel level = QRCodeGenerator.ECCLevel.L;

            // default(Color) is Color.Empty, so omitted colours become black on white.
            if (primaryColor == default(Color)) primaryColor = System.Drawing.Color.Black;
            if (backgroundColor == default(Color)) backgroundColor = System.Drawing.Color.White;

            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(content, level))
            using (QRCode qrCode = new QRCode(qrCodeData))
            {
                // The returned Bitmap outlives the using blocks; the caller owns it and must
                // dispose it.
                generatedImage = qrCode.GetGraphic(20, primaryColor, backgroundColor, iconImg, iconSize);
            }

            return generatedImage;
        }
    }
}
