/*
 * Records a user opening and closing a book, with the book's id and how it was opened, and packs
 * stored rows of this kind into one upload request sent to the open-book URL.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeLixContext;

namespace CalroVel.Entity.DataTrack
{
    public class RecOpenBook:RecTimeBase
    {
       
        [JsonProperty("userId")]
        override public String UserId { set; get; }

        [JsonProperty("bookId")]
        public String BookId { set; get; }

        [JsonProperty("usingWay")]
        public String BookOpenWay { set; get; }

        [JsonProperty("openTime")]
        override public String StartTime { set; get; }

        [JsonProperty("closeTime")]
        override public String EndTime { set; get; }

        /// <summary>
        /// JsonIgnore keeps this fixed type out of both the stored JSON and the upload body.
        /// </summary>
        [JsonIgnore]
        public override TrackType trackType { get { return TrackType.BookOpen; } }
         
        public override UploadReq PackUploadData(List<TrackBase> dataList)
       {
           List<RecOpenBook> listRec = new List<RecOpenBook>();
           // An empty dataList yields the JSON array "[]".
           dataList.ForEach(d => { listRec.Add(JsonConvert.DeserializeObject<RecOpenBook>(d.trackData)); });
           return new UploadReq() { Url = BusinessUrl.TrackOpenBookUrl, strData = JsonConvert.SerializeObject(listRec) };
       } 

    }
}
