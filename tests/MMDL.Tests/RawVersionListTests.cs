/*
 * Feeds a version list JSON, with a latest object and a versions array, through LitJson into
 * RawVersionList. It then checks that fields map by name: latest.release and each entry's id and
 * type. The entries stay in the array's order, and releaseTime stays the raw string, offset
 * included.
 */
using System.IO;
using Xunit;

namespace MMDL.Tests
{
    public class RawVersionListTests
    {
        [Fact]
        public void ReadsTheMirrorsVersionList()
        {
            string json = "{\"latest\":{\"snapshot\":\"1.9-pre1\",\"release\":\"1.8.9\"},\"versions\":["
                + "{\"id\":\"1.9-pre1\",\"time\":\"2016-02-10T14:49:00+00:00\",\"releaseTime\":\"2016-02-10T14:19:00+00:00\",\"type\":\"snapshot\",\"complianceLevel\":0},"
                + "{\"id\":\"1.8.9\",\"time\":\"2015-12-09T09:03:00+00:00\",\"releaseTime\":\"2015-12-03T09:24:39+00:00\",\"type\":\"release\",\"complianceLevel\":0}]}";

            // The same call DownloadWindow's refresh makes on the mirror's response.
            RawVersionList list = LitJson.JsonMapper.ToObject<RawVersionList>(new LitJson.JsonReader(new StringReader(json)));

            Assert.Equal("1.8.9", list.latest.release);
            Assert.Equal(new[] { "1.9-pre1", "1.8.9" }, new[] { list.versions[0].id, list.versions[1].id });
            Assert.Equal(new[] { "snapshot", "release" }, new[] { list.versions[0].type, list.versions[1].type });
            Assert.Equal("2015-12-03T09:24:39+00:00", list.versions[1].releaseTime);
        }
    }
}
