// Stand-in for the disc and USB recovery-media library (optical recorders, USB drives): the recovery image
// that the library reads. Here it is the folder named by the environment variable RECOVERY_MEDIA_IMAGE, and
// the recovery size is the total size of its files.
using System;
using System.Collections.Generic;
using System.IO;

namespace PELVOVANRecoveryMedia
{
    internal static class RecoveryImage
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("RECOVERY_MEDIA_IMAGE") ?? string.Empty; }
        }

        public static bool GetSize(out ulong size)
        {
            size = 0;
            if (!Directory.Exists(Folder))
            {
                return false;
            }
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                size += (ulong)new FileInfo(file).Length;
            }
            return true;
        }

        /// <summary>
        /// The image's files in ordinal order of their paths: the order in which they fill the discs.
        /// </summary>
        public static string[] GetFiles()
        {
            string[] files = Directory.GetFiles(Folder, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        /// <summary>
        /// count bytes of the image from offset, its files taken one after another, in chunks.
        /// </summary>
        public static IEnumerable<byte[]> Read(ulong offset, ulong count)
        {
            foreach (string file in GetFiles())
            {
                ulong length = (ulong)new FileInfo(file).Length;
                if (offset >= length)
                {
                    offset -= length;
                    continue;
                }
                using (FileStream input = File.OpenRead(file))
                {
                    input.Seek((long)offset, SeekOrigin.Begin);
                    foreach (byte[] chunk in Chunks(input, Math.Min(count, length - offset)))
                    {
                        count -= (ulong)chunk.Length;
                        yield return chunk;
                    }
                }
                offset = 0;
                if (count == 0)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Up to count bytes of input from where it stands, in chunks of at most 1 MB.
        /// </summary>
        public static IEnumerable<byte[]> Chunks(Stream input, ulong count)
        {
            while (count > 0)
            {
                byte[] chunk = new byte[(int)Math.Min(count, 1 << 20)];
                int read = input.Read(chunk, 0, chunk.Length);
                if (read == 0)
                {
                    yield break;
                }
                Array.Resize(ref chunk, read);
                count -= (ulong)read;
                yield return chunk;
            }
        }

        /// <summary>
        /// Whether written holds exactly the expected bytes.
        /// </summary>
        public static bool Same(Stream written, IEnumerable<byte[]> expected)
        {
            foreach (byte[] chunk in expected)
            {
                byte[] read = new byte[chunk.Length];
                int total = 0;
                while (total < read.Length)
                {
                    int n = written.Read(read, total, read.Length - total);
                    if (n == 0)
                    {
                        break;
                    }
                    total += n;
                }
                for (int i = 0; i < chunk.Length; i++)
                {
                    if (total != chunk.Length || read[i] != chunk[i])
                    {
                        return false;
                    }
                }
            }
            return written.ReadByte() == -1;
        }
    }
}
