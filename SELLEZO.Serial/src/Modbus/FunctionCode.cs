namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// 指定できる機能コードを定義した値です。
    /// </summary>
    public enum FunctionCode
    {
        /// <summary>
        /// ありません。
        /// </summary>
        None = 0x00,
        /// <summary>
        /// 読み出しコイルです。
        /// </summary>
        ReadCoils = 0x01,
        /// <summary>
        /// 個別入力の読み出しです。
        /// </summary>
        ReadInputDiscretes = 0x02,
        /// <summary>
        /// 複数のレジスタの読み出しです。
        /// </summary>
        ReadMultipleRegisters = 0x03,
        /// <summary>
        /// シングルコイルの書き出しです。
        /// </summary>
        WriteCoil = 0x05,
        /// <summary>
        /// 診断です。
        /// </summary>
        Diagnostics = 0x08,
        /// <summary>
        /// 複数コイルの強制です。
        /// </summary>
        ForceMultipleCoils = 0x0F,
        /// <summary>
        /// 複数のレジスタの書き出しです。
        /// </summary>
        WriteMultipleRegisters = 0x10,
    }
}
