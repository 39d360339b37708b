/*
 * Wraps the client end of a Windows named pipe opened through the Win32 CreateFile call. Connect
 * must run first and sets Connected only when the handle is valid. SendMessage then writes an
 * ASCII message and waits for one reply. Read loops over incoming data and raises MessageReceived
 * for each chunk. Both methods share one FileStream, created over the handle on first use.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Text;

namespace ActiveSync
{
    class NamedClientPipe
    {
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const UInt32 OPEN_EXISTING = 0x3;
        /// <summary>
        /// The handle is opened for overlapped I/O, which is why the FileStream is created with
        /// isAsync set to true. This value equals GENERIC_WRITE but is passed in the flags
        /// argument, not the access argument.
        /// </summary>
        public const UInt32 FILE_FLAG_OVERLAPPED = 0x40000000;
        public const int BUFFER_SIZE = 4096;

        // Delegate for passing received message back to caller
        public delegate void MessageReceivedHandler(String message);
        public event MessageReceivedHandler MessageReceived;
        
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(
           String pipeName,
           UInt32 dwDesiredAccess,
           UInt32 dwShareMode,
           IntPtr lpSecurityAttributes,
           UInt32 dwCreationDisposition,
           UInt32 dwFlagsAndAttributes,
           IntPtr hTemplate);

        private String pipeName;
        private FileStream stream;
        private Microsoft.Win32.SafeHandles.SafeFileHandle handle;
        private Thread readThread;
        private bool connected = false;

        public bool Connected
        {
            get { return connected; }
        }

        public String PipeName
        {
            set {pipeName = value;}
            get { return pipeName;}
        }

        public void Connect()
        {
            // Opens an existing pipe for reading and writing with no sharing; it fails when no
            // server has created the pipe.
            handle = CreateFile(pipeName,
                                GENERIC_READ | GENERIC_WRITE,
                                0,
                                IntPtr.Zero,
                                OPEN_EXISTING,
                                FILE_FLAG_OVERLAPPED,
                                IntPtr.Zero);
            
            if (handle.IsInvalid) return;

            connected = true;
     
        }

        public void Read()
        {
            // Runs until the server closes the pipe, giving a 0-byte read, or a read throws. It
            // then closes the stream and handle, so the pipe cannot be used after Read returns.
            if (stream == null) stream = new FileStream(handle, FileAccess.ReadWrite, BUFFER_SIZE, true);

            byte[] readBuffer = new byte[BUFFER_SIZE];
            ASCIIEncoding encoding = new ASCIIEncoding();
            while (true)
	        {
                int readBytes = 0;
                try
                {
                    readBytes = stream.Read(readBuffer, 0, BUFFER_SIZE);

                }catch(Exception)
                {
                    break;
                }
    
                if (readBytes == 0) { break; }
                
                if (MessageReceived != null)
                {
                    // Each chunk is decoded as ASCII on its own, so a message longer than 4096
                    // bytes, or one the pipe splits, arrives in several events.
                    MessageReceived(encoding.GetString(readBuffer, 0, readBytes));
                }
            }

            stream.Close();
            handle.Close();
        }

        public void SendMessage(string message)
        {
            // The first call wraps a FileStream around the handle; later calls reuse it.
            if (stream == null) stream = new FileStream(handle, FileAccess.ReadWrite, BUFFER_SIZE, true);
            ASCIIEncoding encoding = new ASCIIEncoding();
            Byte[] sendBuffer = encoding.GetBytes(message);

            stream.Write(sendBuffer, 0, sendBuffer.Length);
            stream.Flush();

            Byte[] buf = new byte[NamedClientPipe.BUFFER_SIZE];    // 4096
            try
            {
                // The reply is read into buf and then dropped; its content is not checked.
                stream.Read(buf, 0, NamedClientPipe.BUFFER_SIZE);  // Block here wait for Server to return
            }
            catch
            {
                Console.WriteLine("Read stream error");
            }
        }

    }
}
