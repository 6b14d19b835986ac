namespace PDLayer.Bin
{
    /// <summary>
    /// One configuration entry, either a register write or a tagged value, depending on which
    /// accessor writes it.
    /// </summary>
    public class Block
    {
        /// <summary>
        /// 寄存器地址
        /// </summary>
        public uint RegisterAddr { get; set; }
        /// <summary> 
        /// 设置非接触开关位 等待时长 ms
        /// </summary>
        public int SleepTime { get; set; }
        /// <summary>
        /// 当前配置的超时时间
        /// </summary>
        public int OverTime { get; set; }
        /// <summary>
        /// 之后配置的超时时间
        /// </summary>
        public int AfterOverTime { get; set; }
        /// <summary>
        /// 数据字节序
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// TLV 数据的标签
        /// </summary>
        public uint TagAddr { get; set; } = 0;
        /// <summary>
        /// 是否有偏移地址
        /// </summary>
        public bool HaveOffset { get; set; } = false;
        /// <summary>
        /// 偏移地址
        /// </summary>
        public int OffsetAddr { get; set; } = -1;
    }
}
