/*
 * Records a user opening and closing a resource inside a book, keyed by book id and resource id
 * along with how it was opened, and packs stored rows into one JSON array for the open-resource
 * URL.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelbeLixContext;

namespace CalroVel.Entity.DataTrack
{
    public class RecOpenRes:RecTimeBase
    {
        
        [JsonProperty("userId")]
        override public String UserId { set; get; }

        [JsonProperty("bookId")]
        public String BookId { set; get; }

        [JsonProperty("resourceId")]
        public String ResourceId { get; set; }

        [JsonProperty("usingWay")]
        public String ResOpenWay { get; set; }
         

        [JsonProperty("openTime")]
        override public String StartTime { set; get; }  
        
        [JsonProperty("closeTime")]
        override public String EndTime { set; get; }

        [JsonIgnore]
        public override TrackType trackType { get { return TrackType.ResourceOpen; } }  
        public override UploadReq PackUploadData(List<TrackBase> dataList)
       {
           List<RecOpenRes> listRec = new List<RecOpenRes>();
           // Each row's trackData must be JSON that uses the keys above, such as openTime and
           // resourceId. Rows saved under other key names deserialize with those fields left null.
           dataList.ForEach(d => { listRec.Add(JsonConvert.DeserializeObject<RecOpenRes>(d.trackData)); });
           return new UploadReq() { Url = BusinessUrl.TrackOpenResUrl, strData = JsonConvert.SerializeObject(listRec) };
       } 

    }
}
