/*
 * Plain mutable data holders for peer records, packet-filter rules and login preferences; each
 * class only stores values in private backing fields behind get/set properties, with no
 * validation, conversion or derived logic. Types nest by reference: Packetfilter holds Dst and
 * Caps arrays, Dst and DstPorts each hold a Ports, and Login_Config reaches New and its Config
 * through SetPrefs. Every reference-typed member starts null and every bool or int starts false or
 * 0 until something assigns it, so readers must null-check each level before descending. Members
 * typed object accept any value, so their runtime type depends entirely on what the filler
 * assigned.
 */
using Newtonsoft.Json.Linq;

namespace QuataLix.Client.Data
{
    /// <summary>
    /// Holds one peer's fields exactly as assigned; nothing here computes ComputedName or
    /// ComputedNameWithHost, updates Online, or relates Key to KeyExpiry, so each value is whatever
    /// the caller last set.
    /// </summary>
    public class Peer
    {
        private string _ID;
        private string _StableID;
        private string _Name;
        private string _User;
        private string _Key;
        /// <summary>
        /// KeyExpiry, Created and LastSeen are kept as strings rather than dates, so any comparison
        /// or age check needs parsing by the caller, and a null or unparseable value reaches that
        /// parser unchanged.
        /// </summary>
        private string _KeyExpiry;
        private string _Machine;
        private string _DiscoKey;
        /// <summary>
        /// The array setters store the given reference, not a copy, so later edits to the caller's
        /// array are visible through the property, and an empty array and null remain distinct
        /// states.
        /// </summary>
        private string[] _Addresses;
        private string[] _Tags;
        private string[] _AllowedIPs;
        private string[] _Endpoints;
        private string _DERP;
        private Hostinfo _Hostinfo;
        private string _Created;
        private string _LastSeen;
        private bool _Online;
        private string _ComputedName;
        private string _ComputedNameWithHost;

        public string ID { get { return _ID; } set { _ID = value; } }
        public string StableID { get { return _StableID; } set { _StableID = value; } }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string User { get { return _User; } set { _User = value; } }
        public string Key { get { return _Key; } set { _Key = value; } }
        public string KeyExpiry { get { return _KeyExpiry; } set { _KeyExpiry = value; } }
        public string Machine { get { return _Machine; } set { _Machine = value; } }
        public string DiscoKey { get { return _DiscoKey; } set { _DiscoKey = value; } }
        public string[] Addresses { get { return _Addresses; } set { _Addresses = value; } }
        public string[] Tags { get { return _Tags; } set { _Tags = value; } }
        public string[] AllowedIPs { get { return _AllowedIPs; } set { _AllowedIPs = value; } }
        public string[] Endpoints { get { return _Endpoints; } set { _Endpoints = value; } }
        public string DERP { get { return _DERP; } set { _DERP = value; } }
        public Hostinfo Hostinfo { get { return _Hostinfo; } set { _Hostinfo = value; } }
        public string Created { get { return _Created; } set { _Created = value; } }
        public string LastSeen { get { return _LastSeen; } set { _LastSeen = value; } }
        public bool Online { get { return _Online; } set { _Online = value; } }
        public string ComputedName { get { return _ComputedName; } set { _ComputedName = value; } }
        public string ComputedNameWithHost { get { return _ComputedNameWithHost; } set { _ComputedNameWithHost = value; } }
    }

    /// <summary>
    /// Groups destination entries, source strings and capability entries; the property named Caps
    /// has the array type Caps[], which C# allows because the class and the property name are
    /// resolved by context.
    /// </summary>
    public class Packetfilter
    {
        /// <summary>
        /// IPProto is typed object, so it may hold a number, a string or, if filled by Json.NET
        /// with no concrete target type, a JToken such as a JArray; code reading it has to test the
        /// runtime type before casting.
        /// </summary>
        private object _IPProto;
        private Dst[] _Dsts;
        private string[] _Srcs;
        private Caps[] _Caps;

        public object IPProto { get { return _IPProto; } set { _IPProto = value; } }
        public Dst[] Dsts { get { return _Dsts; } set { _Dsts = value; } }
        public string[] Srcs { get { return _Srcs; } set { _Srcs = value; } }
        public Caps[] Caps { get { return _Caps; } set { _Caps = value; } }
    }

