using System.IO;
using Plugin;

namespace USBDrive
{
    /// <summary>
    /// A drive that USBDrivePeerManager found: its root ("E:\") and kind, shown as "Label (E:\)".
    /// </summary>
    public class USBDrivePeer : Peer
    {
        private readonly USBDrivePeerManager _PeerManager;
        private string _Name = "";
        public string Drive = "";
        public DriveType Type = DriveType.Removable;

        public USBDrivePeer(USBDrivePeerManager peerManager)
        {
            _PeerManager = peerManager;
        }

        public ConnectionInterface GetConnectionInterface()
        {
            return Type == DriveType.Network ? ConnectionInterface.NETWORKDRIVE : ConnectionInterface.USBDISK;
        }

        public Paired GetPaired()
        {
            return Paired.NO;
        }

        public string GetName()
        {
            return _Name;
        }

        public void SetName(string name)
        {
            _Name = name;
        }

        public PeerManager GetPeerManager()
        {
            return _PeerManager;
        }

        public PeerType GetPeerType()
        {
            return Type == DriveType.Network ? PeerType.NETWORKDRIVE : PeerType.DISK;
        }

        public override string ToString()
        {
            return _Name + ", " + Drive + ", " + Type;
        }
    }
}
