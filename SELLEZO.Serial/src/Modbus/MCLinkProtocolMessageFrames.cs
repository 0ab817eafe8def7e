using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SELLEZO.Serial.Data;

namespace SELLEZO.Serial.Modbus
{
    /// <summary>
    /// Passed to receive handlers; Max and Value give progress, and MessageList is never null
    /// because a default empty list stands in for a null argument.
    /// </summary>
    public class ReceiveEventArgs : EventArgs
    {
        public ErrorCode ErrorCode { get; set; } = ErrorCode.Success;
        public int Max { get; set; } = 1;
        public int Value { get; set; } = 1;
        public MessageFrames MessageList { get; set; } = new MessageFrames(-1);

        public ReceiveEventArgs(ErrorCode err, int max = 1, int value = 1, MessageFrames messages = null)
        {
            ErrorCode = err;
            Max = max;
            Value = value;
            if (messages != null)
            {
                MessageList = messages;
            }
        }
    }

    /// <summary>
    /// メッセージフレームのリストを階層状態に保持
    /// </summary>
    public class MessageFramesList : List<MessageFrames>, ICloneable
    {
        /// <summary>
        /// 要素をコピー
        /// </summary>
        /// <returns>Objectで返されるので</returns>
        public Object Clone()
        {
            // A shallow copy, so the clone shares its MessageFrames items with this list.
            return this.DeepCopy();
        }

        /// <summary>
        /// 要素よりコピーしたインスタンスを生成
        /// </summary>
        /// <returns></returns>
        public MessageFramesList DeepCopy()
        {
            // Only a new outer list is built; the MessageFrames items are the same objects as in
            // this list.
            MessageFramesList list = new MessageFramesList();
            foreach (MessageFrames arg in this)
            {
                list.Add(arg);
            }
            return list;
        }
    }

    /// <summary>
    /// メッセージフレームを階層状態に保持
    /// </summary>
    public class MessageFrames : List<MessageFrame>, ICloneable
    {
        /// <summary>
        /// These events are private, so handlers can only be attached through the constructor.
        /// </summary>
        private event ReceiveHandler ReceiveCompleted;
        private event ReceiveHandler ReceiveProgress;

        public MessageFrames(MessageFrame messageFrame)
        {
            this.Add(messageFrame);
        }
        /// <summary>
        /// Any capacity of zero or less leaves the List default in place.
        /// </summary>
        public MessageFrames(int capacity = -1, ReceiveHandler receiveCompleted = null, ReceiveHandler receiveProgress = null)
        {
            //-1はDefaultだったかと・・・
            if (0 < capacity)
            {
                this.Capacity = capacity;
            }

            if (receiveCompleted != null) { this.ReceiveCompleted += receiveCompleted; }
            if (receiveProgress != null) { this.ReceiveProgress += receiveProgress; }

        }

        /// <summary>
        /// 要素をコピー
        /// </summary>
        /// <returns>Objectで返されるので</returns>
        public Object Clone()
        {
            // A new list of the same frames and handlers; a memberwise copy would share the
            // list's item array with this one.
            var frames = new MessageFrames(this.Capacity, this.ReceiveCompleted, this.ReceiveProgress);
            frames.AddRange(this);
            return frames;
        }

        /// <summary>
        /// 要素よりコピーしたインスタンスを生成
        /// </summary>
        /// <returns></returns>
        public MessageFrames DeepCopy()
        {
            // This calls Clone, so the copy shares its MessageFrame items and the handlers of its
            // events.
            return (MessageFrames)Clone();
        }

        public void OnReceiveCompleted(object sender, ReceiveEventArgs e)
        {
            if (this.ReceiveCompleted != null)
            {
                ReceiveCompleted(sender, e);
            }
        }

        public void OnReceiveProgress(object sender, ReceiveEventArgs e)
        {
            if (this.ReceiveProgress != null)
            {
                ReceiveProgress(sender, e);
            }
        }

