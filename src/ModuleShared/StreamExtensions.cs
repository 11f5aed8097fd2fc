using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace ModuleShared
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Write a UTF8-encoded C-style NT (\0 terminated) string
        /// </summary>
        /// <param name="bw">The writer to use</param>
        /// <param name="s">The value to write</param>
        public static void WriteUTF8NT(this BinaryWriter bw, string s)
        {
            // No length prefix is written, so a string with an embedded \0 reads back cut off at
            // that character.
            bw.Write(Encoding.UTF8.GetBytes(s));
            bw.Write((byte)0);
        }

        /// <summary>
        /// Read a UTF8-encoded C-style NT (\0 terminated) string
        /// </summary>
        /// <param name="br">The reader to use</param>
        /// <returns>The resulting value</returns>
        public static string ReadUTF8NT(this BinaryReader br)
        {
            // Reads one byte at a time until a zero byte. If the stream ends first, ReadByte
            // throws EndOfStreamException.
            List<byte> B = new List<byte>();
            byte b;
            do
            {
                b = br.ReadByte();
                if (b != 0)
                    B.Add(b);
            } while (b != 0);

            return Encoding.UTF8.GetString(B.ToArray());
        }

        /// <summary>
        /// Write an enum as its underlying type
        /// </summary>
        /// <param name="bw">The writer to use</param>
        /// <param name="e">The enum value to write</param>
        public static void Write(this BinaryWriter bw, Enum e)
        {
            // The enum is boxed as its underlying integral type, which picks the matching
            // BinaryWriter.Write overload. A byte-backed enum writes 1 byte and an int-backed one
            // writes 4.
            var underlyingType = Enum.GetUnderlyingType(e.GetType());
            var value = Convert.ChangeType(e, underlyingType);

            var MI = bw.GetType().GetMethod("Write", new Type[] { underlyingType });
            if (MI == null)
                throw new ArgumentException("Couldn't find a suitable type to write using.", nameof(e));

            MI.Invoke(bw, new object[] { value });
        }

        /// <summary>
        /// Read the whole stream into a string
        /// </summary>
        /// <param name="source">The stream to read from</param>
        /// <returns>The whole stream as text</returns>
        public static String ReadToEnd(this Stream source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source), "Source stream can not be null");

            // Disposing the StreamReader also disposes the source stream, so the stream can't be
            // used after this call.
            using (StreamReader sw = new StreamReader(source))
                return sw.ReadToEnd();
        }

        /// <summary>
        /// Read the whole stream into a string asynchronously
        /// </summary>
        /// <param name="source">The stream to read from</param>
        /// <returns>A task with a result of the whole stream as text</returns>
        public static async Task<string> ReadToEndAsync(this Stream source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source), "Source stream can not be null");

            using (StreamReader sw = new StreamReader(source))
                return await sw.ReadToEndAsync();
        }

        /// <summary>
        /// Wrap the source stream in a <see cref="BufferedStream"/> and copy it to another stream
        /// </summary>
        /// <param name="source">The stream to read from</param>
        /// <param name="destination">The stream to output to</param>
        /// <param name="bufferSize">The size of the buffer to use for <see cref="Stream.CopyTo(Stream)"/></param>
        /// <param name="bufferScale">The scale of the buffer to use for the buffered input stream</param>
        public static void BufferedCopyTo(this Stream source, Stream destination, int bufferSize = 65536, int bufferScale = 4)
        {
            // With the defaults the input buffer is 65536 * 4 = 262144 bytes. Disposing the
            // BufferedStream also disposes the source.
            using (BufferedStream bs = new BufferedStream(source, bufferSize * bufferScale))
                bs.CopyTo(destination, bufferSize);
        }

        /// <summary>
        /// Copy one stream to another using a double-buffering strategy
        /// </summary>
        /// <remarks>
        /// Because we're already using multiple buffers, this doesn't benefit much from buffering the reads asynchronously.
        /// </remarks>
        /// <param name="source">The stream to read from</param>
        /// <param name="destination">The stream to output to</param>
        /// <param name="bufferSize">The size of the double buffer to use</param>
        public static void CopyToDoubleBuffered(this Stream source, Stream destination, int bufferSize = 65536)
        {
            // Two buffers take turns: while one is written out, the next read fills the other. The
            // first read is synchronous, to prime buffer1.
            var buffer1 = new byte[bufferSize];
            var buffer2 = new byte[bufferSize];

            byte[] currentTake, currentGive;
            int take, give;
            int takePos = 0;
            bool swap = false;

            take = source.Read((currentTake = buffer1), 0, bufferSize);

            give = take;

            do
            {
                currentTake = (swap ? buffer1 : buffer2);
                currentGive = (swap ? buffer2 : buffer1);

                // If the first read returned 0, this writes nothing and the loop ends after one
                // pass.
                Task write = destination.WriteAsync(currentGive, 0, give);

                if (give > 0)
                {
                    Task<int> read = source.ReadAsync(currentTake, 0, bufferSize);

                    // Both tasks must finish before the swap, so a buffer is never refilled while
                    // it is still being written.
                    Task.WaitAll(read, write);

                    // take always holds the count for buffer1 and takePos the count for buffer2.
                    // Whichever buffer was just filled gets its count here.
                    if (swap)
                        take = read.Result;
                    else
                        takePos = read.Result;
                }
                else
                {
                    // A zero-length read means end of stream, so only the pending write remains.
                    Task.WaitAll(write);

                    if (swap)
                        take = 0;
                    else
                        takePos = 0;
                }

                give = (swap ? take : takePos);

                swap = !swap;
            } while (give > 0);
        }
    }
}