    /// <summary>
    /// Values is a single string, whereas CapGrant.Caps is a string array, so the two capability
    /// shapes are not interchangeable without conversion.
    /// </summary>
    public class Caps
    {
        private string _Dst;
        private string _Cap;
        private string _Values;

        public string Dst { get { return _Dst; } set { _Dst = value; } }
        public string Cap { get { return _Cap; } set { _Cap = value; } }
        public string Values { get { return _Values; } set { _Values = value; } }
    }


    public class PacketFilterRules
    {
        private string[] _SrcIPs;
        /// <summary>
        /// DstPorts here is one object, not an array, so a rule carries a single destination entry,
        /// while SrcIPs and CapGrant are arrays.
        /// </summary>
        private DstPorts _DstPorts;
        private CapGrant[] _CapGrant;

        public string[] SrcIPs { get { return _SrcIPs; } set { _SrcIPs = value; } }
        public DstPorts DstPorts { get { return _DstPorts; } set { _DstPorts = value; } }
        public CapGrant[] CapGrant { get { return _CapGrant; } set { _CapGrant = value; } }
    }

    public class CapGrant
    {
        private string[] _Dsts;
        private string[] _Caps;

        public string[] Dsts { get { return _Dsts; } set { _Dsts = value; } }
        public string[] Caps { get { return _Caps; } set { _Caps = value; } }
    }

    public class DstPorts
    {
        private string _IP;
        /// <summary>
        /// Bits is an int that defaults to 0, so an unset DstPorts reads as an IP with Bits 0
        /// rather than signalling absence; Ports, by contrast, is null until assigned.
        /// </summary>
        private int _Bits;
        private Ports _Ports;

        public string IP { get { return _IP; } set { _IP = value; } }
        public int Bits { get { return _Bits; } set { _Bits = value; } }
        public Ports Ports { get { return _Ports; } set { _Ports = value; } }
    }

    public class Dst
    {
        private string _Net;
        private Ports _Ports;

        public string Net { get { return _Net; } set { _Net = value; } }
        public Ports Ports { get { return _Ports; } set { _Ports = value; } }
    }

    public class Ports
    {
        /// <summary>
        /// The setters store any int unchanged; nothing enforces First ≤ Last or a 0 to 65535
        /// bound, and an unset Ports reads as First 0, Last 0.
        /// </summary>
        private int _First;
        private int _Last;

        public int First { get { return _First; } set { _First = value; } }
        public int Last { get { return _Last; } set { _Last = value; } }
    }

    /// <summary>
    /// The object-typed members can carry any payload, so each is null when absent and must be
    /// type-tested when present; Version and AllowVersionSkew are the only scalar members with a
    /// fixed type.
    /// </summary>
    public class Login_Config
    {
        private string _Version;
        private bool _AllowVersionSkew;
        private object _Quit;
        private object _Start;
        private object _StartLoginInteractive;
        private object _Login;
        private object _Logout;
        private object _RequestEngineStatus;
        private object _RequestStatus;
        private object _FakeExpireAfter;
        /// <summary>
        /// SetPrefs is a public field, not a property; Json.NET with default settings serializes
        /// public fields as well, but reflection code that enumerates only properties will not see
        /// it.
        /// </summary>
        public SetPrefs SetPrefs;
        private object _Ping;

        public string Version { get { return _Version; } set { _Version = value; } }
        public bool AllowVersionSkew { get { return _AllowVersionSkew; } set { _AllowVersionSkew = value; } }
        public object Quit { get { return _Quit; } set { _Quit = value; } }
        public object Start { get { return _Start; } set { _Start = value; } }
        public object StartLoginInteractive { get { return _StartLoginInteractive; } set { _StartLoginInteractive = value; } }
        public object Login { get { return _Login; } set { _Login = value; } }
        public object Logout { get { return _Logout; } set { _Logout = value; } }
        public object RequestEngineStatus { get { return _RequestEngineStatus; } set { _RequestEngineStatus = value; } }
        public object RequestStatus { get { return _RequestStatus; } set { _RequestStatus = value; } }
        public object FakeExpireAfter { get { return _FakeExpireAfter; } set { _FakeExpireAfter = value; } }
        public object Ping { get { return _Ping; } set { _Ping = value; } }
    }

