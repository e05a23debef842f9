// Stand-in for the Chrome4Net library's native messaging port, which no registry
// here serves: only what Startup calls. Read() takes one message of Chrome's
// native messaging protocol from standard input.
using System;
using System.IO;
using System.Text;

namespace Chrome4Net.NativeMessaging
{
    public class Port
    {
        public string Read()
        {
            Stream input = Console.OpenStandardInput();
            byte[] length = ReadBytes(input, 4);
            return Encoding.UTF8.GetString(ReadBytes(input, BitConverter.ToInt32(length, 0)));
        }

        private static byte[] ReadBytes(Stream input, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = input.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return buffer;
        }
    }
}
