/*
 * Runs a 3x3 Laplacian convolution over a tightly packed BGR or BGRA byte buffer. Detect and
 * Laplacian3x3Filter only forward to ConvolutionFilter with factor 1 and bias 0. ConvolutionFilter
 * writes into the caller's output array and returns that same array. It writes only interior
 * pixels, so the outer one-pixel border of the output keeps whatever it held before the call.
 */
namespace Lantedor.Media.Processor.PrivacyProtector
{
    internal class EdgeDetector
    {
        /// <summary>
        /// The weights sum to zero, so a flat area gives 0 (black) and a pixel that differs from
        /// its neighbours gives a large value. Each read of this property builds a new array.
        /// </summary>
        private static double[,] Laplacian3x3 => new double[,]
        {
            {-1, -1, -1 },
            {-1, 8, -1 },
            {-1, -1, -1 },
        };

        public static byte[] Detect(byte[] input, int width, int height, byte[] output, int bytesPerPixel)
        {
            return Laplacian3x3Filter(input, width, height, output, bytesPerPixel);
        }

        /// <summary>
        /// Processing is done via filtering method using Laplacian 3x3 kernel.
        /// </summary>
        private static byte[] Laplacian3x3Filter(byte[] input, int width, int height, byte[] output, int bytesPerPixel)
        {
            return ConvolutionFilter(input, width, height, output, Laplacian3x3, 1.0, 0, true, bytesPerPixel);
        }

        private static byte[] ConvolutionFilter(byte[] pixelBuffer, int width, int height, byte[] resultBuffer,
            double[,] filterMatrix, double factor = 1, int bias = 0, bool grayscale = true, int bytesPerPixel = 4)
        {
            // Pixels must be 3 or 4 bytes and the output at least as long as the input; otherwise
            // an ArgumentException is thrown before any byte is written.
            if ((bytesPerPixel != 3 && bytesPerPixel != 4) || resultBuffer.Length < pixelBuffer.Length)
            {
                throw new System.ArgumentException();
            }

            double blue = 0.0;
            double green = 0.0;
            double red = 0.0;

            int filterWidth = filterMatrix.GetLength(1);
            int filterHeight = filterMatrix.GetLength(0);

            // For a 3x3 kernel this is 1, so the loops skip one row and column at each edge and
            // every neighbour read stays inside the buffer.
            int filterOffset = (filterWidth - 1) / 2;

            for (int offsetY = filterOffset; offsetY < height - filterOffset; offsetY++)
            {
                for (int offsetX = filterOffset; offsetX < width - filterOffset; offsetX++)
                {
                    blue = 0;
                    green = 0;
                    red = 0;

                    // Rows have no padding: with width 4 and 3 bytes per pixel, pixel (1,1) starts
                    // at 1*12 + 1*3 = 15, and its top-left neighbour is at 15 - 3 - 12 = 0.
                    int byteOffset = offsetY * (width * bytesPerPixel) + offsetX * bytesPerPixel;

                    for (int filterY = -filterOffset; filterY <= filterOffset; filterY++)
                    {
                        for (int filterX = -filterOffset; filterX <= filterOffset; filterX++)
                        {
                            int calcOffset = byteOffset + (filterX * bytesPerPixel) + (filterY * width * bytesPerPixel);

                            // Bytes 0, 1 and 2 are read as blue, green and red; a fourth byte is
                            // never read.
                            blue += pixelBuffer[calcOffset] * filterMatrix[filterY + filterOffset, filterX + filterOffset];
                            green += pixelBuffer[calcOffset + 1] * filterMatrix[filterY + filterOffset, filterX + filterOffset];
                            red += pixelBuffer[calcOffset + 2] * filterMatrix[filterY + filterOffset, filterX + filterOffset];
                        }
                    }

                    blue = factor * blue + bias;
                    green = factor * green + bias;
                    red = factor * red + bias;

                    // Values are clamped before the byte cast so they don't wrap. A centre of 200
                    // among black neighbours gives 1600, which becomes 255, and negative sums
                    // become 0.
                    if (blue > 255)
                    {
                        blue = 255;
                    }
                    else if (blue < 0)
                    {
                        blue = 0;
                    }

                    if (green > 255)
                    {
                        green = 255;
                    }
                    else if (green < 0)
                    {
                        green = 0;
                    }

                    if (red > 255)
                    {
                        red = 255;
                    }
                    else if (red < 0)
                    {
                        red = 0;
                    }

                    resultBuffer[byteOffset] = (byte)(blue);
                    resultBuffer[byteOffset + 1] = (byte)(green);
                    resultBuffer[byteOffset + 2] = (byte)(red);
                    if (bytesPerPixel == 4)
                    {
                        // In BGRA output, alpha is forced to opaque rather than copied from the
                        // input.
                        resultBuffer[byteOffset + 3] = 255;
                    }
                }
            }

            return resultBuffer;
        }
    }
}
