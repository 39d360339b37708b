/*
 * Holds the details of one peer reported through the ADDP connection interface: its name, Guid,
 * IP, peer type, OS type and version, and pairing state. The constructors and the Name setter
 * strip one pair of surrounding double quotes from the name. GetName prefers a name given through
 * SetName over the received one, and Copy carries that override over when one peer is refreshed
 * from another. Two peers are equal when their Guids match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Plugin;
using UIControls;

namespace ADDP
{
    public class ADDPPeer : Peer
    {
        /// <summary>
        /// 初始化设备的信息
        /// </summary>
        public ADDPPeer(string name, string devName, Guid guid, string ip, Plugin.PeerType type, uint osType, double osVersion, Paired paired) : this(name, guid, ip, type, osType, osVersion, paired)
        {
            // The chained constructor has already set every other field, so only the device name
            // is added here.
            _DeviceName = devName;
        }
        public ADDPPeer(string name, Guid guid, string ip, Plugin.PeerType type, uint osType, double osVersion, Paired paired)
        {
            // Quotes are stripped only when the name is longer than two characters: "\"abc\""
            // becomes "abc", while "\"\"" is kept as it is.
            _Name = name;
            //去掉name前后的引号
            if (_Name.StartsWith("\"") && _Name.EndsWith("\"") && _Name.Length > 2)
            {
                _Name = _Name.Substring(1);
                _Name = _Name.Remove(_Name.Length - 1);
            }

            _Guid = guid;
            _Ip = ip;
            _Type = type;
            // The raw number is cast straight to OSType, so a value with no named member is still
            // stored.
            _OSType = (OSType)osType;
            _OSVersion = osVersion;
            _Paired = paired;
        }

        private string _Name;
        public string Name
        {
            set
            {
                _Name = value;
                //去掉name前后的引号
                if (_Name.StartsWith("\"") && _Name.EndsWith("\"") && _Name.Length > 2)
                {
                    _Name = _Name.Substring(1);
                    _Name = _Name.Remove(_Name.Length - 1);
                }
            }

            get { return _Name; }
        }

        private string _DeviceName;

        private Guid _Guid;
        public Guid Guid
        {
            set
            {
                _Guid = value;
            }

            get { return _Guid; }
        }

        private string _Ip;
        public string Ip
        {
            set
            {
                _Ip = value;
            }

            get { return _Ip; }
        }

        private PeerType _Type;
        public Plugin.PeerType Type
        {
            set
            {
                _Type = value;
            }

            get { return _Type; }
        }

        private OSType _OSType;
        public OSType OSType
        {
            set
            {
                _OSType = value;
            }

            get { return _OSType; }
        }

        private double _OSVersion;
        public double OSVersion
        {
            set
            {
                _OSVersion = value;
            }

            get { return _OSVersion; }
        }

        private Paired _Paired;
        public Paired Paired
        {
            set
            {
                _Paired = value;
            }

            get { return _Paired; }
        }

        public string DeviceName
        {
            get { return _DeviceName; }
        }

        #region Peer's function Define
        /// <summary>
        /// An override name set by SetName; while it is null or empty, GetName falls back to the
        /// received name.
        /// </summary>
        private string _HardCodeName;
        public string GetName()
        {
            if (string.IsNullOrEmpty(_HardCodeName))
            {
                return _Name;
            }
            else
            {
                return _HardCodeName;
            }
        }

        public Plugin.PeerManager GetPeerManager()
        {
            // Every peer returns the same shared manager instance.
            return ADDPPeerManager.GetInstance();
        }

        public Paired GetPaired()
        {
            return _Paired;
        }

        public Plugin.ConnectionInterface GetConnectionInterface()
        {
            return Plugin.ConnectionInterface.ConnectionInterface_ADDP;
        }

        public Plugin.PeerType GetPeerType()
        {
            return _Type;
        }

        /// <summary>
        /// Passing null or an empty string clears the override, so GetName returns the received
        /// name again.
        /// </summary>
        public void SetName(string newName)
        {
            _HardCodeName = newName;
        }

        public override bool Equals(object obj)
        {
            try
            {
                // A null argument or an object of another type throws, and the catch turns that
                // into false, so equality depends on the Guid alone.
                ADDPPeer peer = (ADDPPeer)obj;
                return this.Guid.Equals(peer.Guid);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        public void Copy(ADDPPeer source)
        {
            // Fields are written directly, bypassing the setters, because the source name has
            // already had its quotes stripped.
            _Name = source.Name;
            _Guid = source.Guid;
            _Ip = source.Ip;
            _Type = source.Type;
            _OSType = source.OSType;
            _OSVersion = source.OSVersion;
            _Paired = source.Paired;
            _DeviceName = source.DeviceName;

            // The source's GetName differs from its Name only when the source has an override. In
            // that case the override is copied; otherwise this peer keeps whatever override it
            // already had.
            if (_Name != source.GetName())
            {
                _HardCodeName = source.GetName();
            }
        }
    }
}
