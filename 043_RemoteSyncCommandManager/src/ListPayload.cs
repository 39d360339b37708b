using System.Collections.Generic;
using System.IO;
using System.Text;
using QUARARO;

namespace RemoteSyncCommandManager
{
    /// <summary>
    /// How the conflict and skipped-item lists travel with their commands: the request line is
    /// followed by a block of the list's XML, and a conflict reply brings the resolutions back as
    /// a block before its status line.
    /// </summary>
    internal static class ListPayload
    {
        public static byte[] Request(string strRequest, object objData)
        {
            return Encoding.UTF8.GetBytes(strRequest + "\r\n" + TcpServer.Block(TcpServer.ToXml(objData)) + "OK\r\n");
        }

        /// <summary>The reply's status line; a block of resolutions (which ends with the OK line) replaces objData.</summary>
        public static byte[] Reply(byte[] reply, ref object objData)
        {
            if (reply == null || reply.Length == 0 || reply[0] < '0' || reply[0] > '9')
            {
                return reply;
            }
            using (MemoryStream stream = new MemoryStream(reply))
            {
                objData = TcpServer.FromXml<List<ConflictResolutionSave>>(TcpServer.ReadBlock(stream));
                return Encoding.UTF8.GetBytes("OK\r\n");
            }
        }
    }
}