    /// <summary>
    /// Preferences are reached through Login_Config.SetPrefs.New, and either link may be null: a
    /// Login_Config whose SetPrefs was never set yields null before New is read, so such chains
    /// need a null check or ?. at each step.
    /// </summary>
    public class SetPrefs
    {
        private New _New;

        public New New { get { return _New; } set { _New = value; } }
    }

    /// <summary>
    /// Every bool here defaults to false and NetfilterMode to 0, so a freshly constructed New
    /// cannot tell an explicit false from a value never set; ControlURL, ExitNodeID, ExitNodeIP and
    /// Hostname default to null.
    /// </summary>
    public class New
    {
        private string _ControlURL;
        private bool _RouteAll;
        private bool _AllowSingleHosts;
        private string _ExitNodeID;
        private string _ExitNodeIP;
        private bool _ExitNodeAllowLANAccess;
        private bool _CorpDNS;
        private bool _WantRunning;
        private bool _LoggedOut;
        private bool _RunSSH;
        private bool _ShieldsUp;
        /// <summary>
        /// AdvertiseTags is a single object while AdvertiseRoutes is object[], so the two accept
        /// differently shaped values, and the element types are decided by whatever fills them.
        /// </summary>
        private object _AdvertiseTags;
        private string _Hostname;
        private bool _NotepadURLs;
        private bool _ForceDaemon;
        private object[] _AdvertiseRoutes;
        private bool _NoSNAT;
        private int _NetfilterMode;
        private Config _Config;

        public string ControlURL { get { return _ControlURL; } set { _ControlURL = value; } }
        public bool RouteAll { get { return _RouteAll; } set { _RouteAll = value; } }
        public bool AllowSingleHosts { get { return _AllowSingleHosts; } set { _AllowSingleHosts = value; } }
        public string ExitNodeID { get { return _ExitNodeID; } set { _ExitNodeID = value; } }
        public string ExitNodeIP { get { return _ExitNodeIP; } set { _ExitNodeIP = value; } }
        public bool ExitNodeAllowLANAccess { get { return _ExitNodeAllowLANAccess; } set { _ExitNodeAllowLANAccess = value; } }
        public bool CorpDNS { get { return _CorpDNS; } set { _CorpDNS = value; } }
        public bool WantRunning { get { return _WantRunning; } set { _WantRunning = value; } }
        public bool LoggedOut { get { return _LoggedOut; } set { _LoggedOut = value; } }
        public bool RunSSH { get { return _RunSSH; } set { _RunSSH = value; } }
        public bool ShieldsUp { get { return _ShieldsUp; } set { _ShieldsUp = value; } }
        public object AdvertiseTags { get { return _AdvertiseTags; } set { _AdvertiseTags = value; } }
        public string Hostname { get { return _Hostname; } set { _Hostname = value; } }
        public bool NotepadURLs { get { return _NotepadURLs; } set { _NotepadURLs = value; } }
        public bool ForceDaemon { get { return _ForceDaemon; } set { _ForceDaemon = value; } }
        public object[] AdvertiseRoutes { get { return _AdvertiseRoutes; } set { _AdvertiseRoutes = value; } }
        public bool NoSNAT { get { return _NoSNAT; } set { _NoSNAT = value; } }
        public int NetfilterMode { get { return _NetfilterMode; } set { _NetfilterMode = value; } }
        public Config Config { get { return _Config; } set { _Config = value; } }
    }

    /// <summary>
    /// Despite its name, this class holds one entry's fields (a name, an Addr string, tags, a
    /// StableID and allowed IPs) and contains no collection of machines.
    /// </summary>
    public class MachineList
    {
        private string _Name;
        private string _Addr;
        private string[] _Tags;
        private string _StableID;
        private string[] _AllowedIPs;

        public string Name { get { return _Name; } set { _Name = value; } }
        public string Addr { get { return _Addr; } set { _Addr = value; } }
        public string[] Tags { get { return _Tags; } set { _Tags = value; } }
        public string StableID { get { return _StableID; } set { _StableID = value; } }
        public string[] AllowedIPs { get { return _AllowedIPs; } set { _AllowedIPs = value; } }
    }
}
