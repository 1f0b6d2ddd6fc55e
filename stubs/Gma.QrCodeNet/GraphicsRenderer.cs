// Stand-in for Gma.QrCodeNet's System.Drawing renderer (GraphicsRenderer, FixedModuleSize,
// DrawingSize, QuietZoneModules): draws a BitMatrix with a fixed module size and a quiet zone.
using System.Drawing;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    /// <summary>The light modules left around the code, in modules.</summary>
    public enum QuietZoneModules
    {
        Two = 2
    }

    /// <summary>The size of a drawn code: one module's side and the whole code's side, quiet zone included, in pixels.</summary>
    public class DrawingSize
    {
        internal DrawingSize(int moduleSize, int codeWidth)
        {
            ModuleSize = moduleSize;
            CodeWidth = codeWidth;
        }

        public int ModuleSize { get; private set; }

        public int CodeWidth { get; private set; }
    }

    public class FixedModuleSize
    {
        public FixedModuleSize(int moduleSize, QuietZoneModules quietZoneModules)
        {
            ModuleSize = moduleSize;
            QuietZoneModules = quietZoneModules;
        }

        public int ModuleSize { get; private set; }

        public QuietZoneModules QuietZoneModules { get; private set; }

        public DrawingSize GetSize(int matrixWidth)
        {
            return new DrawingSize(ModuleSize, (matrixWidth + 2 * (int)QuietZoneModules) * ModuleSize);
        }
    }

    public class GraphicsRenderer
    {
        private readonly Brush darkBrush;
        private readonly Brush lightBrush;

        public GraphicsRenderer(FixedModuleSize sizeCalculator, Brush darkBrush, Brush lightBrush)
        {
            SizeCalculator = sizeCalculator;
            this.darkBrush = darkBrush;
            this.lightBrush = lightBrush;
        }

        public FixedModuleSize SizeCalculator { get; private set; }

        /// <summary>
        /// Fills the code's square (quiet zone included) at offset with the light brush and each dark
        /// module with the dark brush.
        /// </summary>
        public void Draw(Graphics graphics, BitMatrix matrix, Point offset)
        {
            DrawingSize size = SizeCalculator.GetSize(matrix.Width);
            int module = size.ModuleSize;
            int quiet = (int)SizeCalculator.QuietZoneModules * module;
            graphics.FillRectangle(lightBrush, offset.X, offset.Y, size.CodeWidth, size.CodeWidth);
            for (int y = 0; y < matrix.Width; y++)
                for (int x = 0; x < matrix.Width; x++)
                    if (matrix[x, y])
                        graphics.FillRectangle(darkBrush, offset.X + quiet + x * module, offset.Y + quiet + y * module, module, module);
        }
    }
}
