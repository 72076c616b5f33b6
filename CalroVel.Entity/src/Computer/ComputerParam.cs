using System;

namespace CalroVel.Entity.Computer
{
    /// <summary>
    /// 一体机硬件配置信息，用于上传
    /// </summary>
   public class ComputerParam
    {

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public  String OSVer { set; get; }

        /// <summary>
        /// 网络环境
        /// </summary>
        public String Networkype { set; get; }

        /// <summary>
        /// MAC地址
        /// </summary>

        public String MAC { set; get; }

        /// <summary>
        /// 硬盘大小
        /// </summary>
        public String DiskSize { set; get; }

        /// <summary>
        /// 内存大小
        /// </summary>
        public String MemorySize { set; get; }

        /// <summary>
        /// 型号信息
        /// </summary>
        public String PcModel { set; get; }

        /// <summary>
        /// 品牌信息
        /// </summary>
        public String PcBrand { set; get; }

        /// <summary>
        /// 分辨率
        /// </summary>
        public String Resolution { set; get; }

    }
}
