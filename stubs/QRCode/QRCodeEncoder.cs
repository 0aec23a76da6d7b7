// Замена MessagingToolkit.QRCode: кодирование передаётся пакету QRCoder 1.8.1 (версия 7, байтовый режим, без поля).
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    /// <summary>Кодировщик QR-кода (через QRCoder).</summary>
    public class QRCodeEncoder
    {
        /// <summary>Режим кодирования.</summary>
        public enum ENCODE_MODE { BYTE }

        /// <summary>Уровень коррекции ошибок.</summary>
        public enum ERROR_CORRECTION { L, M, Q, H }

        /// <summary>Режим кодирования: есть только байтовый.</summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }
        /// <summary>Пикселей на модуль.</summary>
        public int QRCodeScale { get; set; } = 4;
        /// <summary>Уровень коррекции ошибок.</summary>
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        /// <summary>Кодирует текст в QR-код версии 7: чёрные модули на белом, без свободного поля.</summary>
        public Bitmap Encode(string content)
        {
            var ecc = (QRCodeGenerator.ECCLevel)QRCodeErrorCorrect;
            using (QRCodeData data = QRCodeGenerator.GenerateQrCode(content, ecc, true, false, QRCodeGenerator.EciMode.Default, 7))
            using (var code = new QRCoder.QRCode(data))
                return code.GetGraphic(QRCodeScale, Color.Black, Color.White, false);
        }
    }
}
