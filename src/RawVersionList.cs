/*
 * Plain data holder for a version list: the latest snapshot and release ids, plus each version's
 * id, times, type and url.
 */
namespace MMDL
{
    public class RawVersionList
    {
        public Latest latest;
        public RemoteVersion[] versions;
        public class Latest
        {
            public string snapshot;
            public string release;
        }
        public class RemoteVersion
        {
            public string id;
            public string time;
            public string releaseTime;
            public string type;
            public string url;
        }
    }
}
