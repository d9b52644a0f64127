// Stand-in for the platform layer's PlatformUserID: which platform account a map pin or player belongs to.
using System;

namespace Splatform
{
    [Serializable]
    public partial struct PlatformUserID : IEquatable<PlatformUserID>
    {
        public string m_platform;
        public string m_userID;

        public PlatformUserID(string platform, string userID)
        {
            m_platform = platform ?? "";
            m_userID = userID ?? "";
        }

        public bool IsValid => !string.IsNullOrEmpty(m_userID);
        public bool Equals(PlatformUserID other) => (m_platform ?? "") == (other.m_platform ?? "") && (m_userID ?? "") == (other.m_userID ?? "");
        public override bool Equals(object obj) => obj is PlatformUserID p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(m_platform ?? "", m_userID ?? "");
        public override string ToString() => IsValid ? m_platform + "_" + m_userID : "";
    }
}
