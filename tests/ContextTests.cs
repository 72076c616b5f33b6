/*
 * Checks the fixed addresses that BusinessUrl builds, and how the three track record types turn
 * stored rows into an upload body and address, without a server or database.
 */
using System.Collections.Generic;
using CalroVel.Entity.DataTrack;
using Newtonsoft.Json.Linq;
using PelbeLixContext;
using Xunit;

namespace CalroVel.Tests
{
    public class ContextTests
    {
        [Fact]
        public void BusinessUrlJoinsTheHostSettingAndThePath()
        {
            Assert.Equal("http://127.0.0.1:18731/feedback/add", BusinessUrl.FeedbackAddUrl);
            // McShopHost's key is not set, so the address stays relative.
            Assert.Equal("/wx/login", BusinessUrl.WXLogin);
        }

        [Fact]
        public void PackUploadDataTurnsStoredRowsIntoTheBodyForItsOwnAddress()
        {
            // The stored JSON holds every field that any of the three record types reads, so each
            // packer can take the same row and keep only its own fields.
            var row = new TrackBase { trackData = "{\"userId\":\"u1\",\"bookId\":\"b1\",\"resourceId\":\"r1\",\"openTime\":\"10\",\"closeTime\":\"20\"}" };
            var rows = new List<TrackBase> { row };

            UploadReq online = new RecOnline().PackUploadData(rows);
            UploadReq book = new RecOpenBook().PackUploadData(rows);
            UploadReq res = new RecOpenRes().PackUploadData(rows);

            Assert.Equal("http://127.0.0.1:18731/track/online", online.Url);
            Assert.Equal("http://127.0.0.1:18731/track/book", book.Url);
            Assert.Equal(BusinessUrl.TrackOpenResUrl, res.Url);
            var o = (JObject)JArray.Parse(online.strData)[0];
            Assert.Equal("u1", (string)o["userId"]);
            // The online body carries the user but neither the row's type nor the book field, so a
            // stray field in the packed JSON fails here.
            Assert.Null(o["trackType"]);
            Assert.Null(o["bookId"]);
            Assert.Equal("b1", (string)JArray.Parse(book.strData)[0]["bookId"]);
            Assert.Equal("20", (string)JArray.Parse(book.strData)[0]["closeTime"]);
            Assert.Equal("r1", (string)JArray.Parse(res.strData)[0]["resourceId"]);
            // An empty row list packs to an empty JSON array rather than to null.
            Assert.Equal("[]", new RecOnline().PackUploadData(new List<TrackBase>()).strData);
        }
    }
}