        /// <summary>
        /// Returns null when frameNo is out of range or the frame has too little received data. A
        /// negative frameNo gets past this check and throws.
        /// </summary>
        public List<byte> GetReceivedData(int frameNo, int index, int count)
        {
            if (frameNo < this.Count)
            {
                return this[frameNo].GetReceivedData(index, count);
            }
            return null;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class MessageFrame
    {
        /// <summary>
        /// 再送信回数
        /// </summary>
        public uint SendCount { get; set; } = 3;

        /// <summary>
        /// The length of an error reply: address, function code, exception code and two CRC bytes.
        /// </summary>
        internal readonly uint ErrorResponseLength = 5;
        private uint _stationAddress = 1;
        public List<Frame> Query = new List<Frame>();
        public List<Frame> Response = new List<Frame>();

        private FunctionCode _functionCode = FunctionCode.None;
        /// <summary>
        /// Setting this also updates every frame already in Query and Response, so the frames stay
        /// in step with the message.
        /// </summary>
        internal FunctionCode FunctionCode
        {
            get => _functionCode;
            set
            {
                _functionCode = value;
                foreach (Frame f in this.Query)
                {
                    f.FunctionCode = (byte)value;
                }
                foreach (Frame f in this.Response)
                {
                    f.FunctionCode = (byte)value;
                }
            }
        }

        /// <summary>
        /// 受信データから指定範囲を取得
        /// </summary>
        /// <returns></returns>
        internal virtual List<byte> GetReceivedData(int index, int count)
        {
            // The data of every Response frame is read in query order, so a read split into
            // several requests is fetched as one block.
            var data = this.Response.SelectMany(r => r.Data).ToList();
            if (index + count <= data.Count)
            {
                return data.GetRange(index, count);
            }
            return null;
        }

        /// <summary>
        /// 通信サーバー
        /// 
        /// 通信サーバのIDを保存
        /// 
        /// </summary>
        public uint StationAddress
        {
            get => _stationAddress;
            // Each value is cut to one byte in the frames, so 256 becomes address 0.
            set
            {
                _stationAddress = value;
                foreach (Frame f in this.Query)
                {
                    f.StationAddress = (byte)value;
                }
                foreach (Frame f in this.Response)
                {
                    f.StationAddress = (byte)value;
                }
            }
        }


        /// <summary>
        /// モジュールに対して以前送った命令に対する返答を格納
        /// </summary>
        internal void StoreResponse(Register reg)
        {
            for (int i = 0; i < this.Query.Count; i++)
            {
                this.StoreResponse(reg, i);
            }
        }

        internal void StoreResponse(Coils coils)
        {
            for (int i = 0; i < this.Query.Count; i++)
            {
                this.StoreResponse(coils, i);
            }
        }

        /// <summary>
        /// 実際のデータの格納処理。派生クラスで実装。
        /// </summary>
        internal virtual void StoreResponse(Register reg, int index)
        {
        }

        internal virtual void StoreResponse(Coils coils, int index)
        {
        }

        /// <summary>
        /// 受信した複数のデータを格納
        /// 
        /// Responseリストの数=受信データ数
        /// </summary>
        public ErrorCode UpdateDatas()
        {
            ErrorCode result = ErrorCode.Success;
            for(int i = 0; i < this.Response.Count; i++)
            {
                result = UpdateData(i);
                // Stops at the first reply that fails, so a later success cannot hide it.
                if (result != ErrorCode.Success)
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 受信データの取得
        /// </summary>
        /// <param name="index">受信したデータに対するインデックス　Queryの同じ番号で発射と受信が対応する</param>
        /// <returns></returns>
        public virtual ErrorCode UpdateData(int index)
        {
            // Messages of one byte or less are skipped and count as Success.
            if (index < this.Response.Count && 1 < this.Response[index].Message.Count)
            {
                Response[index].FunctionCode = Response[index].Message.GetRange(1, 1)[0];

                // The reply must come from this station unless the mask already holds the
                // IllegalAddressResponse bits, which turns the check off.
                if ((Response[index].Message.GetRange(0, 1)[0] != this.StationAddress) && ((this.ErrorCodeMask | (ulong)ErrorCode.IllegalAddressResponse) != this.ErrorCodeMask))
                {
                    return ErrorCode.IllegalAddressResponse;
                }
                // The top bit of the function code marks an exception reply; the mask bit of
                // IllegalArgumentError turns this check off.
                if (((Response[index].Message.GetRange(1, 1)[0] & 0x80) > 0) && ((this.ErrorCodeMask | (ulong)ErrorCode.IllegalArgumentError) != this.ErrorCodeMask))
                {
                    return ErrorCode.IllegalArgumentError;
                }
                // The last two bytes are the received CRC. ErrorCheck recomputes it over
                // everything before them, low byte first; the ChecksumError mask bits turn the
                // check off.
                List<byte> checksum = Response[index].Message.GetRange(Response[index].Message.Count - 2, 2);
                if ((!Response[index].ErrorCheck.SequenceEqual(checksum)) && ((this.ErrorCodeMask | (ulong)ErrorCode.ChecksumError) != this.ErrorCodeMask))
                {
                    return ErrorCode.ChecksumError;
                }
                // Information is what lies between the address and function bytes and the CRC; a
                // reply of 8 bytes gives 4 bytes of it.
                if (4 < Response[index].Message.Count)
                {
                    Response[index].Information = Response[index].Message.GetRange(2, Response[index].Message.Count - 4);
                }
            }
            return ErrorCode.Success;
        }

        public bool NeedAddId { get; private set; } = true;
        public ulong ErrorCodeMask;

        private bool needAddCrc = true;

        public class Frame
        {
            internal byte StationAddress { get; set; } = 1;
            public byte FunctionCode { get; set; }
            public virtual List<byte> Message { get; set; } = new List<byte>();
            internal List<byte> Information { get; set; } = new List<byte>();
            /// <summary>
            /// Once a Message exists, the CRC covers all of it except the last two bytes; before
            /// that, it covers address, function code and Information. The first form assumes
            /// Message already ends in a CRC.
            /// </summary>
            internal List<byte> ErrorCheck
            {
                get
                {
                    if (0 < Message.Count)
                    {
                        return GetCrc16(Message.GetRange(0, Message.Count - 2));
                    }
                    return GetCrc16(new List<byte>() { StationAddress, FunctionCode }.Concat(Information).ToList());
                }
            }
            public int MessageCapacity
            {
                get
                {
                    return Message.Capacity;
                }
                set
                {
                    Message.Capacity = value;
                }
            }
            public List<byte> Data { get; set; } = new List<byte>();
            public DateTime Date { get; set; }

            internal Frame()
            {
            }
            
            internal static List<byte> GetBytes(UInt16 value)
            {
                return GetBytes(value, BitConverter.IsLittleEndian);
            }

            internal static List<byte> GetBytes(UInt16 value, bool isLittleEndian)
            {
                if(isLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToList();
                }
                return BitConverter.GetBytes(value).ToList();
            }

            /// <summary>
            /// The CRC-16 used on serial frames: start at 0xFFFF, reflected polynomial 0xA001. It
            /// is returned low byte first, which is why false is passed.
            /// </summary>
            internal List<byte> GetCrc16(List<byte> frame)
            {
                UInt16 crc = 0xFFFF;
                Int32 length = frame.Count();
                for (int i = 0; i < length; i++)
                {
                    crc ^= frame[i];
                    for (int j = 0; j < 8; j++)
                    {
                        bool lsbIsOne = Convert.ToBoolean(crc & 0x0001);
                        crc >>= 1;
                        if (lsbIsOne)
                        {
                            crc ^= 0xA001;
                        }
                    }
                }
                return GetBytes(crc, false);
            }

        }
        /// <summary>
        /// Gives null for any function code that has no case here.
        /// </summary>
        public static MessageFrame New(FunctionCode functionCode)
        {
            switch(functionCode)
            {
                case FunctionCode.ReadCoils:
                    return new ReadCoils();
                case FunctionCode.ReadInputDiscretes:
                    return new ReadInputDiscretes();
                case FunctionCode.ReadMultipleRegisters:
                    return new ReadMultipleRegisters();
                case FunctionCode.WriteCoil:
                    return new WriteCoil();
                case FunctionCode.Diagnostics:
                    return new DiagnoticsMessage();
                case FunctionCode.ForceMultipleCoils:
                    return new ForceMultipleCoils();
                case FunctionCode.WriteMultipleRegisters:
                    return new WriteMultipleRegisters();
            }
            return null;
        }

        /// <summary>
        /// 拡張用
        /// 
        /// 派生クラスで実装
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(List<byte> data, bool addCrc, bool addId)
        {
            // These flags are kept on the instance, so they also apply to SetQueryMessage for
            // frames queued earlier.
            this.needAddCrc = addCrc;
            this.NeedAddId = addId;
            SetQueryInformation(data);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(List<byte> data)
        {
            Query.Add(new Frame { Information = data });
            Response.Add(new Frame());
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(UInt16 address, bool isOn)
        {
            //dummy
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(UInt16 startAddress, UInt16 bit, bool isOns)
        {
            //dummy
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(UInt16 startAddress, UInt16 bit, List<bool> isOns)
        {
            //dummy
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(UInt16 address, UInt16 word)
        {
            //dummy
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryInformation(UInt16 address, UInt16 word, List<byte> datas)
        {
            //dummy
        }

        /// <summary>
        /// インフォメーションを要求元IDを載せてメッセージにします
        /// </summary>
        /// <param name="id"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SetQueryMessage(uint id)
        {
            this.StationAddress = id;
            foreach (Frame f in this.Query)
            {
                if(this.NeedAddId)
                {
                    f.Message = new List<byte>() { (byte)id }.Concat(f.Information).ToList();
                }
                else
                {
                    f.Message = f.Information.ToList();
                }
                if (needAddCrc)
                {
                    // The CRC is taken over the whole Message built so far, including the id byte
                    // when one is added.
                    f.Message.AddRange(f.GetCrc16(f.Message));
                }
            }
        }
    }

    /// <summary>
    /// ファンクションコード01(0x01)
    /// 
    /// ReadCoils: Read Output Status (0x01)
    /// 
    /// </summary>
    public class ReadCoils : MessageFrame
    {

        /// <summary>
        /// 要求メッセージを作成します。
        /// </summary>
        /// <param name="address">address of the port.</param>
        /// <param name="bit">the request message length.</param>
        public override void SetQueryInformation(ushort address, ushort bit)
        {
            FunctionCode = FunctionCode.ReadCoils;
            /*
            [Address High] [Address Low] [Quantity High] [Quantity Lo]
             0x00 0x13 (hi) (LO-DO) (hi) (LO-D0Count)
            */
            Query.Add(new Frame
            {
                FunctionCode = (byte)FunctionCode,
                Information = new List<byte>(Frame.GetBytes(address)).Concat(new List<byte>(Frame.GetBytes(bit))).ToList(),
                Data = new List<byte>(),
            });
            /*  Normal response:
                [0x01] [Function code = 0x01] [Quantity of Output Bytes] [Digital States ..]
            */
            Response.Add(new Frame
            {
                Message = new List<byte>(5 + (int)Math.Floor((double)(bit + 7) / 8))
            });
        }
        public override void SetQueryMessage(uint id)
        {
            /*
               [Address][Function code][Quantity of Coils] [Output Value ...][LRC/CRC]
                Address     1 Byte  0x00-0xFF   Address of device (0 = broadcast, 248 = start of user adressable devices)
                Function code   1 Byte  0x01 - 0xFF Byte value of function code that is being sent
                Quantity of outputs 2 Bytes 0x0001 to 0x07D0   Remote Terminal Unit (RTU) Mode: 2000 bits (250 bytes)
                Output Value    0x00 to 0xFF Variable (Quantity of Outputs) / 8 (Remainder > 0 ? 1 : 0) 
                LRC/CRC 2 Bytes 0x0000 - 0xFFFF
            * */
            StationAddress = id;
            foreach (Frame f in this.Query)
            {
                // Message is built as station, function, Information, CRC, so the start address
                // sits at index 2–3 and the quantity at index 4–5, as StoreResponse expects.
                f.Message = new List<byte>() { (byte)StationAddress, (byte)FunctionCode }.Concat(f.Information).ToList();
                f.Message.AddRange(f.GetCrc16(f.Message));
            }
        }

        /// <summary>
        /// 応答データの取得
        /// </summary>
        /// <returns></returns>
        public override ErrorCode UpdateData(int index)
        {
            ErrorCode result = base.UpdateData(index);
            if (result == ErrorCode.Success)
            {
                // The first byte of Information is the byte count, so it is dropped and only the
                // bit states stay.
                this.Response[index].Data = this.Response[index].Information.GetRange(1, this.Response[index].Information.Count - 1);
            }
            return result;
        }

        internal override void StoreResponse(Coils coils, int index)
        {
            if (index < this.Query.Count && index < this.Response.Count)
            {
                //CRC除いた部分から取得
                List<byte> startAddress = this.Query[index].Message.GetRange(2, 2);
                if (BitConverter.IsLittleEndian)
                {
                    startAddress.Reverse();
                }
                // The quantity is both bytes at index 4-5, so a count over 255 is kept.
                coils.WriteOutDatas(BitConverter.ToUInt16(startAddress.ToArray(), 0), this.Query[index].Message[4] << 8 | this.Query[index].Message[5], this.Response[index].Data);
            }
        }
    }

    /// <summary>
    /// ファンクションコード02(0x02)
    /// 
    /// ReadInputDiscretes: Read Input Status (0x02)
    /// 
    /// 
    /// 応答メッセージについて
    /// 1ビットは1入力点の状態を表しています。
    /// </summary>
    public class ReadInputDiscretes : ReadCoils
    {
        public override void SetQueryInformation(ushort address, ushort bit)
        {
            FunctionCode = FunctionCode.ReadInputDiscretes;
            /*
            * [Address High] [Address Low] [Quantity High] [Quantity Lo]
             0x00 0x13 (hi) (LO-DO) (hi) (LO-D0Count)
            */
            Query.Add(new Frame
            {
                FunctionCode = (byte)FunctionCode,
                Information = new List<byte>(Frame.GetBytes(address)).Concat(new List<byte>(Frame.GetBytes(bit))).ToList(),
                Data = new List<byte>(),
            });
            /*  Normal response:
                [0x01] [Function code = 0x02] [Quantity of Input Bytes] [Digital States ..]
            */
            Response.Add(new Frame
            {
                Message = new List<byte>(5 + (int)Math.Floor((double)(bit + 7) / 8))
            });
        }
        public override void SetQueryMessage(uint id)
        {
            /*
               [Address][Function code][Quantity of Coils] [Output Value ...][LRC/CRC]
                Address     1 Byte  0x00-0xFF   Address of device (0 = broadcast, 248 = start of user adressable devices)
                Function code   1 Byte  0x01 - 0xFF Byte value of function code that is being sent
                Quantity of outputs 2 Bytes 0x0001 to 0x07D0   Remote Terminal Unit (RTU) Mode: 2000 bits (250 bytes)
                Output Value    0x00 to 0xFF Variable (Quantity of Outputs) / 8 (Remainder > 0 ? 1 : 0) 
                LRC/CRC 2 Bytes 0x0000 - 0xFFFF
            * */
            StationAddress = id;
            foreach (Frame f in this.Query)
            {
                f.Message = new List<byte>() { (byte)StationAddress, (byte)FunctionCode }.Concat(f.Information).ToList();
                f.Message.AddRange(f.GetCrc16(f.Message));
            }
        }

        internal override void StoreResponse(Coils coils, int index)
        {
            if (index < this.Query.Count && index < this.Response.Count)
            {
                //CRC除いた部分から取得
                List<byte> startAddress = this.Query[index].Message.GetRange(2, 2);
                if (BitConverter.IsLittleEndian)
                {
                    startAddress.Reverse();
                }
                coils.WriteInDatas(BitConverter.ToUInt16(startAddress.ToArray(), 0), this.Query[index].Message[4] << 8 | this.Query[index].Message[5], this.Response[index].Data);
            }
        }
    }
    /// <summary>
    /// Function code 03 (0x03)
    /// </summary>
    public class ReadMultipleRegisters : MessageFrame
    {
        public override void SetQueryInformation(ushort address, ushort word)
        {
            FunctionCode = FunctionCode.ReadMultipleRegisters;
            while (0 < word)
            {
                // Each request asks for at most 124 registers; a request for 300 goes out as 124,
                // 124 and 52, each at the next address.
                ushort n = Math.Min(word, (ushort)124);
                Query.Add(new Frame
                {
                    FunctionCode = (byte)FunctionCode,
                    Information = new List<byte>(Frame.GetBytes(address)).Concat(new List<byte>(Frame.GetBytes(n))).ToList(),
                    Data = new List<byte>(),
                });
                Response.Add(new Frame
                {
                    Message = new List<byte>(5 + (n * 2))
                });
                word -= n;
                // The address is a ushort, so a range that runs past 0xFFFF wraps around to 0.
                address += n;
            }
        }
        public override void SetQueryMessage(uint id)
        {
            StationAddress = id;
            foreach (Frame f in this.Query)
            {
                f.Message = new List<byte>() { (byte)StationAddress, (byte)FunctionCode }.Concat(f.Information).ToList();
                f.Message.AddRange(f.GetCrc16(f.Message));
            }
        }
        public override ErrorCode UpdateData(int index)
        {
            ErrorCode result = base.UpdateData(index);
            if (result == ErrorCode.Success)
            {
                this.Response[index].Data = this.Response[index].Information.GetRange(1, this.Response[index].Information.Count - 1);
            }
            return result;
        }

        internal override void StoreResponse(Register reg, int index)
        {
            // The reply is stored only when its data holds exactly two bytes per requested
            // register, compared with the low quantity byte.
            if (index < this.Query.Count && index < this.Response.Count && (this.Query[index].Message[5] == (this.Response[index].Data.Count >> 1)))
            {
                //CRC除いた部分から取得
                List<byte> startAddress = this.Query[index].Message.GetRange(2, 2);
                if (BitConverter.IsLittleEndian)
                {
                    startAddress.Reverse();
                }
                reg.Write(BitConverter.ToUInt16(startAddress.ToArray(), 0), this.Query[index].Message[5], this.Response[index].Data);
            }
        }
    }
    public class ForceMultipleCoils : MessageFrame
    {
        public override void SetQueryInformation(ushort startAddress, ushort bit, bool isOns)
        {
            // Fills a list of bit entries all with the same state, then uses the list form.
            List<bool> on = new List<bool>(bit);
            for (int index = 0; index < bit; index++)
            {
                on.Add(isOns);
            }
            SetQueryInformation(startAddress, bit, on);
        }

        public override void SetQueryInformation(ushort startAddress, ushort bit, List<bool> isOns)
        {
            FunctionCode = FunctionCode.ForceMultipleCoils;
            // A longer list raises the count to its length.
            if (bit < isOns.Count)
            {
                bit = (ushort)isOns.Count;
            }

            List<byte> data = new List<byte>();
            // Bits are packed low bit first, eight to a byte; on, off, on packs to 0x05. A list
            // shorter than bit throws here.
            for (int index = 0; index < bit; index++)
            {
                if ((index % 8) == 0)
                {
                    data.Add(0x00);
                }
                data[data.Count - 1] |= (byte)(Convert.ToByte(isOns[index]) << (index % 8));
            }
            Query.Add(new Frame
            {
                FunctionCode = (byte)FunctionCode,
                Information = new List<byte>(Frame.GetBytes(startAddress)).Concat(new List<byte>(Frame.GetBytes(bit))).Concat(new List<byte>() { (byte)data.Count }).Concat(data).ToList(),
                Data = data,
            });
            // The reply is 8 bytes: address, function code, start address, quantity and CRC.
            Response.Add(new Frame { Message = new List<byte>(8) });
        }
        public override void SetQueryMessage(uint id)
        {
            StationAddress = id;
            foreach (Frame f in this.Query)
            {
                f.Message = new List<byte>() { (byte)StationAddress, (byte)FunctionCode }.Concat(f.Information).ToList();
                f.Message.AddRange(f.GetCrc16(f.Message));
            }
        }
        public override ErrorCode UpdateData(int index)
        {
            ErrorCode result = base.UpdateData(index);
            if (result == ErrorCode.Success)
            {
                // The whole of Information is kept, because this reply echoes the start address
                // and quantity and has no byte count.
                this.Response[index].Data = this.Response[index].Information.GetRange(0, this.Response[index].Information.Count);
            }
            return result;
        }
        /// <summary>
        /// Unlike the other overrides, this one does not check the index, so an index out of range
        /// throws.
        /// </summary>
        internal override void StoreResponse(Coils coils, int index)
        {
            //CRC除いた部分から取得
            List<byte> startAddress = this.Query[index].Message.GetRange(2, 2);
            if (BitConverter.IsLittleEndian)
            {
                startAddress.Reverse();
            }
            // The reply only echoes start address and quantity, so the states are the ones the
            // query sent.
            coils.WriteOutDatas(BitConverter.ToUInt16(startAddress.ToArray(), 0), this.Query[index].Message[4] << 8 | this.Query[index].Message[5], this.Query[index].Data);
        }
    }

    /// <summary>
    /// ファンクションコード05(0x05)
    /// WriteCoil: Force Single Coil  (0x05)
    /// </summary>
    public class WriteCoil : MessageFrame
    {
        public override void SetQueryInformation(ushort address, bool isOn)
        {
            FunctionCode = FunctionCode.WriteCoil;
            /*
            * [Address High] [Address Lo] [Output Value HI] [Output Value Lo]
                     0x00 0x01(hi) 0x08(LO-DO)
            */
            Query.Add(new Frame
            {
                FunctionCode = (byte)FunctionCode,
                Information = new List<byte>(Frame.GetBytes(address)).Concat(new List<byte>(Frame.GetBytes(isOn ? (UInt16)0xFF00 : (UInt16)0x0000))).ToList(),
                Data = new List<byte>(),
            });
            Response.Add(new Frame { Message = new List<byte>(8), });
        }
        public override void SetQueryMessage(uint id)
        {
            StationAddress = id;
            foreach (Frame f in this.Query)
            {
                f.Message = new List<byte>() { (byte)StationAddress, (byte)FunctionCode }.Concat(f.Information).ToList();
                f.Message.AddRange(f.GetCrc16(f.Message));
            }
        }

        internal override void StoreResponse(Coils coils, int index)
        {
            if (index < this.Query.Count && index < this.Response.Count)
            {
                //CRC除いた部分から取得
                List<byte> startAddress = this.Query[index].Message.GetRange(2, 2);
                if (BitConverter.IsLittleEndian)
                {
                    startAddress.Reverse();
                }
                // Message[4] is the high byte of the output value: 0xFF for on, 0x00 for off.
                coils.WriteOutData(BitConverter.ToUInt16(startAddress.ToArray(), 0), this.Query[index].Message[4] == 0xFF);
            }
        }
    }
}
