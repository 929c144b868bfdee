/*
 * Turns a logger's raw memory pages into per-sensor readings and metadata, and can write one
 * sensor's readings to a DTA file. getMessages reads each page with a DataReader and yields a lazy
 * stream of two kinds of message: escaped special messages, opened by 0x1B 0x01 and closed by
 * 0x00, and data messages whose length comes from a table indexed by DENC and DLEN. The DataLog
 * constructor consumes that stream in order. Special messages set the location, comments, start
 * times, intervals and data formats, and data messages append raw values to the values dictionary
 * under the sensor nibble. Sensor-info messages back-date a start time from the number of values
 * already collected, so the order of messages matters. saveToDTA later decodes those raw numbers
 * with the sensor's format, and GetAmountOfMeasurements counts readings without storing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Classes;
namespace TempReportCore
{
    /// <summary>
    /// Положенный в память датало лог
    /// </summary>
    public class DataLog
    {
        /// <summary>
        /// Базовый класс для сообщений.
        /// </summary>
        public class Message : List<byte> { }
        /// <summary>
        /// Сообщения с данными.
        /// </summary>
        public class DataMessage : Message
        {
            /// <summary>
            /// Номер страницы, в которой сообщение хранилось.
            /// </summary>
            public int pageNumber { get; set; }
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="pageNumber">
            /// Номер страницы в которой сообщение хранилось
            /// </param>
            public DataMessage(int pageNumber)
            {
                this.pageNumber = pageNumber;
            }
            /// <summary>
            /// Длина полезной нагрузки 9-битного поля DENC
            /// Может принимать значение от 0 до 8
            /// </summary>
            public int DLEN
            {
                get
                {
                    // Low nibble of the first byte, so 0..15; getMessages rejects 13..15 because
                    // the length table has only 13 columns. Example: first byte 0x25 gives DLEN 5.
                    return this[0] & 0x0F;
                }
            }
            /// <summary>
            /// Номер сенсора упавший в старший ниббл первого байта сообщения.
            /// </summary>
            public Sensor SensorNumber
            {
                get
                {
                    // High nibble of the first byte cast to Sensor; first byte 0x25 gives Sensor
                    // value 2. The constructor uses this as the key into values.
                    return (Sensor)((this[0] & 0xF0) >> 4);
                }
            }
            /// <summary>
            /// Данные хранятся инвертированно или нет.
            /// </summary>
            private bool ValueInversionFlag
            {
                get
                {
                    // Bit 3 of the second byte; when set, only the first value byte is inverted
                    // before it is combined.
                    return (this[1] & 8) == 8;
                }
            }
            /// <summary>
            /// Тип кодирования DENC
            /// </summary>
            public byte DENC
            {
                get
                {
                    // Low three bits of the second byte, so 1..7 once zero is rejected;
                    // getMessages reads this before it looks up the length table, so a zero DENC
                    // surfaces from here during parsing.
                    byte result = (byte)(this[1] & 7);
                    if (result == 0)
                        throw new CorruptedLogException("Wrong DENC = 0");
                    return result;
                }
            }
            /// <summary>
            /// Данные, хранившиеся в сообщении.
            /// </summary>
            public double Value
            {
                get
                {
                    // DENC 2 and 3 also read a fourth byte; the constructor's length checks
                    // guarantee it before Value is called.
                    if (this.Count < 3)
                        throw new CorruptedLogException("To short message");

                    if (DENC == 1)
                    {
                        byte value = this[2];
                        if (ValueInversionFlag)
                            value = (byte)~value;
                        // 12-bit result: the high nibble of the second byte, multiplied by 16,
                        // lands in bits 8..11. Example: second byte 0x31, third byte 0x40, no
                        // inversion gives 0x300 + 0x40 = 832.
                        return value + ((this[1] & 0xF0)) * 16;
                    }
                    if (DENC == 2 || DENC == 3)
                    {
                        byte value1 = this[2];
                        if (ValueInversionFlag)
                            value1 = (byte)~value1;
                        byte value2 = this[3];
                        if (DENC == 3)
                            value2 = (byte)~value2;
                        // 20-bit result: the high nibble and the first value byte form the upper
                        // 12 bits, and the second value byte forms the low 8. DENC 3 inverts that
                        // low byte whatever the flag says. Example: second byte 0x12, value bytes
                        // 0x00 and 0x05 gives 256 * 256 + 5 = 65541.
                        return (value1 + (this[1] & 0xF0) * 16) * 256 + value2;
                    }
                    // DENC 4..7 reach this point; getMessages has already thrown for them because
                    // the length table has rows only up to DENC 3.
                    throw new Exception("Wrong DENC.");
                }
            }
        }

        /// <summary>
        /// Сообщения служебные
        /// </summary>
        public class SpecialMessage : Message
        {
        } // class SpecialMessage : Message {

        /// <summary>
        /// Only getLog assigns this; the constructor leaves it at zero.
        /// </summary>
        public uint NodeSerialNumber { get; set; }
        /// <summary>
        /// Проверяет данные лога на корректность. Если данные не корректны, то выбрасывает исключение.
        /// </summary>
        /// <param name="data">
        /// Сырые данные лога.
        /// </param>
        /// <returns></returns>
        public static DataLog getLog(List<byte[]> data, UInt32 serialNumber, bool skipSpecialMessage, out int processedPages)
        {
            // All parsing happens inside the constructor, so any corrupt-log exception escapes
            // from here before the serial number is attached.
            DataLog res = new DataLog(data, skipSpecialMessage, out processedPages);
            res.NodeSerialNumber = serialNumber;
            return res;
        }
        #region private

        private static object dumpMessagesLocker = new object();
        private static void dumpMessages(List<Message> messages)
        {
        }

        /// <summary>
        /// Вытаскивает сообщения из логов. Не выкидывает данные с пустыми сообщениями.
        /// </summary>
        /// <param name="pages">
        /// Сырые данные лога.
        /// </param>
        /// <returns>
        /// Массив сообщений.
        /// </returns>
        private static IEnumerable<Message> getMessages(List<byte[]> pages)
        {
            int cnt = 0;
            Message message = new SpecialMessage();
            // Starts at -1 so the first non-null page is numbered 0; null pages are skipped before
            // the increment, so the numbering counts only non-null pages.
            int pageNumber = -1;
            foreach (byte[] page in pages)
            {
                if (page == null)
                    continue;
                // Each page gets a fresh reader, so no message can continue from one page into the
                // next.
                DataReader reader = new DataReader(page);
                // The first four bytes of each page are skipped as a header; a page shorter than
                // four bytes makes Skip throw.
                reader.Skip(4);
                pageNumber++;

                // Zero bytes between messages are padding and are skipped one at a time.
                while (!reader.IsEndOfStream)
                {
                    byte b1 = reader.ReadByte();
                    if (b1 == 0)
                        continue;

                    byte b2 = reader.ReadByte();
                    // Only the exact pair 0x1B 0x01 opens a special message; 0x1B followed by any
                    // other byte is handled as the header of a data message.
                    if (b1 == 0x1B && b2 == 0x01)
                    {
                        message = new SpecialMessage();
                        byte heldByte = reader.ReadByte();
                        // A zero right after the header means an empty special message; callers
                        // check its length before they index message[0].
                        if (heldByte == 0)
                        {
                            yield return message;
                            continue;
                        }
                        // heldByte holds one byte of look-behind so an escape pair can be recognised
                        // before anything is emitted; a message is never split across pages,
                        // because the reader throws at the end of the page.
                        for (byte inputByte = reader.ReadByte(); inputByte != 0; inputByte = reader.ReadByte())
                        {
                            if (heldByte == 0x1B && inputByte == 0x02)
                            {
                                heldByte = 0;
                            }
                            else if (heldByte == 0x1B && inputByte == 0x03)
                            {
                                message.Add(0x00);
                                heldByte = 0;
                            }
                            else if (heldByte == 0x1B && inputByte == 0x04)
                            {
                                // Because heldByte is 0x1B again after this case and after the
                                // 0x05 case, the next input byte is itself tested as an escape
                                // code.
                                heldByte = 0x1B;
                            }
                            else if (heldByte == 0x1B && inputByte == 0x05)
                            {
                                message.Add(0x1B);
                                heldByte = 0x1B;
                            }
                            else if (heldByte == 0x1B && inputByte == 0x06)
                            {
                                heldByte = 0x2B;
                            }
                            else if (heldByte == 0x1B && inputByte == 0x07)
                            {
                                message.Add(0x2B);
                                heldByte = 0x2B;
                            }
                            else
                            {
                                // Ordinary byte: the previous held byte is emitted and the new one
                                // is held for one more step.
                                message.Add(heldByte);
                                heldByte = inputByte;
                            }
                        }
                        // Flushes the last held byte. After an escape that set heldByte to 0, this
                        // appends a trailing 0x00.
                        message.Add(heldByte);
                        yield return message;
                        continue;
                    }


                    // The two bytes already read become the first two bytes of the data message;
                    // the page number is kept so the constructor can report progress.
                    message = new DataMessage(pageNumber) { b1, b2 };

                    // Total message length in bytes, including the two header bytes. Rows are
                    // indexed by DENC (row 0 is empty) and columns by DLEN. Example: DENC 1 with
                    // DLEN 0 gives 3 bytes, and DENC 2 with DLEN 5 gives 9. Rows 2 and 3 are
                    // identical.
                    int[][] count = new int[][] { 
                        new int[]{}, 
                        new int[]{3,4,5,6,7,8,9,10,11,5,13,0,15}, 
                        new int[]{4,5,6,7,8,9,10,11,12,6,14,0,16}, 
                        new int[]{4,5,6,7,8,9,10,11,12,6,14,0,16} 
                    };
                    // DENC 4..7 have no row. Reading DENC here already throws for zero.
                    if (((DataMessage)message).DENC >= count.Length)
                    {
                        RFNode.DumpPage("Exception", -1, page);
                        throw new CorruptedLogException("Error #191220141525: Corrupted data in log. pos=" + cnt.ToString());
                    }
                    // DLEN 13..15 have no column in any row.
                    if (((DataMessage)message).DLEN >= count[((DataMessage)message).DENC].Length)
                    {
                        RFNode.DumpPage("Exception", -1, page);
                        throw new CorruptedLogException("Error #191120131422: Corrupted data in log. pos=" + cnt.ToString());
                    }

                    // Reads the rest of the message after the two header bytes. If the message
                    // runs past the end of the page, the reader throws.
                    byte[] other = reader.ReadBytes(count[((DataMessage)message).DENC][((DataMessage)message).DLEN] - 2);
                    message.AddRange(other);
                    // Messages are produced lazily, so parsing errors surface in the caller's
                    // foreach, partway through processing.
                    yield return message;
                }
            }
        }
        
        /// <summary>
        /// Выбирает данные из массива.
        /// </summary>
        /// <param name="data">
        /// Массив данных.
        /// </param>
        /// <param name="from">
        /// Начальная позиция.
        /// </param>
        /// <param name="length">
        /// Длина выборки.
        /// </param>
        /// <returns>
        /// Подмассив данных.
        /// </returns>
        private static byte[] ByteArraySubstr(byte[] data, int from, int length)
        {
            // Copies length bytes starting at from; an out-of-range span throws
            // IndexOutOfRangeException from the array indexer.
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = data[from + i];
            }
            return result;
        }
        #endregion

        public List<int> pages;/// Номера страниц, в которых хранились логи, разделённые сообщениями обмена со студией.
        /// Данные логографа.
        /// Ключ - номер датчика, откуда получены данные.
        /// Значение - список показаний.
        public Dictionary<int, List<double>> values;
        
        /// <summary>
        /// Interval in seconds per sensor, keyed by (int)Sensor. A zero entry makes isSensorPresent
        /// report the sensor as absent.
        /// </summary>
        private Dictionary<int, int> intervals;
        /// <summary>
        /// Format code per sensor; it decides how saveToDTA decodes values and whether the RHUM
        /// correction runs.
        /// </summary>
        private Dictionary<int, Classes.DataFormat> dataFormats;
        /// <summary>
        /// Time of each sensor's first sample, built with UTC kind; saveToDTA converts it to local
        /// time when writing.
        /// </summary>
        public Dictionary<int, DateTime> startTimes;/// Если задано, то это время начала сбора данных.
        /// <summary>
        /// Filled from a Logger_LastMeasurementDate message; the code uses the epoch itself when
        /// the device offset is 65535.
        /// </summary>
        public DateTime? Sensor1LastMeasurementDate;
        public DateTime? Sensor2LastMeasurementDate;
        public DateTime? Sensor3LastMeasurementDate;
        public string Location;
        public string comments;

        public DateTime? LastMeasurementDate
        {
            // Returns the latest of the three sensor dates, ignoring nulls, and null only when all
            // three are null. Comparisons are strict, so on a tie the later-named sensor of the
            // compared pair wins. Example: Sensor1 10:00, Sensor2 null, Sensor3 09:00 returns
            // Sensor1.
            get
            {
                #region
                DateTime? maxtime;
                if (!Sensor1LastMeasurementDate.HasValue && !Sensor2LastMeasurementDate.HasValue && !Sensor3LastMeasurementDate.HasValue)
                {
                    maxtime = null;
                    return maxtime;
                }
                if (!Sensor1LastMeasurementDate.HasValue && !Sensor2LastMeasurementDate.HasValue && Sensor3LastMeasurementDate.HasValue)
                {
                    return Sensor3LastMeasurementDate;
                }
                if (!Sensor1LastMeasurementDate.HasValue && Sensor2LastMeasurementDate.HasValue && !Sensor3LastMeasurementDate.HasValue)
                {
                    return Sensor2LastMeasurementDate;
                }
                if (Sensor1LastMeasurementDate.HasValue && !Sensor2LastMeasurementDate.HasValue && !Sensor3LastMeasurementDate.HasValue)
                {
                    return Sensor1LastMeasurementDate;
                }
                DateTime? nullable;
                if (!Sensor1LastMeasurementDate.HasValue && Sensor2LastMeasurementDate.HasValue && Sensor3LastMeasurementDate.HasValue)
                {
                    maxtime = Sensor2LastMeasurementDate;
                    nullable = Sensor3LastMeasurementDate;
                    // Both sides are known to have values in this branch, so the ternary reduces
                    // to a plain comparison.
                    if ((maxtime.HasValue && nullable.HasValue ? maxtime.GetValueOrDefault() > nullable.GetValueOrDefault() : false))
                    {
                        return Sensor2LastMeasurementDate;
                    }
                    return Sensor3LastMeasurementDate;
                }
                if (Sensor1LastMeasurementDate.HasValue && !Sensor2LastMeasurementDate.HasValue && Sensor3LastMeasurementDate.HasValue)
                {
                    nullable = Sensor1LastMeasurementDate;
                    maxtime = Sensor3LastMeasurementDate;
                    if ((nullable.HasValue && maxtime.HasValue ? nullable.GetValueOrDefault() > maxtime.GetValueOrDefault() : false))
                    {
                        return Sensor1LastMeasurementDate;
                    }
                    return Sensor3LastMeasurementDate;
                }
                if (Sensor1LastMeasurementDate.HasValue && Sensor2LastMeasurementDate.HasValue && !Sensor3LastMeasurementDate.HasValue)
                {
                    maxtime = Sensor1LastMeasurementDate;
                    nullable = Sensor2LastMeasurementDate;
                    if ((maxtime.HasValue && nullable.HasValue ? maxtime.GetValueOrDefault() > nullable.GetValueOrDefault() : false))
                    {
                        return Sensor1LastMeasurementDate;
                    }
                    return Sensor2LastMeasurementDate;
                }
                // All three have values: the first two are compared, and the winner is then
                // compared with Sensor3.
                nullable = Sensor1LastMeasurementDate;
                maxtime = Sensor2LastMeasurementDate;
                if ((nullable.HasValue && maxtime.HasValue ? nullable.GetValueOrDefault() > maxtime.GetValueOrDefault() : false))
                {
                    maxtime = Sensor1LastMeasurementDate;
                    nullable = Sensor3LastMeasurementDate;
                    if ((maxtime.HasValue && nullable.HasValue ? maxtime.GetValueOrDefault() > nullable.GetValueOrDefault() : false))
                    {
                        return Sensor1LastMeasurementDate;
                    }
                    return Sensor3LastMeasurementDate;
                }
                nullable = Sensor2LastMeasurementDate;
                maxtime = Sensor3LastMeasurementDate;
                if ((nullable.HasValue && maxtime.HasValue ? nullable.GetValueOrDefault() > maxtime.GetValueOrDefault() : false))
                {
                    return Sensor2LastMeasurementDate;
                }
                return Sensor3LastMeasurementDate;
                #endregion
            }
        }
        public DateTime? MissionStartDate { get; set; }
        /// <summary>
        /// The result follows the enumeration order of the intervals keys, filtered by
        /// isSensorPresent; a sensor that has a format but no interval is never listed.
        /// </summary>
        public List<Sensor> getSensors()
        {
            List<Sensor> result = new List<Sensor>();
            foreach (int current in this.intervals.Keys)
            {
                if (this.isSensorPresent((Sensor)current))
                {
                    result.Add((Sensor)current);
                }
            }
            return result;
        }
        /// <summary>
        /// Подключен ли конкретный сенсор?
        /// </summary>
        /// <param name="sensor">
        /// Сенсор.
        /// </param>
        /// <returns>
        /// Да или нет
        /// </returns>
        public bool isSensorPresent(Classes.Sensor sensor)
        {
            // A sensor counts as present only with a nonzero interval and a format other than
            // NoSensor; both dictionaries need an entry.
            if (!this.intervals.ContainsKey((int)sensor)) return false;
            if (this.intervals[(int) sensor] == 0) return false;
            if (!this.dataFormats.ContainsKey((int) sensor)) return false;
            if (this.dataFormats[(int) sensor] == Classes.DataFormat.NoSensor) return false;
            return true;
        }

        public DataFormat getFormat(Sensor sensor)
        {
            // Throws KeyNotFoundException when no format has been set for the sensor; unlike
            // isSensorPresent, it does not check first.
            return this.dataFormats[(int)sensor];
        }
        public void addValue(Sensor sensor, double value)
        {
            // The list is created on first use, so getValueCount returns 0 for a sensor that never
            // produced data.
            if (!this.values.ContainsKey((int)sensor))
                values[(int)sensor] = new List<double>() { };
            values[(int) sensor].Add(value);
        }

        public void setInterval(Sensor sensor, int intervalInSeconds)
        {
            // Overwrites any earlier value, so the last StartTime or sensor-info message in the
            // stream wins.
            this.intervals[(int) sensor] = intervalInSeconds;
        }
        public int getInterval(Sensor sensor)
        {
            // Throws KeyNotFoundException when the sensor has no interval.
            return this.intervals[(int) sensor];
        }

        public void setTimeStamp(Sensor sensor, DateTime timeStamp)
        {
            this.startTimes[(int) sensor] = timeStamp;
        }

        public DateTime getTimeStamp(Sensor sensor)
        {
            // Throws KeyNotFoundException when no start time was ever set, for example when
            // skipSpecialMessage suppressed the StartTime message.
            return this.startTimes[(int) sensor];
        }
        
        /// <summary>
        /// Возвращает количество измерений для данного сенсора
        /// </summary>
        /// <param name="sensor">
        /// Ключ в словарях value, intervals, dataFormats, startTimes
        /// </param>
        /// <returns>
        /// Количество показаний
        /// </returns>
        public int getValueCount(Sensor sensor)
        {
            // Counts stored values, which for repeat and delta records is the expanded number, not
            // the number of messages.
            if (!this.values.ContainsKey((int)sensor))
                return 0;
            return this.values[(int)sensor].Count();
        }

        /// <summary>
        /// Сохранить данные по конкретному сенсору в DTA-файл
        /// </summary>
        /// <param name="targetFile">
        /// Файл, куда всё это будет сохранено.
        /// Если файл уже существует, то перезаписать.
        /// </param>
        /// <param name="SerialNumber">
        /// Серийный номер логографа.
        /// </param>
        /// <param name="sensor">
        /// Сенсор, по которому данные нужно сохранить.
        /// </param>
        /// <param name="location">
        /// Местоположение конкретного сенсора в месте, куда его положили.
        /// Например, шкаф №4, полка №3
        /// </param>
        public void saveToDTA(string targetFile, uint SerialNumber, Sensor sensor, string location)
        {
            // Any existing file is deleted first, so a failure later in this method leaves no file
            // behind.
            if (File.Exists(targetFile))
                File.Delete(targetFile);
            // ToArray copies the list, so the correction and decoding below leave the stored raw
            // values unchanged. This throws when the sensor has no values.
            double[] dataToSave = this.values[(int) sensor].ToArray();
            // Костыль для RHUM
            if (this.dataFormats[(int) sensor] == DataFormat.RHUM_0_100)
            {
                for (int i = 1; i < dataToSave.Length - 1; i++)
                {
                    // Works on raw, undecoded values. An interior reading below 2 whose neighbours
                    // are both nonzero is replaced by the previous, possibly already corrected,
                    // reading. Example: 50, 1, 52 becomes 50, 50, 52. The first and last readings
                    // are never changed.
                    if (dataToSave[i-1] != 0 && dataToSave[i] < 2 && dataToSave[i+1] != 0)
                        dataToSave[i] = dataToSave[i - 1];
                }
            }

            

            // Декодируем данные
            for (int i = 0; i < dataToSave.Length; i++)
            {
                // The raw double is cast to uint before decoding, so any fractional part is
                // dropped.
                dataToSave[i] = Converter.DecodeValue(this.dataFormats[(int) sensor], (uint) dataToSave[i]);
            }

            // Сохраняем
            string type = "";
            // Only these three formats set a type letter; every other format passes an empty
            // string.
            if (this.dataFormats[(int)sensor] == DataFormat.RHUM_0_100) { type = "H"; }
            if (this.dataFormats[(int)sensor] == DataFormat.AC_CURR_0_10A) { type = "A"; }
            if (this.dataFormats[(int)sensor] == DataFormat.VOLT_10mV) { type = "V"; }
            using (FileStream fs = File.Create(targetFile))
            {
                // Four header lines. A non-blank location takes the last slot, leaving three for
                // comment lines.
                var comment = new string[]{ "", "", "", "" };
                int commentLineCount = 4;
                if (location != null && location.Trim().Length != 0)
                {
                    comment[3] = location;
                    commentLineCount--;
                }
                int commentLineIndex = 0;
                // Each comment line fills the next free slot with carriage returns removed, and
                // lines beyond the last slot are appended to it after a space. Example: comments
                // a, b, c, d, e with a location give slots a, b, "c d e", location.
                foreach (string s in comments.Split('\n'))
                {
                    if (commentLineCount > 0)
                    {
                        comment[commentLineIndex] += s.Replace("\r", "");
                        commentLineCount--;
                        if (commentLineCount > 0)
                            commentLineIndex++;
                    }
                    else
                    {
                        comment[commentLineIndex] += " " + s.Replace("\r", "");
                    }
                }
                // Each header line is cut to at most 40 characters.
                if(comment[0].Length > 40)
                    comment[0] = comment[0].Substring(0, 40);
                if (comment[1].Length > 40)
                    comment[1] = comment[1].Substring(0, 40);
                if (comment[2].Length > 40)
                    comment[2] = comment[2].Substring(0, 40);
                if (comment[3].Length > 40)
                    comment[3] = comment[3].Substring(0, 40);
                // Sensor2 and Sensor3 get a suffix so their files carry distinct serial numbers;
                // other sensors use the plain number.
                string serialNumber = SerialNumber.ToString();
                if (sensor == Sensor.Sensor2)
                {
                    serialNumber += "_2";
                }
                else if (sensor == Sensor.Sensor3)
                {
                    serialNumber += "_3";
                }
                // The start time is converted to local time for the file. A sensor without an
                // interval or start time throws here, after the file has already been created.
                ZenlaVo.Lib.DTAFile.Save(fs, dataToSave, this.intervals[(int) sensor], serialNumber, comment, this.startTimes[(int)sensor].ToLocalTime(), type);
            }
            return;
        }

        public void setDataFormat(Sensor sensor, DataFormat dataFormat)
        {
            this.dataFormats[(int)sensor] = dataFormat;
        }
        private void processSensorTimeStamp(Sensor sensor, Message message)
        {
            
            // Layout used here: byte 0 is the type, bytes 1..4 are big-endian seconds since the
            // epoch built below, byte 5 is the period code and byte 6 is the format code.
            int interval = ((MeasurementPeriod)message[5]).MeasurementPeriodToSeconds();
            this.setInterval(sensor, interval);
            this.setDataFormat(sensor, (DataFormat)message[6]);

            long seconds = DataLog.extractInt4(message, 1);
            DateTime absolutesStartTime = (new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(seconds);
            Console.WriteLine(absolutesStartTime.ToString());
            // With no values yet for the sensor, only the interval and format are recorded and the
            // start time is left as it was.
            if (!this.values.ContainsKey((int)sensor)) return;

            // The message time marks the last sample, so start = end - interval * (count - 1).
            // Example: end 12:00, interval 60 s, 11 values gives 11:50. This works only if the
            // message comes after that sensor's data in the stream.
            DateTime sensorStartTime = absolutesStartTime.AddSeconds(-interval * (this.values[(int)sensor].Count - 1));
            this.setTimeStamp(sensor, sensorStartTime);
        }
        /// <summary>
        /// Обработка логов.
        /// </summary>
        /// <param name="data"></param>
        public DataLog(List<byte[]> data, bool skipSpecialMessage, out int processedPages)
        {
            // Every dictionary starts empty; all state comes from the messages, in stream order.
            this.pages = new List<int>();
            this.values = new Dictionary<int, List<double>>();
            this.intervals = new Dictionary<int, int>();
            this.dataFormats = new Dictionary<int, DataFormat>();
            this.startTimes = new Dictionary<int, DateTime>();
            this.Location = "";
            this.comments = "";
            // Ends as the page number of the last data message seen, or 0 when there were none.
            processedPages = 0;
            int cnt = -1;
            foreach (Message message in getMessages(data))
            {
                cnt++;
                // An empty special message has no type byte and carries nothing, so it is skipped.
                if (message is SpecialMessage && message.Count > 0)
                {
                    // The tag and the last-measurement message are handled even when
                    // skipSpecialMessage is set; the tag becomes the Location as UTF-8 text.
                    if (message[0] == (byte)DataLogMessageType_e.Logger_Tag)
                    {
                        this.Location = Encoding.UTF8.GetString(message.GetRange(1, message.Count - 1).ToArray());
                    }
                    else
                    {
                        if (message[0] == (byte) DataLogMessageType_e.Logger_LastMeasurementDate)
                        {
                            // Bytes 1..4 give a reference time, and bytes 7..8, 9..10 and 11..12
                            // give big-endian offsets in seconds before it for the three sensors.
                            // Example: reference 3600 s and offset 600 gives epoch + 3000 s. An
                            // offset of 65535 sets the epoch itself instead.
                            var seconds = DataLog.extractInt4(message, 1);
                            var absolutesrctime = (new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(seconds);

                            var seconds_sensor1 = DataLog.extractInt2(message, 7);
                            if (seconds_sensor1 != 65535)
                                this.Sensor1LastMeasurementDate = absolutesrctime.AddSeconds(-seconds_sensor1);
                            else
                                this.Sensor1LastMeasurementDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            
                            var seconds_sensor2 = DataLog.extractInt2(message, 9);
                            if (seconds_sensor2 != 65535)
                                this.Sensor2LastMeasurementDate = absolutesrctime.AddSeconds(-seconds_sensor2);
                            else
                                this.Sensor2LastMeasurementDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                            var seconds_sensor3 = DataLog.extractInt2(message, 11);
                            if (seconds_sensor3 != 65535)
                                this.Sensor3LastMeasurementDate = absolutesrctime.AddSeconds(-seconds_sensor3);
                            else
                                this.Sensor3LastMeasurementDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        }
                        else if (!skipSpecialMessage)
                        {
                                
                            // Gives all four sensors the mission start as their start time, with
                            // interval codes at bytes 5, 7, 9 and 11 and format codes at 6, 8, 10
                            // and 12; later sensor-info messages can overwrite them.
                            if(message[0] == (byte)DataLogMessageType_e.Logger_StartTime)
                            {
                                var seconds = DataLog.extractInt4(message, 1);
                                var absolutesrctime = (new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(seconds);
                                this.MissionStartDate = absolutesrctime;
                                this.setTimeStamp(Sensor.BatterySensor, this.MissionStartDate.Value);
                                this.setTimeStamp(Sensor.Sensor1, this.MissionStartDate.Value);
                                this.setTimeStamp(Sensor.Sensor2, this.MissionStartDate.Value);
                                this.setTimeStamp(Sensor.Sensor3, this.MissionStartDate.Value);

                                this.setInterval(Sensor.BatterySensor, ((MeasurementPeriod)message[5]).MeasurementPeriodToSeconds());
                                this.setInterval(Sensor.Sensor1,       ((MeasurementPeriod)message[7]).MeasurementPeriodToSeconds());
                                this.setInterval(Sensor.Sensor2,       ((MeasurementPeriod)message[9]).MeasurementPeriodToSeconds());
                                this.setInterval(Sensor.Sensor3,       ((MeasurementPeriod)message[11]).MeasurementPeriodToSeconds());

                                this.setDataFormat(Sensor.BatterySensor, (DataFormat)message[6]);
                                this.setDataFormat(Sensor.Sensor1,       (DataFormat)message[8]);
                                this.setDataFormat(Sensor.Sensor2,       (DataFormat)message[10]);
                                this.setDataFormat(Sensor.Sensor3,       (DataFormat)message[12]);
                            }
                            else if(message[0] == (byte)DataLogMessageType_e.Logger_BattrySensorInfo)
                            {
                                this.processSensorTimeStamp(Sensor.BatterySensor, message);
                            }
                            else if(message[0] == (byte)DataLogMessageType_e.Logger_S1SensorInfo)
                            {
                                this.processSensorTimeStamp(Sensor.Sensor1, message);
                            }
                            else if(message[0] == (byte)DataLogMessageType_e.Logger_S2SensorInfo)
                            {
                                this.processSensorTimeStamp(Sensor.Sensor2, message);
                            }
                            else if(message[0] == (byte)DataLogMessageType_e.Logger_S3SensorInfo)
                            {
                                this.processSensorTimeStamp(Sensor.Sensor3, message);
                            }
                            else if(message[0] == (byte)DataLogMessageType_e.Logger_Comment)
                            {
                                // The comment text is the rest of the message as UTF-8; saveToDTA
                                // later spreads it over the file header lines.
                                this.comments = Encoding.UTF8.GetString(message.GetRange(1, message.Count - 1).ToArray());
                            }
                        }
                    }
                }
                else if (message is DataMessage)
                {
                    DataMessage data_message = message as DataMessage;
                    // Data messages whose first byte is below minDATA_0 add no values but still
                    // update processedPages.
                    if (data_message[0] >= (byte)DataLogMessageType_e.minDATA_0)
                    {
                        // Single reading: 3 bytes for DENC 1, 4 otherwise, and any other length
                        // throws.
                        if (data_message.DLEN == 0) // диапазоны 0 - 8
                        {
                            int len = 3;
                            if (data_message.DENC != 1)
                                len = 4;
                            if (data_message.Count != len)
                                throw new CorruptedLogException("Wrong length of record. #5");

                            this.addValue(data_message.SensorNumber, data_message.Value);
                        }
                        else if (data_message.DLEN == 1) // диапазоны 16 - 23
                        {
                            int len = 4;
                            if (data_message.DENC != 1)
                                len = 5;
                            if (data_message.Count != len)
                                throw new CorruptedLogException("Wrong length of record. #6");
                            // Repeat record: the byte after the value is a repeat count. Example:
                            // DENC 1 with count 5 adds the same value five times, and a count of 0
                            // adds nothing.
                            int RepeatCount = data_message.DENC == 1 ? data_message[3] : data_message[4];
                            for (int i = 0; i < RepeatCount; i++)
                            {
                                this.addValue(data_message.SensorNumber, data_message.Value);
                            }
                        }
                        else if (data_message.DLEN == 9) // диапазоны 24 - 31
                        {
                            int len = 5;
                            if (data_message.DENC != 1)
                                len = 6;
                            if (data_message.Count != len)
                                throw new CorruptedLogException("Wrong length of record. #8");
                            // Repeat record with a 16-bit big-endian count; high 1 and low 4 give
                            // 260 copies.
                            int high = data_message.DENC == 1 ? data_message[3] : data_message[4];
                            int low = data_message.DENC == 1 ? data_message[4] : data_message[5];
                            int RepeatCount = low + high * 256;
                            for (int i = 0; i < RepeatCount; i++)
                            {
                                this.addValue(data_message.SensorNumber, data_message.Value);
                            }
                        }
                        else if ((data_message.DLEN >= 2 && data_message.DLEN <= 8) ||
                                  data_message.DLEN == 10 || data_message.DLEN == 12) // диапазоны 1 - 7 и 9, 11
                        {
                            // Delta record: the absolute value is stored first, then the DLEN
                            // bytes after it are split by BitSplit, and each decoded step is added
                            // cumulatively to the running value before it is stored.
                            int len = data_message.DLEN + 3;
                            if (data_message.DENC != 1)
                                len = data_message.DLEN + 4;
                            if (data_message.Count != len)
                                throw new CorruptedLogException("Wrong length of record. #7");

                            this.addValue(data_message.SensorNumber, data_message.Value);
                            List<byte> bytes = new List<byte>();
                            for (int i = 0; i < data_message.DLEN; i++)
                            {
                                if (data_message.DENC == 1)
                                    bytes.Add(data_message[3 + i]);
                                else
                                    bytes.Add(data_message[4 + i]);
                            }
                            int counter = 0;
                            double value = data_message.Value;
                            foreach (var _value in ZenlaVo.Lib.Utilities.BitSplit(data_message.DLEN, bytes))
                            {
                                value += ZenlaVo.Lib.Utilities.ZenlavoInt2Int(data_message.DLEN, _value);
                                this.addValue(data_message.SensorNumber, value);
                                counter++;
                            }
                            // Exactly eight steps are required, so each delta record adds nine
                            // readings, matching the count in GetAmountOfMeasurements.
                            if (counter != 8)
                                throw new Exception();
                        }
                    }
                    processedPages = data_message.pageNumber;
                }
            }
        }

        /// <summary>
        /// Подсчитывает количество измерений логов.
        /// </summary>
        /// <param name="data">
        /// Сырые данные логов.
        /// </param>
        /// <returns>
        /// Количество измерений.
        /// </returns>
        public static int GetAmountOfMeasurements(List<byte[]> data)
        {
            // Repeats the constructor's length checks and expansion counts without storing
            // anything; any exception, including corrupt data or a page overrun, yields 0 instead
            // of a partial count.
            int amount = 0;
            try
            {
                foreach (Message message in getMessages(data))
                {
                    var data_message = message as DataMessage;
                    if (data_message != null)
                    {
                        if (data_message[0] >= (byte) DataLogMessageType_e.minDATA_0)
                        {
                            if (data_message.DLEN == 0) // диапазоны 0 - 8
                            {
                                int len = 3;
                                if (data_message.DENC != 1)
                                    len = 4;
                                if (data_message.Count != len)
                                    throw new CorruptedLogException("Wrong length of record. #1");
                                amount++;
                            }
                            else if (data_message.DLEN == 1) // диапазоны 16 - 23
                            {
                                int len = 4;
                                if (data_message.DENC != 1)
                                    len = 5;
                                if (data_message.Count != len)
                                    throw new CorruptedLogException("Wrong length of record. #2");
                                amount += data_message.DENC == 1 ? data_message[3] : data_message[4];
                            }
                            else if ((data_message.DLEN >= 2 && data_message.DLEN <= 8) ||
                                      data_message.DLEN == 10 || data_message.DLEN == 12) // диапазоны 1 - 7 и 9, 11
                            {
                                int len = data_message.DLEN + 3;
                                if (data_message.DENC != 1)
                                    len = data_message.DLEN + 4;
                                if (data_message.Count != len)
                                    throw new CorruptedLogException("Wrong length of record. #3");
                                // One absolute value plus eight deltas.
                                amount += 9;
                            }
                            else if (data_message.DLEN == 9) // диапазоны 24 - 31
                            {
                                int len = 5;
                                if (data_message.DENC != 1)
                                    len = 6;
                                if (data_message.Count != len)
                                    throw new CorruptedLogException("Wrong length of record. #4");
                                int high = data_message.DENC == 1 ? data_message[3] : data_message[4];
                                int low = data_message.DENC == 1 ? data_message[4] : data_message[5];
                                int RepeatCount = low + high * 256;
                                amount += RepeatCount;
                            }
                        }
                    }
                }
            }
            catch
            {
                return 0;
            }
            return amount;
        }

        /// <summary>
        /// Выборка с байте с битами (и конвертация в число)
        /// </summary>
        /// <param name="logData"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static long extractInt4(byte[] data, int offset)
        {
            // Big-endian 32-bit read into a long, so the result is never negative. Example: 00 00
            // 0E 10 gives 3600.
            return (((long)data[offset + 0]) << 24) + (((long)data[offset + 1]) << 16) + (((long)data[offset + 2]) << 8) + ((long)data[offset + 3]);
        }
        public static long extractInt4(List<byte> data, int offset)
        {
            return (((long)data[offset + 0]) << 24) + (((long)data[offset + 1]) << 16) + (((long)data[offset + 2]) << 8) + ((long)data[offset + 3]);
        }
        public static long extractInt2(List<byte> data, int offset)
        {
            // Big-endian 16-bit read; FF FF gives 65535, the value the constructor treats
            // specially.
            return (((long)data[offset + 0]) << 8) + ((long)data[offset + 1]);
        }
        public static uint extractInt3(byte[] logData, int offset)
        {
            // Big-endian 24-bit read; 01 00 02 gives 65538.
            return 0 + (uint)logData[offset + 0] * 256*256
                     + (uint)logData[offset + 1] * 256
                     + (uint)logData[offset + 2];
        }
        public static uint extractInt3(List<byte> logData, int offset)
        {
            return 0 + (uint)logData[offset + 0] * 256*256
                     + (uint)logData[offset + 1] * 256
                     + (uint)logData[offset + 2];
        }
        #region DataReader class

        /// <summary>
        /// Forward-only cursor over one page. Every read checks bounds first and throws rather than
        /// returning a partial result, and the position does not move when a read throws.
        /// </summary>
        public class DataReader
        {
            public DataReader(byte[] data)
            {
                this.data = data;
                this.len = this.data.Length;
            }

            public void Skip(int count)
            {
                if (pos + count > len)
                    throw new Exception("Unexpected end of stream.");
                pos += count;
            }

            public byte ReadByte()
            {
                if (pos + 1 > len)
                    throw new Exception("Unexpected end of stream.");
                return data[pos++];
            }

            public byte[] ReadBytes(int count)
            {
                if (pos + count > len)
                    throw new Exception("Unexpected end of stream.");
                byte[] res = new byte[count];
                Array.Copy(data, pos, res, 0, count);
                pos += count;
                return res;
            }

            /// <summary>
            /// True once the cursor reaches the page length; getMessages tests it only between
            /// messages, so a truncated message throws from a read instead.
            /// </summary>
            public bool IsEndOfStream { get { return pos >= len; } }

            private int pos;
            private byte[] data;
            private int len;
        } // public class DataReader

        #endregion // DataReader
    }

    public class DatalogSensor
    {
        public DatalogSensor() { }
    }

    public class DatalogObject
    {
        UInt32 serialNumber;
        string logId;
        /// <summary>
        /// Holds only the key pair; Location goes through the Database plug-in on every get and set
        /// and is not cached here.
        /// </summary>
        public DatalogObject(UInt32 serialNumber, string logId)
        {
            this.serialNumber = serialNumber;
            this.logId = logId;
        }
        public DateTime? LastMeasurement { get; set; }
        public string Location
        {
            get
            {
                // Looks up the Location parameter under this serial number and log id.
                return TempReport.API.PlugIns.Database.getLogsParameter(serialNumber, logId, "Location");
            }
            set
            {
                TempReport.API.PlugIns.Database.setLogsParameter(serialNumber, logId, "Location", value);
            }
        }
        public Dictionary<int, DatalogSensor> Sensors { get; set; }
    }
}
