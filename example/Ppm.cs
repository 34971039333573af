/*
 * Converts between binary PPM files and the host's video frames. Read walks the file's header with
 * one shared read position. It then copies each three-byte RGB sample into a packed buffer of the
 * requested format and wraps that buffer in a HostVideoFrame with one plane. Write emits a P6
 * header and rebuilds RGB rows from any frame's plane offset and stride. Both directions use
 * BytesPerPixel and CopyPixel, so a format is laid out the same way whether it is read or written.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;
using Lantedor.Sentinel.Common.Config.Enumerations;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector.Example
{
    /// <summary>
    /// Reads binary PPM (P6) files as the host's video frames, and writes frames as PPM files.
    /// </summary>
    internal static class Ppm
    {
        /// <summary>
        /// Reads a binary PPM file with 255 levels as a frame in the given format.
        /// </summary>
        public static IVideoFrame Read(string path, VideoFrameFormat format, DateTime frameTime)
        {
            var data = File.ReadAllBytes(path);
            var position = 0;

            // Returns the next header token and leaves position on the whitespace byte after it,
            // so successive calls read the magic, width, height and maximum value in that order. A
            // '#' moves position to the end of its line, and the newline there is then skipped as
            // whitespace.
            string NextToken()
            {
                while (Char.IsWhiteSpace((char)data[position]) || data[position] == '#')
                {
                    position = data[position] == '#' ? Array.IndexOf(data, (byte)'\n', position) : position + 1;
                }

                var start = position;
                while (!Char.IsWhiteSpace((char)data[position]))
                {
                    position++;
                }

                return Encoding.ASCII.GetString(data, start, position - start);
            }

            if (NextToken() != "P6")
            {
                throw new InvalidDataException($"{path} is not a binary PPM (P6) file");
            }

            var width = Int32.Parse(NextToken(), CultureInfo.InvariantCulture);
            var height = Int32.Parse(NextToken(), CultureInfo.InvariantCulture);
            // Only a maximum value of 255 is accepted, which makes each colour sample exactly one
            // byte.
            if (NextToken() != "255")
            {
                throw new InvalidDataException($"{path} does not have 255 levels");
            }

            // Skips the single whitespace byte that ends the header. The samples start right after
            // it, and skipping more could swallow a sample whose value happens to be a whitespace
            // byte.
            position++;
            var bytesPerPixel = BytesPerPixel(format);
            // Example: a 2x1 frame in BGR32 takes 2*1*4 = 8 bytes and gets a stride of 8. In a
            // three-byte format the same frame takes 6 bytes.
            var pixels = new byte[width * height * bytesPerPixel];
            for (var pixel = 0; pixel < width * height; pixel++)
            {
                // The file stores RGB, so the bytes are swapped for every format except Rgb24.
                CopyPixel(data, position + pixel * 3, pixels, pixel * bytesPerPixel, format != VideoFrameFormat.Rgb24);
                if (bytesPerPixel == 4)
                {
                    // The fourth byte of each BGR32 pixel has no source in the file and is set to
                    // 255.
                    pixels[pixel * 4 + 3] = 255;
                }
            }

            return new HostVideoFrame(format, frameTime, width, height, width * bytesPerPixel, pixels);
        }

        /// <summary>
        /// Writes a frame as a binary PPM file, reading it by its width, height, stride and format.
        /// </summary>
        public static void Write(string path, IVideoFrame frame)
        {
            var bytesPerPixel = BytesPerPixel(frame.FrameFormat);
            using (var file = File.Create(path))
            {
                var header = Encoding.ASCII.GetBytes($"P6\n{frame.Width} {frame.Height}\n255\n");
                file.Write(header, 0, header.Length);
                // One RGB row buffer is reused for every line, so the file gets exactly Width*3
                // bytes a row whatever the frame's stride.
                var row = new byte[frame.Width * 3];
                for (var y = 0; y < frame.Height; y++)
                {
                    for (var x = 0; x < frame.Width; x++)
                    {
                        // Example: with a stride of 8 in BGR32, the pixel at x=1, y=1 starts 8 + 4
                        // = 12 bytes past the plane offset. Its fourth byte is not copied, and any
                        // padding at the end of a row is never read.
                        CopyPixel(frame.Buffer, frame.PlaneOffset[0] + y * frame.Stride[0] + x * bytesPerPixel, row, x * 3, frame.FrameFormat != VideoFrameFormat.Rgb24);
                    }

                    file.Write(row, 0, row.Length);
                }
            }
        }

        private static int BytesPerPixel(VideoFrameFormat format)
        {
            // BGR32 is the only format taken as four bytes a pixel; any other format is handled as
            // three.
            return format == VideoFrameFormat.BGR32 ? 4 : 3;
        }

        // Copies the three colour bytes of a pixel; swapping turns RGB into BGR and BGR into RGB.
        private static void CopyPixel(byte[] from, int fromOffset, byte[] to, int toOffset, bool swap)
        {
            to[toOffset] = from[fromOffset + (swap ? 2 : 0)];
            to[toOffset + 1] = from[fromOffset + 1];
            to[toOffset + 2] = from[fromOffset + (swap ? 0 : 2)];
        }

        /// <summary>
        /// The host's video frame: packed pixels in one plane.
        /// </summary>
        private sealed class HostVideoFrame : IVideoFrame
        {
            /// <summary>
            /// The stride is the row length in bytes, and PlaneOffset is 0, so the packed buffer
            /// starts at the first pixel.
            /// </summary>
            public HostVideoFrame(VideoFrameFormat frameFormat, DateTime frameTime, int width, int height, int stride, byte[] buffer)
            {
                FrameFormat = frameFormat;
                FrameTime = frameTime;
                Width = width;
                Height = height;
                Stride = new[] { stride };
                Buffer = buffer;
            }

            public Guid MediaType => StreamingType.Video;

            public DateTime FrameTime { get; }

            public VideoFrameFormat FrameFormat { get; }

            public int Width { get; }

            public int Height { get; }

            public byte[] Buffer { get; }

            public int[] Stride { get; }

            public int[] PlaneOffset { get; } = { 0 };

            /// <summary>
            /// There is nothing to release, because the frame holds only a managed array.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
