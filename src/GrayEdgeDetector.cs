/*
 * Turns a packed 3-byte-per-pixel image into an edge map. Detect averages each pixel's three bytes
 * into a reusable grayscale buffer, convolves that with a 3x3 Laplacian kernel and writes the
 * clamped response into the chosen channels of the output. The constructor's four flags decide
 * which output channels carry the edge value and whether the result is inverted. They are fixed
 * for the life of the instance, while the grayscale buffer persists between calls and is only
 * reallocated when the pixel count changes.
 */
using System;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    internal class GrayEdgeDetector
    {
        private readonly bool m_r;
        private readonly bool m_g;
        private readonly bool m_b;
        /// <summary>
        /// When set, flat areas come out as 255 and strong edges as 0, and disabled channels are
        /// filled with 255 instead of 0.
        /// </summary>
        private readonly bool m_reverse;

        #region kernels
        private byte[] m_internalGrayBuffer = new byte[0];
        /// <summary>
        /// The weights sum to zero, so a uniform region gives 0, while a pixel of 200 surrounded by
        /// eight pixels of 100 gives 8*200-8*100 = 800. A new array is built on each access.
        /// </summary>
        private static double[,] Laplacian3x3 { get { return new double[,] { {-1, -1, -1}, { -1, 8, -1 }, { -1, -1, -1 } }; } }
        #endregion

        public GrayEdgeDetector(bool r, bool g, bool b, bool reverse)
        {
            m_r = r;
            m_g = g;
            m_b = b;
            m_reverse = reverse;
        }

        public void Detect(byte[] input, int width, int height, byte[] output)
        {
            Laplacian3x3Filter(input, width, height, output);
        }

        //  Laplacian3x3. Edge detection
        private void Laplacian3x3Filter(byte[] input, int width, int height, byte[] output)
        {
            ConvolutionFilter(input, width, height, output, Laplacian3x3, 1.0);
        }

        private void ConvolutionFilter(byte[] inputBuffer, int width, int height,
            byte[] resultBuffer, double[,] filterMatrix,
            double factor = 1f, int bias = 0, bool grayscale = true)
        {
            if (resultBuffer.Length < inputBuffer.Length)
            {
                // The result buffer is too small for the conversion
                throw new ArgumentException();
            }

            // convert input buffer to grayscale
            if (m_internalGrayBuffer.Length != (width*height))
            {
                m_internalGrayBuffer = new byte[width*height];
            }
            // Reads width*height pixels of three bytes with no row padding. The average of three
            // bytes is at most 255, so the cast cannot overflow.
            for (int i = 0; i < inputBuffer.Length; i += 3)
            {
                byte gray = (byte)((inputBuffer[i + 0] + inputBuffer[i + 1] + inputBuffer[i + 2]) / 3);
                m_internalGrayBuffer[i/3] = gray;
            }
            
            // Get params
            int filterWidth = filterMatrix.GetLength(1);
            int filterHeight = filterMatrix.GetLength(0);
            // For the 3x3 kernel this is 1, so the loops skip a one-pixel frame around the image
            // and those output bytes are left as they were.
            int filterOffset = (filterWidth - 1) / 2;

            // Convolution
            for (int offSetY = filterOffset; offSetY < height - filterOffset; offSetY++)
            {
                for (int offSetX = filterOffset; offSetX < width - filterOffset; offSetX++)
                {
                    double result = 0;

                    int byteOffset = offSetY * width   + offSetX;

                    // multiply every value of the filter with corresponding image pixel
                    for (int filterY = -filterOffset; filterY <= filterOffset; filterY++)
                    {
                        for (int filterX = -filterOffset; filterX <= filterOffset; filterX++)
                        {
                            int calcOffset = byteOffset + filterX +
                                (filterY * width);

                            result += m_internalGrayBuffer[calcOffset] * filterMatrix[filterY + filterOffset, filterX + filterOffset];
                        }
                    }

                    byte colorVal;
                    byte alpha = 0;
                    if (m_reverse) // reverse edges color
                    {
                        alpha = 255;
                        // The clamps test the raw sum: in reverse mode a sum of 40 gives 215, a
                        // sum above 255 gives 0 and a negative one gives 255.
                        colorVal = (byte)(255 - (factor * result + bias));
                        if (result > 255) { colorVal = 0; }
                        else if (result < 0) { colorVal = 255; }
                    }
                    else
                    {
                        colorVal = (byte)(factor * result + bias);
                        if (result > 255) { colorVal = 255; }
                        else if (result < 0) { colorVal = 0; }
                    }

                    // Output uses three bytes per pixel at the same pixel index as the grayscale
                    // buffer.
                    resultBuffer[(offSetY * width + offSetX) * 3] = m_r ? colorVal : alpha;
                    resultBuffer[(offSetY * width + offSetX) * 3 + 1] = m_g ? colorVal : alpha;
                    resultBuffer[(offSetY * width + offSetX) * 3 + 2] = m_b ? colorVal : alpha;
                }
            }
        }


    }
}
