// Stand-in for Gma.QrCodeNet's encoder (QrEncoder, QrCode, BitMatrix, ErrorCorrectionLevel): the
// text is really encoded, by QRCoder, into the matrix of dark and light modules.
using System;
using System.Collections;
using QRCoder;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel
    {
        L
    }

    /// <summary>The modules of a QR code, without quiet zone; true is a dark module.</summary>
    public class BitMatrix
    {
        private readonly bool[,] modules;

        internal BitMatrix(int width)
        {
            modules = new bool[width, width];
        }

        public int Width
        {
            get { return modules.GetLength(0); }
        }

        public bool this[int x, int y]
        {
            get { return modules[x, y]; }
            internal set { modules[x, y] = value; }
        }
    }

    public class QrCode
    {
        internal QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        public BitMatrix Matrix { get; private set; }
    }

    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel level;

        public QrEncoder(ErrorCorrectionLevel errorCorrectionLevel)
        {
            level = errorCorrectionLevel;
        }

        public QrCode Encode(string content)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, ToEccLevel(level)))
            {
                // QRCoder's matrix carries a quiet zone around the symbol; a symbol of version v
                // is 17 + 4v modules wide.
                int width = 17 + 4 * data.Version;
                int border = (data.ModuleMatrix.Count - width) / 2;
                BitMatrix matrix = new BitMatrix(width);
                for (int y = 0; y < width; y++)
                {
                    BitArray row = data.ModuleMatrix[border + y];
                    for (int x = 0; x < width; x++)
                        matrix[x, y] = row[border + x];
                }
                return new QrCode(matrix);
            }
        }

        private static QRCodeGenerator.ECCLevel ToEccLevel(ErrorCorrectionLevel level)
        {
            switch (level)
            {
                case ErrorCorrectionLevel.L:
                    return QRCodeGenerator.ECCLevel.L;
                default:
                    throw new ArgumentOutOfRangeException("level");
            }
        }
    }
}
