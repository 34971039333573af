/*
 * Runs one module of the plug-in the way a host would, from the command line. The module class is
 * found by name through reflection and its description is printed. A core is then built from the
 * given configuration version and text. Each PPM file after the first three arguments is read in
 * the module's first input format, processed, and written next to the input as .out.ppm, with its
 * events printed. A file that fails is reported and the run goes on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector.Example
{
    /// <summary>
    /// Does the host's part for one module of the plug-in:
    /// <c>dotnet run --project example -- MODULE VERSION CONFIG FRAME.ppm...</c>
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Exit code 2 means bad usage or an unknown module, 1 means the core could not be built,
        /// and 0 means every file was tried.
        /// </summary>
        internal static async Task<int> Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: MODULE VERSION CONFIG FRAME.ppm...");
                return 2;
            }

            var module = CreateModule(args[0]);
            if (module == null)
            {
                Console.Error.WriteLine($"No module named {args[0]} in the plug-in");
                return 2;
            }

            Console.WriteLine($"{args[0]} {module.ModuleVersion}, configuration versions from {module.MinimumConfigurationVersion}");
            Console.WriteLine($"input formats: {String.Join(", ", module.SupportedInputFrameFormats)}; largest frame: {module.MaxVideoWidthSupported}x{module.MaxVideoHeightSupported}");
            Console.WriteLine($"event types: {String.Join(", ", module.EventTypes.Select(eventType => $"{eventType.Key} {eventType.Value}"))}");

            IMediaProcessorCore core;
            try
            {
                // Version.Parse sits inside the try, so a malformed version argument is reported
                // as no core, just like a refused configuration.
                core = await module.BuildCoreAsync(new MediaProcessorConfiguration(Version.Parse(args[1]), args[2]));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"no core: {ex.GetType().Name}: {ex.Message}");
                return 1;
            }

            // The core is disposed once every file has been tried, including when some file was
            // refused.
            using (core)
            {
                // Frame times start at the current UTC time and step 40 ms per file, which is 25
                // frames a second. The step runs after refused files too, so the spacing stays
                // even.
                var frameTime = DateTime.UtcNow;
                foreach (var path in args.Skip(3))
                {
                    try
                    {
                        // The frame is built in the first format the module lists, so the core
                        // receives a format it declares.
                        var result = await core.ProcessFrameAsync(Ppm.Read(path, module.SupportedInputFrameFormats[0], frameTime));
                        // A result without a video frame is reported instead of being written.
                        if (result.Frame is IVideoFrame output)
                        {
                            Ppm.Write(path + ".out.ppm", output);
                            Console.WriteLine($"{path}: wrote {path}.out.ppm ({output.Width}x{output.Height} {output.FrameFormat})");
                            output.Dispose();
                        }
                        else
                        {
                            Console.WriteLine($"{path}: no output frame");
                        }

                        foreach (var mediaEvent in result.Events)
                        {
                            Console.WriteLine($"  event {mediaEvent.EventType} {mediaEvent.Description} at {mediaEvent.Time:HH:mm:ss.fff}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"{path}: refused: {ex.GetType().Name}: {ex.Message}");
                    }

                    frameTime = frameTime.AddMilliseconds(40);
                }
            }

            return 0;
        }

        /// <summary>
        /// Finds the module class among the plug-in's implementations of <see cref="IMediaProcessorModule"/>, whatever its
        /// visibility, and creates it with a culture.
        /// </summary>
        private static IMediaProcessorModule CreateModule(string name)
        {
            Type[] types;
            try
            {
                types = typeof(PrivacyProtectorModule).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The WPF controls can't be loaded where WPF does not run; the modules can.
                types = ex.Types;
            }

            // Matches on the simple class name, not the namespace, and takes the first match. Null
            // entries, which stand for types that failed to load, are skipped.
            var type = types.FirstOrDefault(candidate => candidate != null && candidate.Name == name && typeof(IMediaProcessorModule).IsAssignableFrom(candidate));
            // The module is created through a constructor that takes a culture, here the invariant
            // one.
            return type == null ? null : (IMediaProcessorModule)Activator.CreateInstance(type, CultureInfo.InvariantCulture);
        }
    }
}
