/*
 * Decodes the alarm history read from the device into a sortable list of AlarmLogData records.
 * SetInfo must run first: it builds LogInfoData from the header bytes and keeps the alarm count.
 * SetData then hands that start index and count to ConvertData, which cuts the raw bytes into
 * 16-byte blocks and turns each block that falls inside the count into one record. Each
 * AlarmLogData holds raw values and exposes Formatted* strings, most of them left-padded with '#'
 * to 16 characters.
 */
using System;
using System.Collections.Generic;

namespace SELLEZO.Serial.Data
{
    /// <summary>
    /// アラームログデータの配列クラスです。
    /// </summary>
    public class AlarmLogDataList : Forms.SortableBindingList<AlarmLogData>
    {
        #region 制御情報
        /// <summary>
        /// アラーム履歴のための EEPROM のスタートアドレスを取得します。
        /// </summary>
        public const uint StartEepAddress = 0x7800;

        /// <summary>
        /// アラーム履歴のための EEPROM のエンドアドレスを取得します。 
        /// </summary>
        public const uint EndEepAddress = 0x7FF0;

        /// <summary>
        /// アラーム履歴のために使用される１ブロックの容量を取得します。 
        /// </summary>
        public const uint BlockSize = 0x0010;

        /// <summary>
        /// アラーム情報を取得します。
        /// </summary>
        public LogInfo LogInfoData;

        /// <summary>
        /// アラーム履歴覧のトータルサイズを取得します。 
        /// </summary>
        public const int AlarmDataCapacity = 2048;

        /// <summary>
        /// アラーム履歴のカウント数を取得または設定します。 
        /// </summary>
        private uint alarmDataCount;
        #endregion

        #region 定数・変数
        /// <summary>
        /// 最大数で制限したアラーム履歴のカウント数を取得します。 
        /// </summary>
        public uint LimitedAlarmDataCount
        {
            get
            {
                // Caps the device's count at 128. For example, a reported count of 300 gives 128
                // and a count of 5 gives 5. It reads LogInfoData, which stays null until SetInfo
                // has run.
                return Math.Min(LogInfoData.AlarmDataCount, MaxAlarmDataCount);
            }
        }

        /// <summary>
        /// アラーム履歴の最大数を取得します。 
        /// </summary>
        public const uint MaxAlarmDataCount = 128;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// AlarmLogDataList クラスの新しいインスタンスを初期化します。
        /// </summary>
        public AlarmLogDataList()
        {
        }

        /// <summary>
        /// AlarmLogDataList クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="datas">AlarmLogData のリスト</param>
        public AlarmLogDataList(List<AlarmLogData> datas)
        {
            // Items are added as the same object references, so the new list and the source share
            // AlarmLogData instances. A null source leaves the list empty.
            Clear();

            if (datas != null)
            {
                foreach (AlarmLogData data in datas)
                {
                    Add(data);
                }
            }
        }

        /// <summary>
        /// AlarmLogDataList クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="datas">AlarmLogDataList のインスタンス</param>
        public AlarmLogDataList(AlarmLogDataList datas) : this(new List<AlarmLogData>(datas))
        {
        }
        #endregion

