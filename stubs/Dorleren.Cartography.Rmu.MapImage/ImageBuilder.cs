// Stand-in for Dorleren.Cartography.Rmu.MapImage.ImageBuilder, the outside map image builder
// (served by no registry; the real image format is not known here). It builds a simple
// container instead: a fixed header (magic "DCMI", volume label, part number, version, file
// count), then per file its name, length and bytes. Only the members the service calls exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dorleren.Cartography.Rmu.MapImage
{
    public static class ImageBuilder
    {
        const int TextFieldBytes = 64;
        static readonly byte[] Magic = Encoding.ASCII.GetBytes("DCMI");
        // Offsets within the header: magic, label, part number, version, file count.
        const int LabelOffset = 4;
        const int PartNumberOffset = LabelOffset + TextFieldBytes;
        const int VersionOffset = PartNumberOffset + TextFieldBytes;
        const int FileCountOffset = VersionOffset + 4;
        const int HeaderBytes = FileCountOffset + 4;

        static volatile bool s_cancelRequested;

        /// <summary>
        /// Writes an empty image (header only) at imagePath, replacing any file there.
        /// </summary>
        public static void CreateImage(string imagePath)
        {
            s_cancelRequested = false;
            using (var stream = new FileStream(imagePath, FileMode.Create, FileAccess.Write))
            {
                var header = new byte[HeaderBytes];
                Buffer.BlockCopy(Magic, 0, header, 0, Magic.Length);
                stream.Write(header, 0, header.Length);
            }
        }

        /// <summary>
        /// Appends each file (name, length, bytes) to the image. After CancelLastImage it stops
        /// between blocks and returns, leaving a partial image.
        /// </summary>
        public static void AddFileListToImage(string imagePath, List<string> files)
        {
            using (var image = OpenImage(imagePath))
            {
                var writer = new BinaryWriter(image, Encoding.UTF8);
                var buffer = new byte[81920];

                foreach (string file in files)
                {
                    if (s_cancelRequested)
                        return;

                    using (var input = File.OpenRead(file))
                    {
                        image.Seek(0, SeekOrigin.End);
                        writer.Write(Path.GetFileName(file));
                        writer.Write(input.Length);

                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            if (s_cancelRequested)
                                return;
                            writer.Write(buffer, 0, read);
                        }
                    }

                    image.Seek(FileCountOffset, SeekOrigin.Begin);
                    var reader = new BinaryReader(image);
                    int count = reader.ReadInt32();
                    image.Seek(FileCountOffset, SeekOrigin.Begin);
                    writer.Write(count + 1);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Writes the volume label, part number and version into the image header.
        /// </summary>
        public static void SetImageAttributes(string imagePath, string volumeLabel, string partNumber, float version)
        {
            using (var image = OpenImage(imagePath))
            {
                var writer = new BinaryWriter(image, Encoding.UTF8);
                image.Seek(LabelOffset, SeekOrigin.Begin);
                writer.Write(ToField(volumeLabel, "volumeLabel"));
                writer.Write(ToField(partNumber, "partNumber"));
                writer.Write(version);
                writer.Flush();
            }
        }

        /// <summary>
        /// Asks the image being built to stop at its next block.
        /// </summary>
        public static void CancelLastImage()
        {
            s_cancelRequested = true;
        }

        /// <summary>
        /// Undoes adding the file list: this container holds only that list, so the image goes.
        /// The source files are left alone.
        /// </summary>
        public static void DeleteFileList(string imagePath, List<string> files)
        {
            if (File.Exists(imagePath))
                File.Delete(imagePath);
        }

        static FileStream OpenImage(string imagePath)
        {
            var image = new FileStream(imagePath, FileMode.Open, FileAccess.ReadWrite);
            var magic = new byte[Magic.Length];
            if (image.Read(magic, 0, magic.Length) != magic.Length || Encoding.ASCII.GetString(magic) != "DCMI")
            {
                image.Dispose();
                throw new InvalidDataException("Not a map image: " + imagePath);
            }
            return image;
        }

        static byte[] ToField(string text, string name)
        {
            var field = new byte[TextFieldBytes];
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            if (bytes.Length > TextFieldBytes)
                throw new ArgumentException(string.Format("Longer than {0} bytes.", TextFieldBytes), name);
            Buffer.BlockCopy(bytes, 0, field, 0, bytes.Length);
            return field;
        }
    }
}
