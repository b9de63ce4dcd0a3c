using System;
using System.Collections.Generic;

namespace VallaNo.Services.Infosight
{
    /// <summary>
    /// The signed-in portal user; the session holds until Expires.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public DateTime Expires { get; set; }
    }

    /// <summary>
    /// One page of systems; the page URIs are empty at either end.
    /// </summary>
    public class RootObject
    {
        public string prevPageUri { get; set; }
        public string nextPageUri { get; set; }
        public int total { get; set; }
        public int count { get; set; }
        public List<Member> members { get; set; }
    }

    /// <summary>
    /// One installed system as the portal lists it. Lower-case names match the JSON keys.
    /// </summary>
    public class Member
    {
        public MemberSystem system { get; set; }
        public MemberCapacity capacity { get; set; }
        public MembersLink nodePairs { get; set; }
        public MemberDisks disks { get; set; }
    }

    public class MemberSystem
    {
        public string model { get; set; }
        public string systemName { get; set; }
    }

    public class MemberCapacity
    {
        public MemberCapacityTotal total { get; set; }
    }

    public class MemberCapacityTotal
    {
        public double allocatedCapacityTiB { get; set; }
        public double freeTiB { get; set; }
    }

    /// <summary>
    /// The address of a system's member list (node pairs or disks).
    /// </summary>
    public class MembersLink
    {
        public string membersUri { get; set; }
    }

    public class MemberDisks : MembersLink
    {
        public List<DiskModel> diskModels { get; set; }
    }

    /// <summary>
    /// A member of a system's detail lists.
    /// </summary>
    public interface IMember
    {
    }
}
