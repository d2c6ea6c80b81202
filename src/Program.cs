/*
 * Accepts one TCP connection on port 4299, buffers everything the client sends in memory until it
 * disconnects, then appends the payload to a fixed file.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace WiiLoadClient {
    class Program {
        static void Main(string[] args) {
            byte[] bytes = new byte[1024];

            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 4299);

            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(localEP);
            listener.Listen(10);
            Console.WriteLine("Waiting for a client...");
            // Blocks until a client connects; no further connections are accepted.
            Socket handler = listener.Accept();
            IPEndPoint remoteIpEndPoint = handler.RemoteEndPoint as IPEndPoint;
            Console.WriteLine("Connected with {0} at port {1}", remoteIpEndPoint.Address, remoteIpEndPoint.Port);
            string welcome = "Welcome to my test server";
            bytes = Encoding.ASCII.GetBytes(welcome);

            MemoryStream ms = new MemoryStream();
            while (true) {
                bytes = new byte[1024];
                int bytesRec = handler.Receive(bytes);
                // Zero bytes means the peer closed its side, ending the transfer.
                if (bytesRec == 0)
                    break;
                // Each received chunk is written after the previous one, so the stream holds the
                // bytes in arrival order.
                ms.Write(bytes, 0, bytesRec);
                Console.WriteLine(string.Format("Read up to {0}", ms.Length));
            }
            Console.WriteLine("Disconnected from {0}", remoteIpEndPoint.Address);
            handler.Close();
            listener.Close();

            FileStream fs = new FileStream("c:\\datareceived.bin", FileMode.Append);
            // GetBuffer's array can be longer than the data, so ms.Length bounds the write; Append
            // keeps earlier file contents.
            fs.Write(ms.GetBuffer(), 0, Convert.ToInt32(ms.Length));
            fs.Close();
            ms.Close();
        }
    }
}
