/*
 * Copies a stream in chunks until Read returns zero; neither stream is rewound, flushed or closed.
 */
using System.IO;

namespace RalsaNexBusiness.Extensions
{
    public static class StreamEx
    {
        public static void CopyStreamTo(this Stream input, Stream output)
        {
            var buffer = new byte[8192]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }  
    }
}
