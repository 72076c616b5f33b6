/*
 * Pairs a target URL with the JSON array body built by PackUploadData.
 */
using System;
using PelbeLixContext;

namespace CalroVel.Entity.DataTrack
{
    public class UploadReq
    {
        public String Url;
        public String strData;
    }
}
