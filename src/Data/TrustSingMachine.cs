/*
 * Plain data types that hold deep-link, keep-alive, login and network-map values, each a set of
 * properties with no logic beyond two one-line constructors. Login_Message is the root of a nested
 * graph: it refers to Netmap and Engine, and Netmap in turn holds Selfnode, Hostinfo, Derpmap and
 * arrays of other records, with Hostinfo nesting Service. Every member is read and written freely,
 * and nothing checks for null, so callers must handle unset references.
 */
using System;

namespace QuataLix.Client.Data
{
    /// <summary>
    /// Holds a node key and a public string together; both stay null until assigned.
    /// </summary>
    public class TrustSingMachine
    {
        private string _NodeKey;

        public string NodeKey
        {
            get { return _NodeKey; }
            set { _NodeKey = value; }
        }

        private string _RotationPublic;

        public string RotationPublic
        {
            get { return _RotationPublic; }
            set { _RotationPublic = value; }
        }
    }



    public class TrustUrlClass
    {
        private string _URL;

        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }

        /// <summary>
        /// Stores the given string unchanged, with no check, so null or malformed URLs are
        /// accepted.
        /// </summary>
        public TrustUrlClass(string curl)
        {
            URL = curl;
        }

    }


    /// <summary>
    /// Holds the outcome of a deep-link check as an IsValid flag, an Error text and details; until
    /// set, IsValid is false, Version is 0 and every string is null.
    /// </summary>
    public class Verify_Deeplink_Return
    {
        private bool _IsValid;

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        private string _Error;

        public string Error
        {
            get { return _Error; }
            set { _Error = value; }
        }

        private int _Version;

        public int Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        private string _NodeKey;

        public string NodeKey
        {
            get { return _NodeKey; }
            set { _NodeKey = value; }
        }

        private string _TLPub;

        public string TLPub
        {
            get { return _TLPub; }
            set { _TLPub = value; }
        }

        private string _DeviceName;

        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; }
        }

        private string _OSName;

        public string OSName
        {
            get { return _OSName; }
            set { _OSName = value; }
        }

        private string _EmailAddress;

        public string EmailAddress
        {
            get { return _EmailAddress; }
            set { _EmailAddress = value; }
        }
    }

    /// <summary>
    /// Holds two Int64 counters side by side; both start at 0, and no unit or relation between them
    /// is enforced here.
    /// </summary>
    public class KeepAliveStatus
    {
        private Int64 _LastKeepAliveStatus;

        public Int64 LastKeepAliveStatus
        {
            get { return _LastKeepAliveStatus; }
            set { _LastKeepAliveStatus = value; }
        }

        private Int64 _CurrentKeepAliveStatus;

        public Int64 CurrentKeepAliveStatus
        {
            get { return _CurrentKeepAliveStatus; }
            set { _CurrentKeepAliveStatus = value; }
        }
    }

    public class Verify_Deeplink
    {
        private string _URL;

        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }

        /// <summary>
        /// Same pattern as TrustUrlClass: the URL is stored as passed, without validation.
        /// </summary>
        public Verify_Deeplink(string url)
        {
            URL = url;
        }
    }





    /// <summary>
    /// Several members are typed object, so callers must inspect or cast them at run time, since no
    /// shape is fixed here.
    /// </summary>
    public class Login_Message
    {
        public string Version {get;set;}
        public object ErrMessage { get; set; }
        public object LoginFinished { get; set; }
        public object State { get; set; }
        public Prefs_Config Prefs { get; set; }
        public Netmap NetMap { get; set; }
        public Engine Engine { get; set; }
        public object BrowseToURL { get; set; }
        public object BackendLogID { get; set; }
        public object PingResult { get; set; }
    }


    

    /// <summary>
    /// Byte counts use long so large totals do not overflow an int, while the live counts use int.
    /// </summary>
    public class Engine
    {
        public long RBytes { get; set; }
        public long WBytes { get; set; }
        public int NumLive { get; set; }
        public int LiveDERPs { get; set; }
        public object LivePeers { get; set; }
    }

    
    /// <summary>
    /// Key, expiry and address values are kept as raw strings, and no parsing or validation happens
    /// in this type.
    /// </summary>
    public class Netmap
    {
        public Selfnode SelfNode { get; set; }
        public string NodeKey { get; set; }
        public string PrivateKey { get; set; }
        public string Expiry { get; set; }
        public string Name { get; set; }
        public string[] Addresses { get; set; }
        public int LocalPort { get; set; }
        public string MachineStatus { get; set; }
        public string MachineKey { get; set; }
        public Peer[] Peers { get; set; }
        public DNS DNS { get; set; }
        public Hostinfo Hostinfo { get; set; }
        public Packetfilter[] Packetfilter { get; set; }
        public object[] PacketFilterRules { get; set; }
        public bool CollectServices { get; set; }
        public Derpmap DERPMap { get; set; }
        public object Debug { get; set; }
        public object ControlHealth { get; set; }
        public string User { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// UserProfiles stays a raw JObject, so its entries are reached by key at run time rather
        /// than through typed properties.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject UserProfiles { get; set; }
    }

    /// <summary>
    /// KeyExpiry and Created are plain strings, so any date handling is left to the caller.
    /// </summary>
    public class Selfnode
    {
        public string ID { get; set; }
        public string StableID { get; set; }
        public string Name { get; set; }
        public string User { get; set; }
        public string Key { get; set; }
        public string KeyExpiry { get; set; }
        public string Machine { get; set; }
        public string DiscoKey { get; set; }
        public string[] Addresses { get; set; }
        public string[] AllowedIPs { get; set; }
        public string[] Endpoints { get; set; }
        public Hostinfo Hostinfo { get; set; }
        public string Created { get; set; }
        public bool MachineAuthorized { get; set; }
        public string[] Capabilities { get; set; }
        public string ComputedName { get; set; }
        public string ComputedNameWithHost { get; set; }
    }

    public class Hostinfo
    {
        public string[] RoutableIPs { get; set; }
        public string FrontendLogID { get; set; }
        public string OS { get; set; }
        public string Hostname { get; set; }
        /// <summary>
        /// Services is an array that stays null when it is not assigned.
        /// </summary>
        public Service[] Services { get; set; }
    }

    public class Service
    {
        public string Proto { get; set; }
        public int Port { get; set; }
        public string Description { get; set; }
    }

    
    public class DNS
    {
        /// <summary>
        /// Carries only one loosely typed member, typed object.
        /// </summary>
        public object ExitNodeFilteredSet { get; set; }
    }

    public class Derpmap
    {
        public Regions Regions { get; set; }
    }

    /// <summary>
    /// Has no members, so Json.NET, which ignores unknown members by default, drops any region data
    /// deserialized into it.
    /// </summary>
    public class Regions
    {
    }


    /// <summary>
    /// Port fields default to 0 and flags to false when unset.
    /// </summary>
    public class Node
    {
        public string Name { get; set; }
        public int RegionID { get; set; }
        public string HostName { get; set; }
        public string IPv4 { get; set; }
        public string IPv6 { get; set; }
        public string CertName { get; set; }
        public int STUNPort { get; set; }
        public bool STUNOnly { get; set; }
        public int ICEPort { get; set; }
        public bool InsecureForTests { get; set; }
        public string STUNTestIP { get; set; }
    }


}
