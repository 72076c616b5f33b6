/*
 * Base for timed statistics records: each subclass names its own JSON keys for the user, start
 * time and end time, reports a fixed TrackType, and packs database rows of that type into an
 * UploadReq.
 */
using System;
using System.Collections.Generic;

namespace CalroVel.Entity.DataTrack
{
    /// <summary>
    /// 时间类统计记录
    /// </summary>
    abstract public class RecTimeBase
    {
        abstract public String UserId { set; get; }

        abstract public String StartTime { set; get; }

        abstract public String EndTime { set; get; }
        /// <summary>
        /// 统计数据的类型
        /// </summary>
        abstract public TrackType trackType { get; }
        /// <summary>
        /// 实现各个子类封装自己所需要的上传信息的方法
        /// </summary>
        /// <param name="dataList">数据库中查询出来的该类型的统计数据的集合</param>
        /// <returns>一个UploadReq对象</returns>
        abstract public UploadReq PackUploadData(List<TrackBase> dataList);
    }
}