        /// <summary>
        /// アラーム履歴情報を設定します。
        /// </summary>
        /// <param name="infoData">byte型のアラーム履歴情報のリストを指定します。</param>
        /// <returns>アラーム履歴情報の変更有りなら true を返します。</returns>
        public bool SetInfo(List<byte> infoData)
        {
            // LogInfoData is replaced on every call, even when nothing changed.
            this.LogInfoData = new LogInfo(infoData);

            // This compares against the count kept from the previous call. The field starts at 0,
            // so a first call that reports 0 alarms returns false, and a first call that reports 7
            // returns true.
            if (this.alarmDataCount != LogInfoData.AlarmDataCount)
            {
                this.alarmDataCount = LogInfoData.AlarmDataCount;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 削除時、選択状態を解除します。
        /// </summary>
        public void ClearSelect()
        {
            foreach (var item in this)
            {
                item.Selected = false;
            }
        }

        /// <summary>
        /// アラーム履歴履歴情報を設定します。
        /// </summary>
        /// <param name="alarmLog">byte型のアラーム履歴情報のリストを指定します。</param>
        internal void SetData(List<byte> alarmLog)
        {
            // At most the first 2048 bytes (128 blocks of 16) are decoded. A shorter buffer is
            // used as is. The count comes from the field set by SetInfo, so SetInfo must be called
            // before this.
            ConvertData(LogInfoData.StartIndex, alarmDataCount, alarmLog.GetRange(0, (int)Math.Min(AlarmDataCapacity, alarmLog.Count)));
        }

        /// <summary>
        /// アラーム履歴のデータ数を有効範囲内に固定
        /// </summary>
        /// <param name="startIndex">アラーム履歴制御バッファの先頭データを指します。</param>
        /// <param name="currentIndex">アラーム履歴制御バッファの検証データを指します。</param>
        /// <returns>アラーム履歴のデータ数を返します。</returns>
        protected virtual uint GetCurrentNo(uint startIndex, uint currentIndex)
        {
            // Numbers each ring position by its distance back from startIndex, giving values 1 to
            // 128 when both indexes are below 128. For example, with start 5, block 2 gives 3,
            // block 5 gives 0, which becomes 128, and block 7 gives -2, which becomes 126.
            int diff = (int)startIndex - (int)currentIndex;

            if (diff <= 0)
            {
                diff += (int)MaxAlarmDataCount;
            }

            return (uint)diff;
        }

        /// <summary>
        /// アラーム履歴情報をアラーム履歴詳細情報に保存します。
        /// </summary>
        /// <param name="startIndex">アラーム履歴情報の先頭データを指します。</param>
        /// <param name="dataCount">アラーム履歴情報のデータ数を指します。</param>
        /// <param name="data">保存対象のアラーム履歴情報を指します。</param>
        protected void ConvertData(uint startIndex, uint dataCount, List<byte> data)
        {
            // The list is rebuilt from scratch, so records from an earlier read are dropped even
            // if decoding stops early.
            this.Clear();

            // Trailing bytes that don't fill a whole block are ignored; 40 bytes give 2 blocks.
            uint blockMaxCount = (uint)data.Count / BlockSize;

            // Any exception while decoding ends the loop without a report. Records added before it
            // stay in the list.
            try
            {
                for (uint i = 0; i < blockMaxCount; i++)
                {
                    // リングバッファでのデータ格納位置
                    uint loopNumber = GetCurrentNo(startIndex, i);

                    // Only blocks numbered within the count are kept. With start 5 and count 3,
                    // blocks 4, 3 and 2 get numbers 1, 2 and 3, and every other block is skipped.
                    // A count of 0 keeps none, and a count of 128 or more keeps all.
                    if (loopNumber > dataCount)
                    {
                        continue;
                    }

                    // This is the block's memory address. Block 2 gives 0x7800 + 2 × 0x10 =
                    // 0x7820.
                    uint address = StartEepAddress + i * BlockSize;
                    // Byte offsets within each block are fixed from 0 to 15.
                    int blockNumber = (int)(i * BlockSize);
                    uint operatingTime = Mac.BitConverterToUInt(data.GetRange(blockNumber + 0, 4));
                    // Each single-byte field is read as a byte widened to int, so these values
                    // range from 0 to 255.
                    int alarmNo = data.GetRange(blockNumber + 4, 1)[0];
                    int torque = data.GetRange(blockNumber + 5, 1)[0];
                    int io = data.GetRange(blockNumber + 6, 1)[0];
                    int powerSupplyStatus = data.GetRange(blockNumber + 7, 1)[0];
                    long position = Mac.BitConverterToInt(data.GetRange(blockNumber + 8, 4));
                    int speed = Mac.BitConverterToInt(data.GetRange(blockNumber + 12, 2));
                    int powerSupply = data.GetRange(blockNumber + 14, 1)[0];
                    int temperature = data.GetRange(blockNumber + 15, 1)[0];

                    // Regenerative, OverLoad, OverCurrent, IsCurrentAlarm and AlarmComment are not
                    // filled here and keep their defaults.
                    this.Add(new AlarmLogData
                    {
                        No = loopNumber,
                        Address = address,
                        OperatingTime = operatingTime,
                        AlarmNo = alarmNo,
                        Torque = torque,
                        IO = io,
                        PowerSupplyStatus = powerSupplyStatus,
                        Position = position,
                        Speed = speed,
                        PowerSupply = powerSupply,
                        Temperature = temperature
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// アラーム履歴詳細情報のクラスです。
    /// </summary>
    public class AlarmLogData
    {
        /// <summary>
        /// This width is the padded length of most Formatted* strings. Under ordinal comparison '#'
        /// sorts before digits, so a shorter non-negative number orders before a longer one.
        /// </summary>
        protected const int sortWithStringWidth = 16;

        #region プロパティ
        /// <summary>
        /// Set by the list's users; ClearSelect resets it on every record.
        /// </summary>
        public bool Selected { get; set; }

        public bool IsCurrentAlarm { get; set; }

        /// <summary>
        /// EEP アドレスを取得または設定します。
        /// </summary>
        public uint Address { get; set; }

        /// <summary>
        /// データ No を取得または設定します。
        /// </summary>
        public uint No { get; set; }

        /// <summary>
        /// 稼働時間を取得または設定します。
        /// </summary>
        public uint OperatingTime { get; set; }

        /// <summary>
        /// 操作電源を取得または設定します。
        /// </summary>
        public int PowerSupply { get; set; }

        /// <summary>
        /// 内部温度を取得または設定します。
        /// </summary>
        public int Temperature { get; set; }

        /// <summary>
        /// 回生オーバーロード率を取得または設定します。
        /// </summary>
        public int Regenerative { get; set; }

        /// <summary>
        /// オーバーロード率を取得または設定します。
        /// </summary>
        public int OverLoad { get; set; }

        /// <summary>
        /// オーバーカレントを取得または設定します。
        /// </summary>
        public int OverCurrent { get; set; }

        /// <summary>
        /// トルク出力を取得または設定します。
        /// </summary>
        public int Torque { get; set; }

        /// <summary>
        /// 入力情報を取得または設定します。
        /// </summary>
        public int IO { get; set; }

        /// <summary>
        /// 電源状態を取得または設定します。
        /// </summary>
        public int PowerSupplyStatus { get; set; }

        /// <summary>
        /// 現在位置を取得または設定します。
        /// </summary>
        public long Position { get; set; }

        /// <summary>
        /// 実指令速度を取得または設定します。
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// アラーム No を取得または設定します。
        /// </summary>
        public int AlarmNo { get; set; }

        /// <summary>
        /// アラーム内容を取得または設定します。
        /// </summary>
        public string AlarmComment { get; set; }

        /// <summary>
        /// EEP アドレスの文字列を取得します。
        /// </summary>
        public string FormattedAddress
        {
            get
            {
                // Shown as 'D' plus four hex digits; address 0x7820 gives "D7820".
                return string.Format("D{0:X4}", Address);
            }
        }

        /// <summary>
        /// 稼働時間の文字列（データ値）を取得します。
        /// </summary>
        public string FormattedOperatingHour
        {
            get
            {
                // For example, 3725 becomes "############3725".
                return OperatingTime.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 稼働時間の文字列（表示文字列）を取得します。
        /// </summary>
        public string FormattedOperatingTime
        {
            get
            {
                // 3725 seconds formats as "1h 02m 05s", which is 10 characters, so six '#' are
                // added in front.
                return GetDate(OperatingTime).PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 操作電源の文字列を取得します。
        /// </summary>
        public string FormattedPowerSupply
        {
            get
            {
                // The raw value is scaled by GetPowerSupply before padding; a raw 512 shows as
                // about "###########24.41".
                return GetPowerSupply(PowerSupply).PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 内部温度の文字列を取得します。
        /// </summary>
        public string FormattedTemperature
        {
            get
            {
                return GetTemplature(Temperature).PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 回生オーバーロード率の文字列を取得します。
        /// </summary>
        public string FormattedRegenerative
        {
            get
            {
                return Regenerative.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 現在位置の文字列を取得します。
        /// </summary>
        public string FormattedPosition
        {
            get
            {
                // Position is a long, so the '#' padding covers up to 16 characters of its decimal
                // text.
                return Position.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 実指令速度の文字列を取得します。
        /// </summary>
        public string FormattedSpeed
        {
            get
            {
                return Speed.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// オーバーロード率を取得します。
        /// </summary>
        public string FormattedOverLoad
        {
            get
            {
                return OverLoad.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// オーバーカレントの文字列を取得します。
        /// </summary>
        public string FormattedOverCurrent
        {
            get
            {
                return OverCurrent.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// トルク出力の文字列を取得します。
        /// </summary>
        public string FormattedTorque
        {
            get
            {
                return Torque.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// 入力情報の文字列を取得します。
        /// </summary>
        public string FormattedInput
        {
            get
            {
                // Unlike the other fields, this is four hex digits with no '#' padding; 0x5A gives
                // "005A".
                return IO.ToString("X4");
            }
        }

        /// <summary>
        /// アラーム No の文字列を取得します。
        /// </summary>
        public string FormattedAlarmNo
        {
            get
            {
                return AlarmNo.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }

        /// <summary>
        /// アラーム内容の文字列を取得します。
        /// </summary>
        public string FormattedAlarmComment
        {
            get
            {
                return AlarmComment.ToString().PadLeft(sortWithStringWidth, '#');
            }
        }
        #endregion

        private string GetPowerSupply(int value)
        {
            // The float literals are widened to double, so their values differ slightly from the
            // written decimals. This does not change the two-decimal result.
            const double power = 4.096f;
            const double gain = 11.909091f;
            // The value is divided by 1023 and then multiplied by both constants. Raw 512 gives
            // 512 / 1023 × 4.096 × 11.909091 ≈ 24.41.
            return string.Format("{0:F2}", value / 1023.0 * power * gain);
        }

        private string GetTemplature(int value)
        {
            double constRegVlotage = 2.2f;
            // Raw 512 gives 1023 / 512 - 1 ≈ 0.998.
            double adVoltage = 1023.0 / value - 1;
            double bCoefficient = 43340;
            double regValue = adVoltage * constRegVlotage;
            double result = System.Math.Log10(regValue) / bCoefficient;
            // For raw 512: 0.998 × 2.2 ≈ 2.196, whose log10 is ≈ 0.3416; 0.3416 / 43340 ≈ 7.88e-6,
            // plus 0.0001 ≈ 1.0788e-4; × 23 ≈ 2.481e-3; its inverse ≈ 403.0, and minus 273 ≈
            // 130.0.
            result = 1 / (23 * (result + 0.0001)) - 273;

            return string.Format("{0:F2}", result);
        }

        private string GetCurrent(int value)
        {
            // Divides by a fixed factor; a raw 568 gives "2.00".
            return string.Format("{0:F2}", value / 284.0764);
        }

        private string GetDate(uint value)
        {
            // Hours are not wrapped at 24, so 90000 seconds gives "25h 00m 00s".
            uint hour = value / 3600;
            value %= 3600;
            uint minute = value / 60;
            value %= 60;
            uint sec = value;

            return string.Format("{0}h {1:00}m {2:00}s", hour, minute, sec);
        }
    }
}
