/*
 * Plain data holders for client preferences, stored keys and user identity, plus a value comparer
 * for user records. Prefs_Config groups the settings flags and nests a Config, an Autoupdate and
 * an Appconnector object. Config and UserInfo each carry a Userprofile. Every property simply
 * reads or writes its backing field, with no validation, copying or linking between fields.
 * UserInfoComparer is the only logic: it compares two UserInfo records field by field, including a
 * deep compare of their profiles, and hashes the same fields so the results agree with equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuataLix.Client.Data
{
    /// <summary>
    /// No field has an initializer, so a new instance starts with false, null and 0. The values in
    /// the trailing field comments are not applied anywhere in this class.
    /// </summary>
    public class Prefs_Config
    {
        private string controlURL;//https://controlplane.tailscale.com
        private bool routeAll;//true
        private bool allowSingleHosts;//true
        private string exitNodeID;//
        private string exitNodeIP;//
        private bool exitNodeAllowLANAccess;//false
        private bool corpDNS;//true
        private bool runSSH;//false
        private bool runWebClient;//false
        private bool wantRunning;//true
        private bool loggedOut;//false
        private bool shieldsUp;//false
        private object advertiseTags;//
        private string hostname;//
        private bool notepadURLs;//false
        private bool forceDaemon;//false
        private string[] advertiseRoutes;//["192.168.1.0/24"]
        private bool noSNAT;//false
        /// <summary>
        /// Any int is accepted here; nothing in this class checks the range.
        /// </summary>
        private int netfilterMode;//3 见下面补充
        private Config config;//对象&该对象后给出定义
        /// <summary>
        /// Each Set flag is a separate bool. Changing the matching value property does not update
        /// it, so a caller has to set both.
        /// </summary>
        private bool wantRunningSet;//true
        private bool advertiseRoutesSet;//false
        private bool exitNodeIDSet;//false
        private bool exitNodeIPSet;//false
        private bool shieldsUpSet;//false
        private bool routeAllSet;//false
        private bool corpDNSSet;//false
        private bool notepadURLsSet;//false
        private bool forceDaemonSet;//false
        private bool allowSingleHostsSet;//false
        private bool exitNodeAllowLANAccessSet;//false
        /// <summary>
        /// Autoupdate and Appconnector stay null until assigned, so readers must check for null
        /// before reading Check or Advertise.
        /// </summary>
        private Autoupdate autoUpdate;//对象&该对象后给出定义
        private Appconnector appConnector;//对象&该对象后给出定义
        //补充：见 tailscale.com/net/netmon/interfaces
        //对象设置为{"Check": bool, "Apply": ?}，截止时间点，Apply总是为null
        private bool postureChecking;
        private string netfilterKind;//linux是iptables



        public string ControlURL { get => controlURL; set => controlURL = value; }
        public bool RouteAll { get => routeAll; set => routeAll = value; }
        public bool AllowSingleHosts { get => allowSingleHosts; set => allowSingleHosts = value; }
        public string ExitNodeID { get => exitNodeID; set => exitNodeID = value; }
        public string ExitNodeIP { get => exitNodeIP; set => exitNodeIP = value; }
        public bool ExitNodeAllowLANAccess { get => exitNodeAllowLANAccess; set => exitNodeAllowLANAccess = value; }
        public bool CorpDNS { get => corpDNS; set => corpDNS = value; }
        public bool RunSSH { get => runSSH; set => runSSH = value; }
        public bool RunWebClient { get => runWebClient; set => runWebClient = value; }
        public bool WantRunning { get => wantRunning; set => wantRunning = value; }
        public bool LoggedOut { get => loggedOut; set => loggedOut = value; }
        public bool ShieldsUp { get => shieldsUp; set => shieldsUp = value; }
        /// <summary>
        /// Typed as object, so any value or null can be stored without conversion.
        /// </summary>
        public object AdvertiseTags { get => advertiseTags; set => advertiseTags = value; }
        public string Hostname { get => hostname; set => hostname = value; }
        public bool NotepadURLs { get => notepadURLs; set => notepadURLs = value; }
        public bool ForceDaemon { get => forceDaemon; set => forceDaemon = value; }
        /// <summary>
        /// The setter stores the array reference itself, so later changes to the caller's array
        /// show through this property.
        /// </summary>
        public string[] AdvertiseRoutes { get => advertiseRoutes; set => advertiseRoutes = value; }
        public bool NoSNAT { get => noSNAT; set => noSNAT = value; }
        public int NetfilterMode { get => netfilterMode; set => netfilterMode = value; }
        public Config Config { get => config; set => config = value; }
        public bool WantRunningSet { get => wantRunningSet; set => wantRunningSet = value; }
        public bool AdvertiseRoutesSet { get => advertiseRoutesSet; set => advertiseRoutesSet = value; }
        public bool ExitNodeIDSet { get => exitNodeIDSet; set => exitNodeIDSet = value; }
        public bool ExitNodeIPSet { get => exitNodeIPSet; set => exitNodeIPSet = value; }
        public bool ShieldsUpSet { get => shieldsUpSet; set => shieldsUpSet = value; }
        public bool RouteAllSet { get => routeAllSet; set => routeAllSet = value; }
        public bool CorpDNSSet { get => corpDNSSet; set => corpDNSSet = value; }
        public bool NotepadURLsSet { get => notepadURLsSet; set => notepadURLsSet = value; }
        public bool ForceDaemonSet { get => forceDaemonSet; set => forceDaemonSet = value; }
        public bool AllowSingleHostsSet { get => allowSingleHostsSet; set => allowSingleHostsSet = value; }
        public bool ExitNodeAllowLANAccessSet { get => exitNodeAllowLANAccessSet; set => exitNodeAllowLANAccessSet = value; }
        public Autoupdate AutoUpdate { get => autoUpdate; set => autoUpdate = value; }
        public Appconnector AppConnector { get => appConnector; set => appConnector = value; }
        public bool PostureChecking { get => postureChecking; set => postureChecking = value; }
        public string NetfilterKind { get => netfilterKind; set => netfilterKind = value; }
    }
    /// <summary>
    /// Apply is an untyped object and can hold any value, including null.
    /// </summary>
    public class Autoupdate
    {
        private bool check;
        private object apply;


        public bool Check { get => check; set => check = value; }
        public object Apply { get => apply; set => apply = value; }
    }
    public class Appconnector
    {
        private bool advertise;


        public bool Advertise { get => advertise; set => advertise = value; }
    }
    /// <summary>
    /// Key material and identity are held as plain strings exactly as assigned. The nested profile
    /// is a separate reference that may be null.
    /// </summary>
    public class Config
    {
        //这个是主要备份，恢复，新设备登录后配置同步的
        private string privateMachineKey;//wg私钥
        private string privateNodeKey;//
        private string oldPrivateNodeKey;//https://github.com/tailscale/tailscale/issues/5624有提到
        private string provider;//tailscale
        private string loginName;//
        private string networkLockKey;//看起来是没用到
        private string nodeID;//节点编号
        private Userprofile userProfile;//用户配置


        public string PrivateMachineKey { get => privateMachineKey; set => privateMachineKey = value; }
        public string PrivateNodeKey { get => privateNodeKey; set => privateNodeKey = value; }
        public string OldPrivateNodeKey { get => oldPrivateNodeKey; set => oldPrivateNodeKey = value; }
        public string Provider { get => provider; set => provider = value; }
        public string LoginName { get => loginName; set => loginName = value; }
        public string NetworkLockKey { get => networkLockKey; set => networkLockKey = value; }
        public string NodeID { get => nodeID; set => nodeID = value; }
        public Userprofile UserProfile { get => userProfile; set => userProfile = value; }

    }
    /// <summary>
    /// Two UserInfo instances are equal only through UserInfoComparer; without it, reference
    /// equality applies.
    /// </summary>
    public class UserInfo
    {
        private string iD;//用数字ID
        private string name;//邮箱
        private string key;//
        private Userprofile userProfile;
        private string nodeID;//带nID前缀的ID
        private string localUserID;//大概是对接的Tailscale服务器的客户端用户ID，“有时候和ID一样”，但是有时候会不一样、可能是设置了子用户,tailscale.com/tainterop中出现过，一个使用local_user_id= 拼接的协议
        private string controlURL;//Tailscale的服务器URL

        public string ID { get => iD; set => iD = value; }
        public string Name { get => name; set => name = value; }
        public string Key { get => key; set => key = value; }
        public Userprofile UserProfile { get => userProfile; set => userProfile = value; }
        public string NodeID { get => nodeID; set => nodeID = value; }
        public string LocalUserID { get => localUserID; set => localUserID = value; }
        public string ControlURL { get => controlURL; set => controlURL = value; }
    }
    public class Userprofile
    {
        private string iD;
        private string loginName;//邮箱
        private string displayName;//昵称
        private string profilePicURL;
        private object[] roles;


        public string ID { get => iD; set => iD = value; }
        public string LoginName { get => loginName; set => loginName = value; }
        public string DisplayName { get => displayName; set => displayName = value; }
        public string ProfilePicURL { get => profilePicURL; set => profilePicURL = value; }
        public object[] Roles { get => roles; set => roles = value; }
    }
    /// <summary>
    /// Gives value semantics to UserInfo for hash-based collections and LINQ operations such as
    /// Distinct. Equals and GetHashCode read the same seven properties, so records that compare
    /// equal also hash equally.
    /// </summary>
    public class UserInfoComparer : IEqualityComparer<UserInfo>
    {
        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive. Two records with
        /// separate but identical Userprofile objects still compare equal because the profiles are
        /// compared by content.
        /// </summary>
        public bool Equals(UserInfo x, UserInfo y)
        {
            // 检查所有属性是否相等
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;

            return x.ID == y.ID &&
                   x.Name == y.Name &&
                   x.Key == y.Key &&
                   AreUserProfilesEqual(x.UserProfile, y.UserProfile) &&
                   x.NodeID == y.NodeID &&
                   x.LocalUserID == y.LocalUserID &&
                   x.ControlURL == y.ControlURL;
        }

        /// <summary>
        /// Combines each property as hash*23 plus its hash, starting from 17; null contributes 0.
        /// With every property null, the result is 17*23^7 = 57882032599, which wraps in unchecked
        /// arithmetic to 2047457751. The arithmetic first exceeds int.MaxValue at the sixth step
        /// (17*23^6 = 2516610113). obj itself must not be null, because obj.ID is dereferenced
        /// directly.
        /// </summary>
        public int GetHashCode(UserInfo obj)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (obj.ID?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.Name?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.Key?.GetHashCode() ?? 0);
                // The null check is needed because GetUserProfileHashCode dereferences its
                // argument without checking.
                hash = hash * 23 + (obj.UserProfile != null ? GetUserProfileHashCode(obj.UserProfile) : 0);
                hash = hash * 23 + (obj.NodeID?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.LocalUserID?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.ControlURL?.GetHashCode() ?? 0);
                return hash;
            }
        }

        // Userprofile 的深度比较
        private bool AreUserProfilesEqual(Userprofile x, Userprofile y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;

            return x.ID == y.ID &&
                   x.LoginName == y.LoginName &&
                   x.DisplayName == y.DisplayName &&
                   x.ProfilePicURL == y.ProfilePicURL &&
                   (x.Roles == null ? y.Roles == null : y.Roles != null && x.Roles.SequenceEqual(y.Roles)); // 比较数组
        }

        /// <summary>
        /// Used only for non-null profiles, following the same 17/23 scheme as the outer hash.
        /// </summary>
        private int GetUserProfileHashCode(Userprofile obj)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + (obj.ID?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.LoginName?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.DisplayName?.GetHashCode() ?? 0);
                hash = hash * 23 + (obj.ProfilePicURL?.GetHashCode() ?? 0);
                // Only the role count is hashed, not the contents. That stays consistent with
                // Equals, because equal sequences always have equal lengths, but profiles that
                // differ only in role values share this part of the hash.
                hash = hash * 23 + (obj.Roles?.Length ?? 0);
                return hash;
            }
        }
    }
}
