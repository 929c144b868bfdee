namespace ClassesUsb {
    
    
    /// <summary>
    /// Alarm trigger state bitmap.
    /// </summary>
    [System.FlagsAttribute()]
    public enum AlarmFlags {
        
        /// <summary>
        /// Alarm 1 is triggered.
        /// </summary>
        [System.ComponentModel.Description("Is Alarm 1 Triggered")]
        IsAlarm1Triggered = 0x01,
        
        /// <summary>
        /// Alarm 2 is triggered.
        /// </summary>
        [System.ComponentModel.Description("Is Alarm 2 Triggered")]
        IsAlarm2Triggered = 0x02,
    }
    
    /// <summary>
    /// Measurement point used to trigger the alarm.
    /// </summary>
    public enum AlarmSource {
        
        /// <summary>
        /// Battery.
        /// </summary>
        [System.ComponentModel.Description("Battery")]
        Battery = 0,
        
        /// <summary>
        /// Sensor 1.
        /// </summary>
        [System.ComponentModel.Description("Sensor 1")]
        Sensor1 = 1,
        
        /// <summary>
        /// Sensor 2.
        /// </summary>
        [System.ComponentModel.Description("Sensor 2")]
        Sensor2 = 2,
        
        /// <summary>
        /// Sensor 3.
        /// </summary>
        [System.ComponentModel.Description("Sensor 3")]
        Sensor3 = 3,
        
        /// <summary>
        /// Sensor 1-2 Diff.
        /// </summary>
        [System.ComponentModel.Description("Sensor 1-2 Diff")]
        SensorsDiff = 32,
        
        /// <summary>
        /// Sensor difference module.
        /// </summary>
        [System.ComponentModel.Description("Sensor |1-2| Abs Diff")]
        SensorsAbsDiff = 33,
    }
    
    /// <summary>
    /// Represents the sample averaging.
    /// </summary>
    public enum Averaging {
        
        /// <summary>
        /// No averaging.
        /// </summary>
        [System.ComponentModel.Description("No Averaging")]
        NoAveraging = 0,
        
        /// <summary>
        /// 1/2.
        /// </summary>
        [System.ComponentModel.Description("1/2")]
        OneOf2 = 1,
        
        /// <summary>
        /// 1/4.
        /// </summary>
        [System.ComponentModel.Description("1/4")]
        OneOf4 = 2,
        
        /// <summary>
        /// 1/8.
        /// </summary>
        [System.ComponentModel.Description("1/8")]
        OneOf8 = 3,

        /// <summary>
        /// 1/16.
        /// </summary>
        [System.ComponentModel.Description("1/16")]
        OneOf16 = 4,

        /// <summary>
        /// 1/32.
        /// </summary>
        [System.ComponentModel.Description("1/32")]
        OneOf32 = 5,

        /// <summary>
        /// 1/64.
        /// </summary>
        [System.ComponentModel.Description("1/64")]
        OneOf64 = 6,
        
        /// <summary>
        /// 1/128.
        /// </summary>
        [System.ComponentModel.Description("1/128")]
        OneOf128 = 7,
    }
    
    /// <summary>
    /// Field Descriptors that are used for data exchange between the client and the WEC-01 logger.
    /// </summary>
    public enum BatchFields : byte {
        
        /// <summary>
        /// Field Descriptor: 0x01, type DateTime. Logger timestamp for mission and text strings.
        /// </summary>
        [ObjectType(typeof(System.Nullable<System.DateTime>))]
        [Serializer.w(Serializer.q.NullableDateTime01012001)]
        [System.ComponentModel.Description("Logger timestamp for mission and text strings")]
        FLD_INFO_TIMESTAMP = 1,
        
        /// <summary>
        /// Field Descriptor: 0x02, type DateTime. Logger timestamp for access control system.
        /// </summary>
        [ObjectType(typeof(System.Nullable<System.DateTime>))]
        [Serializer.w(Serializer.q.NullableDateTime01012001)]
        [System.ComponentModel.Description("Logger timestamp for access control system")]
        FLD_ACS_TIMESTAMP = 2,
        
        /// <summary>
        /// Field Descriptor: 0x03, type DateTime. Logger time.
        /// </summary>
        [ObjectType(typeof(System.DateTime))]
        [Serializer.w(Serializer.q.DateTime01012001)]
        [System.ComponentModel.Description("Logger time")]
        FLD_TIME = 3,
        
        /// <summary>
        /// Field Descriptor: 0x04. Logger software revision.
        /// </summary>
        [ObjectType(typeof(Revision))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Logger software revision")]
        FLD_SW_REV = 4,
        
        /// <summary>
        /// Field Descriptor: 0x05. Logger hardware revision.
        /// </summary>
        [ObjectType(typeof(Revision))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Logger hardware revision")]
        FLD_HW_REV = 5,
        
        /// <summary>
        /// Field Descriptor: 0x06. Logger bootloader revision.
        /// </summary>
        [ObjectType(typeof(Revision))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Logger bootloader revision")]
        FLD_BOOT_REV = 6,
        
        /// <summary>
        /// Field Descriptor: 0x07, type Byte. Logger type.
        /// </summary>
        [ObjectType(typeof(RFNodeType))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("Logger type")]
        FLD_NODE_TYPE = 7,
        
        /// <summary>
        /// Field Descriptor: 0x08, type Byte. RF signal strength. 
        /// </summary>
        [ObjectType(typeof(RSSI))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("RF signal strength")]
        FLD_RSSI = 8,
        
        /// <summary>
        /// Field Descriptor: 0x09. Combined ORRV and BATT indicators.
        /// </summary>
        [ObjectType(typeof(OrrvBatt))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Combined ORRV and BATT indicators")]
        FLD_ORRV_BATT = 9,
        
        /// <summary>
        /// Field Descriptor: 0x0A. Battery voltage in increments of 1/256 V. 
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Battery voltage")]
        FLD_BVOLT = 10,
        
        /// <summary>
        /// Field Descriptor: 0x0B. Sensor 1 value. 
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Sensor 1 value")]
        FLD_SNS1_VAL = 11,
        
        /// <summary>
        /// Field Descriptor: 0x0C. Sensor 2 value.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Sensor 2 value")]
        FLD_SNS2_VAL = 12,
        
        /// <summary>
        /// Field Descriptor: 0x0D. Sensor 3 value
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Sensor 3 value")]
        FLD_SNS3_VAL = 13,
        
        /// <summary>
        /// Field Descriptor: 0x0E. Sensor 1 description.
        /// </summary>
        [ObjectType(typeof(SensorTypeFormat))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Sensor 1 description")]
        FLD_SNS1_DESCR = 14,
        
        /// <summary>
        /// Field Descriptor: 0x0F. Sensor 2 description.
        /// </summary>
        [ObjectType(typeof(SensorTypeFormat))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Sensor 2 description")]
        FLD_SNS2_DESCR = 15,
        
        /// <summary>
        /// Field Descriptor: 0x10. Sensor 3 description.
        /// </summary>
        [ObjectType(typeof(SensorTypeFormat))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Sensor 3 description")]
        FLD_SNS3_DESCR = 16,
        
        /// <summary>
        /// Field Descriptor: 0x11. Sensor 1 logging period.
        /// </summary>
        [ObjectType(typeof(MeasurementPeriod))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("Sensor 1 logging period")]
        FLD_SNS1_PER = 17,
        
        /// <summary>
        /// Field Descriptor: 0x12. Sensor 2 logging period.
        /// </summary>
        [ObjectType(typeof(MeasurementPeriod))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("Sensor 2 logging period")]
        FLD_SNS2_PER = 18,
        
        /// <summary>
        /// Field Descriptor: 0x13. Sensor 3 logging period.
        /// </summary>
        [ObjectType(typeof(MeasurementPeriod))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("Sensor 3 logging period")]
        FLD_SNS3_PER = 19,
        
        /// <summary>
        /// Field Descriptor: 0x14. Number of pages in the log.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Number of pages in the log")]
        FLD_PAGES = 20,
        
        /// <summary>
        /// Field Descriptor: 0x15. Logger's RF Report settings.
        /// </summary>
        [ObjectType(typeof(RF_Reports))]
        [Serializer.w(Serializer.q.Struct)]
        [System.ComponentModel.Description("Logger's RF Report settings")]
        FLD_RF_REPORTS = 21,
        
        /// <summary>
        /// Field Descriptor: 0x16, type Byte. Mission status.
        /// </summary>
        [ObjectType(typeof(byte))]
        [Serializer.w(Serializer.q.Byte)]
        [System.ComponentModel.Description("Mission status")]
        FLD_LOGSTAT = 22,
        
        /// <summary>
        /// Field Descriptor: 0x17, type DateTime. Mission start time.
        /// </summary>
        [ObjectType(typeof(System.Nullable<System.DateTime>))]
        [Serializer.w(Serializer.q.NullableDateTime01012001)]
        [System.ComponentModel.Description("Mission start time")]
        FLD_STARTTIME = 23,
        
        /// <summary>
        /// Field Descriptor: 0x18. Number of logs - battery.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer4)]
        [System.ComponentModel.Description("Number of logs - battery")]
        FLD_BATLOG_CNT = 24,
        
        /// <summary>
        /// Field Descriptor: 0x19. Number of logs - sensor 1.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer4)]
        [System.ComponentModel.Description("Number of logs - sensor 1")]
        FLD_SNS1LOG_CNT = 25,
        
        /// <summary>
        /// Field Descriptor: 0x1A. Number of logs - sensor 2.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer4)]
        [System.ComponentModel.Description("Number of logs - sensor 2")]
        FLD_SNS2LOG_CNT = 26,

        /// <summary>
        /// Field Descriptor: 0x1B. Number of logs - sensor 3.
        /// </summary>
        [ObjectType(typeof(uint))]
        [Serializer.w(Serializer.q.Integer4)]
        [System.ComponentModel.Description("Number of logs - sensor 3")]
        FLD_SNS3LOG_CNT = 27,
        
        /// <summary>
        /// Field Descriptor: 0x1C. Domain access rights.
        /// </summary>
        [ObjectType(typeof(TempReport.API.Permissions))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Domain access rights")]
        FLD_DOMAIN_AR = 28,
        
        /// <summary>
        /// Field Descriptor: 0x1D. Password 1 access rights.
        /// </summary>
        [ObjectType(typeof(TempReport.API.Permissions))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Password 1 access rights")]
        FLD_PASS1_AR = 29,
        
        /// <summary>
        /// Field Descriptor: 0x1E. Password 2 access rights.
        /// </summary>
        [ObjectType(typeof(TempReport.API.Permissions))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Password 2 access rights")]
        FLD_PASS2_AR = 30,
        
        /// <summary>
        /// Field Descriptor: 0x1F. Password 3 access rights.
        /// </summary>
        [ObjectType(typeof(TempReport.API.Permissions))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Password 3 access rights")]
        FLD_PASS3_AR = 31,
        
        /// <summary>
        /// Field Descriptor: 0x20. Password 4 access rights.
        /// </summary>
        [ObjectType(typeof(TempReport.API.Permissions))]
        [Serializer.w(Serializer.q.Integer2)]
        [System.ComponentModel.Description("Password 4 access rights")]
        FLD_PASS4_AR = 32,
    }
    
    /// <summary>
    /// BatchStruct contains Batch Command parameters and is used to prepare a Batch Command
    /// for transmission to the WEC-01 logger. 
    /// </summary>
    public interface BatchStruct {
        
        /// <summary>
        /// Gets or sets a group for indirect addressing.
        /// </summary>
        byte Group {
            // Zero is the special group value. With group 0 the command addresses a single device
            // through NodeSerialID instead of a group.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets when group = 0, specify serial number for directly addressed devices.
        /// </summary>
		uint NodeSerialID {
            // Used only when Group is 0. For any other group the command is addressed indirectly
            // through the group.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets RF transmission power range.
        /// </summary>
        Range RFPower {
            // Takes a Range member. Its numeric values do not grow with power, so do not clamp or
            // compare them numerically.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets listening periods in 250 ms units.
        /// </summary>
        byte WakeupDiration {
            // Counts units of 250 ms. For example, 8 gives 2 s of listening and the byte maximum
            // of 255 gives 63.75 s.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the home domain or a password, whichever is greater.
        /// </summary>
        DomPass DomPass {
            // Selects how DomainOrPassword is read: 0 means domain, 1 means password.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets home domain or any available password.
        /// </summary>
        uint DomainOrPassword {
            // Read as a domain or as a password, depending on DomPass. The uint is passed on as
            // is.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets unless group = 0 & DomPass is password, or DomainOrPassword not known, specify any number
        /// other than 0 or 1. 
        /// </summary>
        byte BatchNumber {
            // Avoid 0 and 1 here except when Group is 0, DomPass is a password, or
            // DomainOrPassword is not known, as the summary above states.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the number of loggers allowed to wake within the current Batch Command
        /// positioning timeframe (as specified via PosPeriod).
        /// </summary>
        byte WkpRtrLim {
            // This caps how many loggers may wake within the positioning timeframe of the current
            // batch command.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the number of attempts per logger if it does not respond.
        /// </summary>
        byte NumberOfRetries {
            // Counts attempts made for each logger that does not respond. It does not count total
            // transmissions for the batch.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the current high resolution time stamp used in verification.
        /// </summary>
        System.DateTime InfoTimeStamp {
            // Used in verification, so set this to the current time before each batch.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the timestamp needed to change domain or passwords on the loggers.
        /// </summary>
        System.DateTime SecurityTimeStamp {
            // Needed when a batch changes the domain or passwords on the loggers.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current domain, a part of security transaction confirmation. 
        /// </summary>
		uint SecurityCheckDomain {
			// Part of the confirmation of a security transaction. Set it to the current domain,
			// not the new one.
			get;
			set;
		}
		
        /// <summary>
        /// Gets or sets the password #1, a part of confirmation. 
        /// </summary>
		uint SecurityCheckPassword1 {
			// Password 1 for the security confirmation, set together with the domain and the other
			// check passwords.
			get;
			set;
		}
		
        /// <summary>
        /// Gets or sets the password #2, a part of confirmation. 
        /// </summary>
		uint SecurityCheckPassword2 {
			// Password 2 for the security confirmation.
			get;
			set;
		}
		
        /// <summary>
        /// Gets or sets the password #3, a part of confirmation. 
        /// </summary>
		uint SecurityCheckPassword3 {
			// Password 3 for the security confirmation.
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the password #4, a part of confirmation. 
        /// </summary>
		uint SecurityCheckPassword4 {
			// Password 4 for the security confirmation. It matches FLD_PASS4_AR among the batch
			// fields.
			get;
			set;
		}
		
        /// <summary>
        /// Gets or sets the current logger time to synchronize the loggers with the server time. 
        /// </summary>
        System.DateTime NewDateTime {
            // The loggers' clocks are set to this value so they match the server time.
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a list of data fields to transmit from the logger to server's Batch Command queue. 
        /// </summary>
        BatchFields[] ReplyDescriptors {
            // The order of entries sets which fields the logger returns. Each entry is a
            // byte-backed BatchFields member, and its Serializer attribute decides how the reply
            // bytes for that field are decoded.
            get;
            set;
        }
    }
    
    /// <summary>
    /// Represents the battery impedance.
    /// </summary>
    public enum BatteryImpedance : int
    {
        /// <summary>
        /// The number in each name is the value times 20. For example, P140 = 7 and 7 × 20 = 140.
        /// Values run 0 to 15, so they fit in 4 bits.
        /// </summary>
        P0   = 0,
        P20  = 1,
        P40  = 2,
        P60  = 3,
        P80  = 4,
        P100 = 5,
        P120 = 6,
        P140 = 7,
        P160 = 8,
        P180 = 9,
        P200 = 10,
        P220 = 11,
        P240 = 12,
        P260 = 13,
        P280 = 14,
        /// <summary>
        /// 15 is the largest value, which is 15 × 20 = 300. A higher step would not fit in 4 bits.
        /// </summary>
        P300 = 15
    }

    /// <summary>
    /// Number of the Binary data block to read or write.
    /// </summary>
    public enum BinaryUDBNo {
        
        /// <summary>
        /// Volatile device info (equipment version, clock, battery preferences, measurement periods, etc.)
        /// </summary>
        [System.ComponentModel.Description("Device Info")]
        DeviceInfo = 1,

        /// <summary>
        /// Persistent device info (RF device ID, manufacturer's version, battery data, etc.)
        /// </summary>
        [System.ComponentModel.Description("Persistent Device Info")]
        PersistentDeviceInfo = 2,

        /// <summary>
        /// EEPROM partition map (describes what and where is written inside the EEPROM chip.)
        /// </summary>
        [System.ComponentModel.Description("EEPROM")]
        EEPROM = 3,

        /// <summary>
        /// Crash log from the last debugging session.
        /// </summary>
        [System.ComponentModel.Description("Crash Log")]
        CrashLog = 4,
    }
    
    /// <summary>
    /// Represents the ordering behaviour (e.g. on less than/greater than).
    /// </summary>
    public enum Comparison {
        
        /// <summary>
        /// Less than order behaviour.
        /// </summary>
        [System.ComponentModel.Description("Less Than")]
        LessThan = 0,
        
        /// <summary>
        /// Greater than order behaviour.
        /// </summary>
        [System.ComponentModel.Description("Greater Than")]
        GreaterThan = 1,
    }
    
    /// <summary>
    /// Represents the grace period from when the logger detects an alarm situation to the time the logger declares alarm.
    /// </summary>
    public enum CumulativeGrace {
        
        /// <summary>
        /// No cumulative alarm event.
        /// </summary>
        [System.ComponentModel.Description("Non-Cumulative")]
        NonCumulative = 0,
        
        /// <summary>
        /// 24 hour grace period.
        /// </summary>
        [System.ComponentModel.Description("24 hours")]
        Grace24Hours = 1,
        
        /// <summary>
        /// User-Defined period.
        /// </summary>
        [System.ComponentModel.Description("User-Defined period")]
        UserDefined = 2,
        
        /// <summary>
        /// Trigger until reset.
        /// </summary>
        [System.ComponentModel.Description("Infinite")]
        Infinite = 3,
    }

    /// <summary>
    /// Uint8 time period that defines grace timer used in Relative mode.
    /// </summary>
    public enum CumulativeGracePeriod : int {
        
        /// <summary>
        /// Until Reset.
        /// </summary>
        [System.ComponentModel.Description("Until Reset")]
        UntilReset = 255,
        
        /// <summary>
        /// 24 hr (default).
        /// </summary>
        [System.ComponentModel.Description("24 hr (default)")]
        Default = 0,
        
        /// <summary>
        /// 1 hr;
        /// </summary>
        [System.ComponentModel.Description("1 hr")]
        CumulativeFor1hr = 1,
        
        /// <summary>
        /// 2 hr.
        /// </summary>
        [System.ComponentModel.Description("2 hr")]
        CumulativeFor2hr = 2,
        
        /// <summary>
        /// 6 hr.
        /// </summary>
        [System.ComponentModel.Description("6 hr")]
        CumulativeFor6hr = 3,
        
        /// <summary>
        /// 12 hr.
        /// </summary>
        [System.ComponentModel.Description("12 hr")]
        CumulativeFor12hr = 4,
        
        /// <summary>
        /// 24 hr.
        /// </summary>
        [System.ComponentModel.Description("24 hr")]
        CumulativeFor24hr = 5,
        
        /// <summary>
        /// 48 hr.
        /// </summary>
        [System.ComponentModel.Description("48 hr")]
        CumulativeFor48hr = 6,
        
        /// <summary>
        /// 72 hr.
        /// </summary>
        [System.ComponentModel.Description("72 hr")]
        CumulativeFor72hr = 7,
        
        /// <summary>
		/// 2 weeks.
		/// </summary>
		[System.ComponentModel.Description("2 weeks")]
		CumulativeFor2w = 9,
        
        /// <summary>
        /// 1 month.
        /// </summary>
        [System.ComponentModel.Description("1 month")]
        CumulativeFor1m = 10,
        
        /// <summary>
		/// 2 months.
		/// </summary>
		[System.ComponentModel.Description("2 months")]
		CumulativeFor2m = 11,
		
        /// <summary>
		/// 3 month.
		/// </summary>
		[System.ComponentModel.Description("3 month")]
		CumulativeFor3m = 12,
		
        /// <summary>
        /// 6 month.
        /// </summary>
        [System.ComponentModel.Description("6 month")]
        CumulativeFor6m = 13,
        
        /// <summary>
        /// 12 month.
        /// </summary>
        [System.ComponentModel.Description("12 month")]
        CumulativeFor12m = 14,

        /// <summary>
        /// 1 week.
        /// </summary>
        [System.ComponentModel.Description("1 week")]
        CumulativeFor1w = 8,
    }
    
    
    /// <summary>
    /// Represents the logger data encoding.
    /// </summary>
    public enum DataFormat {
        
        /// <summary>
        /// No sensor.
        /// </summary>
        [System.ComponentModel.Description("No Sensor")]
        NoSensor = 0,

        /// <summary>
        /// Battery Voltage 10mV increments, range from 0 to 40.96 V
        /// </summary>
        [System.ComponentModel.Description("Voltage in 10mV increments, range from 0 to 40.96 V")]
        VOLT_10mV = 1,

        /// <summary>
        /// Temperature Sensor. -100 + Val / 10.0
        /// </summary>
        [System.ComponentModel.Description("Absolute temperature in 0.1C increments; 0 is -100C, 0x0FFF is +309.6 C")]
        TEMP_M100_P309 = 2,
        
        /// <summary>
        /// Humidity Sensor. Val / 10.0
        /// </summary>
        [System.ComponentModel.Description("Temperature compensated relative humidity in 0.1% increments")]
        RHUM_0_100 = 3,
        
        /// <summary>
        /// AC Current from 0 to 10A in 10mA steps
        /// </summary>
        [System.ComponentModel.Description("AC current from 0 to 10A in 10mA steps")]
        AC_CURR_0_10A = 4,

        /// <summary>
        /// Liquid sensor.
        /// </summary>
        [System.ComponentModel.Description("Relative coductivity of liquid, from 0% to 100% in 0.1% steps, valid range 0.1%..99.9%")]
        LIQUID_0_100 = 5,
        
        /// <summary>
        /// Temperature Sensor, 16Bit. -200.0 + Val / 100.0
        /// </summary>
        [System.ComponentModel.Description("16-bit absolute temperature in 0.01C increments; 1 is -201.99C, 0xFFFE is +453.34 C")]
        TEMP16_M202_P453 = 6,
        
        /// <summary>
        /// Temperature Sensor, 15Bit. -200.0 + Val / 50.0
        /// </summary>
        [System.ComponentModel.Description("15-bit absolute temperature in 0.02C increments; 1 is -201.98C, 0xFFFE is +453.34 C")]
        TEMP15_M202_P453 = 7,

        /// <summary>
        /// Thermistor raw
        /// </summary>
        [System.ComponentModel.Description("Raw 10-bit data from half bridge with 2.49 kOhm resistor")]
        RAW_THERM_YSI = 128,

        /// <summary>
        /// No sensor
        /// </summary>
        [System.ComponentModel.Description("No Sensor (FF)")]
        NoSensorFF = 255,
    }
    
    /// <summary>
    /// Represents whether a domain or a password is used.
    /// </summary>
    public enum DomPass {
        
        /// <summary>
        /// Value 0 means DomainOrPassword in BatchStruct holds the home domain.
        /// </summary>
        [System.ComponentModel.Description("Domain")]
        Domain = 0,
        
        /// <summary>
        /// Value 1 means DomainOrPassword holds a password.
        /// </summary>
        [System.ComponentModel.Description("Password")]
        Password = 1,
    }

    /// <summary>
    /// Output devices of the Dongle.
    /// </summary>
    public enum DongleOutputDevice : int {
        /// <summary>
        /// Each device index n matches bit 1 &lt;&lt; n in DongleStatusFlags. For example, FrontLed
        /// 0 maps to 0x01.
        /// </summary>
        [System.ComponentModel.Description("Front LED")]
        FrontLed = 0,

        /// <summary>
        /// Index 1 maps to status bit 0x02 (PCBLed).
        /// </summary>
        [System.ComponentModel.Description("PCB LED")]
        PCBLed = 1,

        /// <summary>
        /// Index 2 maps to status bit 0x04 (Buzzer). The relay has no index in this list.
        /// </summary>
        [System.ComponentModel.Description("Buzzer")]
        Buzzer = 2,
    }

    /// <summary>
    /// Bit settings in DongleStatus bitmap.
    /// </summary>
    [System.FlagsAttribute()]
    public enum DongleStatusFlags : int {
        /// <summary>
        /// These are bits, so several can be combined in one status value. For example, FrontLed
        /// with Buzzer is 0x01 | 0x04 = 0x05.
        /// </summary>
        [System.ComponentModel.Description("Front LED")]
        FrontLed = 0x01,

        /// <summary>
        /// Bit 1 corresponds to DongleOutputDevice.PCBLed (1 &lt;&lt; 1).
        /// </summary>
        [System.ComponentModel.Description("PCB LED")]
        PCBLed = 0x02,

        /// <summary>
        /// Bit 2 corresponds to DongleOutputDevice.Buzzer (1 &lt;&lt; 2).
        /// </summary>
        [System.ComponentModel.Description("Buzzer")]
        Buzzer = 0x04,

        /// <summary>
        /// The relay has a status bit but no entry in DongleOutputDevice.
        /// </summary>
        [System.ComponentModel.Description("Relay")]
        Relay = 0x08,

        /// <summary>
        /// Reported apart from Relay, so the commanded relay state and the feedback state can be
        /// told apart.
        /// </summary>
        [System.ComponentModel.Description("Relay Feedback")]
        RelayFeedback = 0x10,

        /// <summary>
        /// Bit 0x20 shows the result of the DongleWatchdogCommands sent to the dongle.
        /// </summary>
        [System.ComponentModel.Description("Is Watchdog working")]
        IsWatchDogWorking = 0x20,
    }

    /// <summary>
    /// RF Dongle watchdog contol commands.
    /// </summary>
    public enum DongleWatchdogCommands : int {
        /// <summary>
        /// Values 0 to 2 are command codes, not flags, so do not combine them.
        /// </summary>
        Disable = 0,
        Enable = 1,
        /// <summary>
        /// Restart is separate from Enable. Sending it does not change whether the watchdog is
        /// enabled.
        /// </summary>
        Restart = 2,
    }

    /// <summary>
    /// How long, if at all, to turn ON the Gateway's relay after trigger sets and during alarm.
    /// </summary>
    public enum GatewayRelayBehaviour {
        
        /// <summary>
        /// Values 0 to 7 fit in 3 bits. 0 leaves the relay off.
        /// </summary>
        [System.ComponentModel.Description("do not switch relay ON")]
        Off = 0,
        
        /// <summary>
        /// From here the values are codes, not minutes. For example, 1 means 1 min but 2 means 10
        /// min.
        /// </summary>
        [System.ComponentModel.Description("switch relay ON for 1 min")]
        OnFor1Min = 1,

        [System.ComponentModel.Description("switch relay ON for 10 min")]
        OnFor10Min = 2,

        [System.ComponentModel.Description("switch relay ON for 30 min")]
        OnFor30Min = 3,

        [System.ComponentModel.Description("switch relay ON for 2 hours")]
        OnFor2Hours = 4,

        [System.ComponentModel.Description("switch relay ON for 8 hours")]
        OnFor8Hours = 5,

        [System.ComponentModel.Description("switch relay ON for 24 hours")]
        OnFor24Hours = 6,
        
        /// <summary>
        /// 7 is the highest code and means the relay is never switched off by time.
        /// </summary>
        [System.ComponentModel.Description("switch relay ON forever")]
        ForeverOn = 7,
    }
    
    /// <summary>
    /// Represents time needs to pass between the 1st trigger and alarm declaration.
    /// </summary>
    public enum Grace {
        
        /// <summary>
        /// The values are indexes, not durations. To get a time, use a lookup table, not
        /// arithmetic. For example, _5_Min is 3, not 5.
        /// </summary>
        [System.ComponentModel.Description("Disabled")]
        Disabled = 0,
        
        /// <summary>
        /// Instant (1) is distinct from Disabled (0). The alarm stays active but has no grace time.
        /// </summary>
        [System.ComponentModel.Description("Instant")]
        Instant = 1,

        [System.ComponentModel.Description("2 Minutes")]
        _2_Min = 2,
        
        [System.ComponentModel.Description("5 Minutes")]
        _5_Min = 3,

        [System.ComponentModel.Description("10 Minutes")]
        _10_Min = 4,

        [System.ComponentModel.Description("30 Minutes")]
        _30_Min = 5,

        [System.ComponentModel.Description("1 Hour")]
        _1_Hour = 6,

        [System.ComponentModel.Description("2 Hours")]
        _2_Hours = 7,

        [System.ComponentModel.Description("6 Hours")]
        _6_Hours = 8,

        [System.ComponentModel.Description("12 Hours")]
        _12_Hours = 9,

        /// <summary>
        /// 10 is the top code and means 24 hours.
        /// </summary>
        [System.ComponentModel.Description("24 Hours")]
        _24_Hours = 10,
    }

    /// <summary>
    /// Number of the Logs data block to read.
    /// </summary>
    public enum LogsUDBNo {
        
        /// <summary>
        /// Pre-processed Power-Up Logs (periodic battery voltage measurements while logging missions pending)
        /// </summary>
        [System.ComponentModel.Description("Power-Up Logs")]
        PowerUpLogs = 1,

        /// <summary>
        /// Device's preferences update trace (dependent on the equipment standard)
        /// </summary>
        [System.ComponentModel.Description("Device Logs")]
        DeviceLogs = 2,

        /// <summary>
        /// Raw Data Logs (pre-processed measurements).
        /// </summary>
        [System.ComponentModel.Description("Data Logs")]
        DataLogs = 3,
    }
    
    /// <summary>
    /// Represents logging period.
    /// </summary>
    public enum MeasurementPeriod {
        /// <summary>
        /// Each value is an index sent as one byte in the FLD_SNS*_PER fields. 0 means the sensor
        /// is not logged.
        /// </summary>
        [System.ComponentModel.Description("Sensor Is Not Logged")]
        SensorIsNotLogged = 0,
        
        /// <summary>
        /// From here each code maps to a period through a table, not a formula. For example, code 3
        /// means 5 s and code 9 means 5 min.
        /// </summary>
        [System.ComponentModel.Description("1 Sec")]
        _1_Sec = 1,
        
        [System.ComponentModel.Description("2 Sec")]
        _2_Sec = 2,

        [System.ComponentModel.Description("5 Sec")]
        _5_Sec = 3,

        [System.ComponentModel.Description("10 Sec")]
        _10_Sec = 4,

        [System.ComponentModel.Description("15 Sec")]
        _15_Sec = 5,

        [System.ComponentModel.Description("30 Sec")]
        _30_Sec = 6,

        [System.ComponentModel.Description("1 Min")]
        _1_Min = 7,

        [System.ComponentModel.Description("2 Min")]
        _2_Min = 8,

        [System.ComponentModel.Description("5 Min")]
        _5_Min = 9,

        [System.ComponentModel.Description("10 Min")]
        _10_Min = 10,

        [System.ComponentModel.Description("15 Min")]
        _15_Min = 11,

        [System.ComponentModel.Description("30 Min")]
        _30_Min = 12,
        
        [System.ComponentModel.Description("1 Hour")]
        _1_Hour = 13,

        [System.ComponentModel.Description("2 Hours")]
        _2_Hours = 14,

        /// <summary>
        /// 15 is the highest code and means 6 hours. Any byte above 15 has no member.
        /// </summary>
        [System.ComponentModel.Description("6 Hours")]
        _6_Hours = 15,
    }

    /// <summary>
    /// Operations Available with the Password command.
    /// </summary>
    public enum PassCmd : int
    {
        /// <summary>
        /// Read access control data time stamp.
        /// </summary>
        [System.ComponentModel.Description("Read access control time stamp")]
        RD_ACS_TIMESTAMP = 0,

        /// <summary>
        /// Read domain access rights.
        /// </summary>
        [System.ComponentModel.Description("Read domain access rights")]
        RD_DOMAIN_AR = 1,

        /// <summary>
        /// Query which passwords set.
        /// </summary>
        [System.ComponentModel.Description("Query passsword access rights")]
        QRY_PASS = 2,

        /// <summary>
        /// Read access rights for password 0 (master)
        /// </summary>
        [System.ComponentModel.Description("Read access rights for master password")]
        RD_PASS_0_AR = 3,

        /// <summary>
        /// Read access rights for password 1 (if password set)
        /// </summary>
        [System.ComponentModel.Description("Read access rights for password 1")]
        RD_PASS_1_AR = 4,

        /// <summary>
        /// Read access rights for password 2 (if password set)
        /// </summary>
        [System.ComponentModel.Description("Read access rights for password 2")]
        RD_PASS_2_AR = 5,

        /// <summary>
        /// Read access rights for password 3 (if password set)
        /// </summary>
        [System.ComponentModel.Description("Read access rights for password 3")]
        RD_PASS_3_AR = 6,

        /// <summary>
        /// Set home domain.
        /// </summary>
        [System.ComponentModel.Description("Set home domain")]
        WR_DOMAIN = 8,

        /// <summary>
        /// Set access rights for home domain.
        /// </summary>
        [System.ComponentModel.Description("Set access rights for the home domain")]
        WR_DOMAIN_AR = 9,

        /// <summary>
        /// Set access rights for alien domains.
        /// </summary>
        [System.ComponentModel.Description("Set access rights for alien domains")]
        WR_ALIEN_AR = 10,

        /// <summary>
        /// Set password 0 (master).
        /// </summary>
        [System.ComponentModel.Description("Set/clear password 0 (master password)")]
        WR_PASS_0 = 11,

        /// <summary>
        /// Set password 1 and its access rights.
        /// </summary>
        [System.ComponentModel.Description("Set/clear password 1 and assign its access rights")]
        WR_PASS_1 = 12,

        /// <summary>
        /// Set password 2 and its access rights.
        /// </summary>
        [System.ComponentModel.Description("Set/clear password 2 and assign its access rights")]
        WR_PASS_2 = 13,

        /// <summary>
        /// Set password 3 and its access rights.
        /// </summary>
        [System.ComponentModel.Description("Set/clear password 3 and assign its access rights")]
        WR_PASS_3 = 14,
    }

    /// <summary>
    /// Available Prescript commands.
    /// </summary>
    public enum PrescriptCommand {
        
        /// <summary>
        /// Codes start at 0x01 and run without gaps to 0x10. Zero is not a command.
        /// </summary>
        [System.ComponentModel.Description("Ping")]
        Ping = 0x01,
        
        [System.ComponentModel.Description("Sleep")]
        Sleep = 0x02,
        
        [System.ComponentModel.Description("End Session")]
        EndSession = 0x03,

        [System.ComponentModel.Description("Lock")]
        Lock = 0x04,

        [System.ComponentModel.Description("Erase Info")]
        EraseInfo = 0x05,

        /// <summary>
        /// Sets the logger's transmit power. The levels it uses are the ones in the Range enum.
        /// </summary>
        [System.ComponentModel.Description("Set Transmit Power")]
        SetTransmitPower = 0x06,
        
        [System.ComponentModel.Description("RF Report")]
        RFReport = 0x07,

        [System.ComponentModel.Description("RF Datalog Report")]
        RFDatalogReport = 0x08,

        [System.ComponentModel.Description("Beep and Blink")]
        BeepAndBlink = 0x09,

        [System.ComponentModel.Description("Set Beep Tone")]
        SetBeepTone = 0x0A,

        /// <summary>
        /// One code is used for both stopping and running.
        /// </summary>
        [System.ComponentModel.Description("StopOrRun")]
        StopOrRun = 0x0B,

        [System.ComponentModel.Description("Clear Alarms")]
        ClearAlarms = 0x0C,
        
        [System.ComponentModel.Description("RF TX Test")]
        RFTXTest = 0x0D,

        [System.ComponentModel.Description("Calibrate")]
        Calibrate = 0x0E,

        [System.ComponentModel.Description("Rewrite Flash")]
        RewriteFlash = 0x0F,

        /// <summary>
        /// 0x10 is the highest code in this list.
        /// </summary>
        [System.ComponentModel.Description("Clear EEPROM")]
        ClearEEPROM = 0x10
    }
    
    /// <summary>
    /// Represents RF message behaviour when alarm is set.
    /// </summary>
    public enum RFMessageBehaviour {
        
        /// <summary>
        /// Values 0 to 7 fit in 3 bits. Each code stands for a count or a duration, not a number of
        /// minutes.
        /// </summary>
        [System.ComponentModel.Description("no RF messages on alarm")]
        Off = 0,
        
        /// <summary>
        /// Code 1 limits sending by count (3 times). The later codes limit it by time.
        /// </summary>
        [System.ComponentModel.Description("send alarm up to 3 times")]
        UpTo3Times = 1,
        
        [System.ComponentModel.Description("send alarm for up to 1 min")]
        UpTo1Minute = 2,

        [System.ComponentModel.Description("send alarm for up to 10 min")]
        UpTo10Minutes = 3,
        
        [System.ComponentModel.Description("send alarm for up to 1 hr")]
        UpTo1Hour = 4,

        [System.ComponentModel.Description("send alarm for up to 6 hr")]
        UpTo6Hours = 5,

        [System.ComponentModel.Description("send alarm for up to 24 hr")]
        UpTo24Hours = 6,

        /// <summary>
        /// 7 has no time limit. Sending continues until reception is confirmed.
        /// </summary>
        [System.ComponentModel.Description("keep sending alarm until reception confirmed")]
        UntilConfirmation = 7,
    }

    /// <summary>
    /// Represents all known RF node types.
    /// </summary>
    public enum RFNodeType {
        
        /// <summary>
        /// Unknown device.
        /// </summary>
        [System.ComponentModel.Description("Unknown")]
        Unknown = 0,
        
        /// <summary>
        /// Dongle WUSB-03.
        /// </summary>
        [System.ComponentModel.Description("Dongle WUSB-03")]
        DongleWUSB_03 = 1,
        
        /// <summary>
        /// Logger WEC-01.
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01")]
        LoggerWEC_01 = 2,
        
        /// <summary>
        /// USB cable USB-06.
        /// </summary>
        [System.ComponentModel.Description("USB Cable USB-06")]
        USBCable_USB_06 = 3,

        /// <summary>
        /// Pump logger PULOG-02.
        /// </summary>
        [System.ComponentModel.Description("Pump Logger PULOG-02")]
        PumpLogger_PULOG_02 = 4,

        /// <summary>
        /// Standard logger, Humidity/Temperature, external antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01-E")]
        Logger_WEC_01_E = 5,

        /// <summary>
        /// Standard logger, Humidity/Temperature, external antenna, with LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01-F")]
        Logger_WEC_01_F = 6,

        /// <summary>
        /// Standard logger, Temperature only, external antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01-C")]
        Logger_WEC_01_C = 7,

        /// <summary>
        /// Standard logger, Temperature only, external antenna, with LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01-A")]
        Logger_WEC_01_A = 8,

        /// <summary>
        /// Standard logger, Voltage only, external antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-01-V")]
        Logger_WEC_01_V = 9,

        /// <summary>
        /// Standard logger, 2 external sensors, external antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-02-P")]
        Logger_WEC_02_P = 10,
        
        /// <summary>
        /// Standard logger, 2 external sensors, external antenna, with LCD
        /// </summary>
        [System.ComponentModel.Description("Logger WEC-02-Q")]
        Logger_WEC_02_Q = 11,

        /// <summary>
        /// Measures Temperature and Humidity, internal (+external when specified) antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger W-816-E")]
        Logger_W_816_E = 12,

        /// <summary>
        /// Measures Temperature and Humidity, internal (+external when specified) antenna, with LCD
        /// </summary>
        [System.ComponentModel.Description("Logger W-816-F")]
        Logger_W_816_F = 13,

        /// <summary>
        /// Measures voltage, internal (+external when specified) antenna, no LCD
        /// </summary>
        [System.ComponentModel.Description("Logger W-816-P")]
        Logger_W_816_P = 14,

        /// <summary>
        /// Measures voltage, internal (+external when specified) antenna, with LCD
        /// </summary>
        [System.ComponentModel.Description("Logger W-816-Q")]
        Logger_W_816_Q = 15,
    }


    /// <summary>
    /// Represents RF signal strength levels.
    /// </summary>
    public enum RSSI {
        
        /// <summary>
        /// No Signal.
        /// </summary>
        [System.ComponentModel.Description("No Signal")]
        NoSignal = 0,
        
        /// <summary>
        /// +31 dBm.
        /// </summary>
        [System.ComponentModel.Description("+31 dBm")]
        RSSI_64 = 0x40,
        
        /// <summary>
        /// +63 dBm.
        /// </summary>
        [System.ComponentModel.Description("+63 dBm")]
        RSSI_128 = 0x80,
    }

    /// <summary>
    /// Represents RF power range.
    /// </summary>
    public enum Range {
        /// <summary>
        /// The numeric values do not follow power order. Private is the largest value (0x37), and
        /// Extreme (0x04) falls between VeryHigh (0x00) and High (0x10). Do not sort or compare
        /// these by value.
        /// </summary>
        [System.ComponentModel.Description("Private")]
        Private = 0x37,
        
        /// <summary>
        /// 0x30 sits just below Private's 0x37 and far from the other levels.
        /// </summary>
        [System.ComponentModel.Description("Low")]
        Low = 0x30,
        
        [System.ComponentModel.Description("Medium")]
        Medium = 0x20,
        
        [System.ComponentModel.Description("High")]
        High = 0x10,
        
        /// <summary>
        /// VeryHigh is 0x00, so a zero-filled field reads as VeryHigh.
        /// </summary>
        [System.ComponentModel.Description("Very High")]
        VeryHigh = 0x00,

        /// <summary>
        /// Extreme's value (0x04) is between VeryHigh (0x00) and High (0x10). Declaration order
        /// does not match numeric order.
        /// </summary>
        [System.ComponentModel.Description("Extreme")]
        Extreme = 0x04,
    };

    /// <summary>
    /// Represents the reset timer bitmap.
    /// </summary>
    [System.FlagsAttribute()]
    public enum ResetEvent {
        /// <summary>
        /// RST-timer output, a pulse generated 23 hours after trigger AT1 was set.
        /// </summary>
        [System.ComponentModel.Description("RST-timer output, a pulse generated 23 hours after trigger AT1 was set")]
        AT1_DLY = 0x01,

        /// <summary>
        /// RST-timer output, a pulse generated 23 hours after trigger AT2 was set.
        /// </summary>
        [System.ComponentModel.Description("RST-timer output, a pulse generated 23 hours after trigger AT2 was set")]
        AT2_DLY = 0x02,

        /// <summary>
        /// when trigger AT1 notification has been sent to RF.
        /// </summary>
        [System.ComponentModel.Description("when trigger AT1 notification has been sent to RF")]
        AT1_SENT = 0x04,

        /// <summary>
        /// when trigger AT2 notification has been sent to RF.
        /// </summary>
        [System.ComponentModel.Description("when trigger AT2 notification has been sent to RF")]
        AT2_SENT = 0x08,
    }

    /// <summary>
    /// Represents the reset timer settings.
    /// </summary>
    public enum ResetOption {
        /// <summary>
        /// both INH-timer and RST-timer are not used
        /// </summary>
        [System.ComponentModel.Description("both INH-timer and RST-timer are not used")]
        Off = 0,
        
        /// <summary>
        /// INH-timer set to 1 min, RST-timer is set to 23 hours
        /// </summary>
        [System.ComponentModel.Description("INH-timer set to 1 min, RST-timer is set to 23 hours")]
        INH1Min_RST23Hrs = 1,
        
        /// <summary>
        /// INH-timer set to 1 min, RST-timer is not used
        /// </summary>
        [System.ComponentModel.Description("INH-timer set to 1 min, RST-timer is not used")]
        INH1Min_RSTOff = 2,
    }
    
    /// <summary>
    /// Represents all possible scripts (commands and replies) used on the nodes. 
    /// The commands come in a few flavours - each flavour implies different retries, communication timeouts and actions. 
    /// </summary>
    public enum Script
    {
        /// <summary>
        /// Initial script that the RF nodes start with when transiting to the operating mode. 
        /// </summary>
        POWERUP_SCR         =  1
            
        ,
        
        /// <summary>
        /// Used when the user presses the button to cancel the reply they are expecting.
        /// </summary>
        ABORT_SCR           =  2
            
        ,
        
        /// <summary>
        /// First script where the return code generated on the previous script gets analysed.
        /// </summary>
        FINISH_SCR          =  3
            
        ,
        
        /// <summary>
        /// Prepares receiver and reception silence timer after a certain silence timer expired.
        /// </summary>
        SET_RX_SCR          =  4
            
        ,
        
        /// <summary>
        /// At this time only use is to listen to the wake-up command.
        /// </summary>
        LISTEN_SCR          =  5
            
        ,
        
        /// <summary>
        /// Request to collect the samples acquired by the device.
        /// </summary>
        COLLECT_CMD_SCR     =  6
        ,

        /// <summary>
        /// Reply to the collect samples request.
        /// </summary>
        COLLECT_RPLY_SCR    =  7
        ,

        /// <summary>
        /// Request to check the firmware/hardware revisions on the device.
        /// </summary>
        REV_CMD_SCR         =  8
        ,

        /// <summary>
        /// Reply to the REV command.
        /// </summary>
        REV_RPLY_SCR        =  9
        ,

        /// <summary>
        /// Request to check important status information from the device.
        /// </summary>
        STATUS_CMD_SCR      = 10
        ,

        /// <summary>
        /// Reply to the STATUS command.
        /// </summary>
        STATUS_RPLY_SCR     = 11
        ,

        /// <summary>
        /// Request to read serial number.
        /// </summary>
        SERNO_CMD_SCR       = 12
        ,

        /// <summary>
        /// Reply for the read serial number request.
        /// </summary>
        SERNO_RPLY_SCR      = 13
        ,

        /// <summary>
        /// Request to set a group for the device.
        /// </summary>
        GROUP_CMD_SCR       = 14
        ,

        /// <summary>
        /// Reply for the set group request
        /// </summary>
        GROUP_RPLY_SCR      = 15
        ,

        /// <summary>
        /// Request to read/set the device time.
        /// </summary>
        TIME_CMD_SCR        = 16
        ,

        /// <summary>
        /// Reply for the device time request.
        /// </summary>
        TIME_RPLY_SCR       = 17
        ,

        /// <summary>
        /// Request to trigger a mission.
        /// </summary>
        PRESCRIPT_CMD_SCR   = 18
        ,

        /// <summary>
        /// Reply for the trigger a mission request.
        /// </summary>
        PRESCRIPT_RPLY_SCR  = 19
        ,

        /// <summary>
        /// Request to read meta information off the device.
        /// </summary>
        UDB_RD_CMD_SCR      = 20
        ,

        /// <summary>
        /// Reply for the read meta information request.
        /// </summary>
        UDB_RD_RPLY_SCR     = 21
        ,

        /// <summary>
        /// Request to write meta information to the device.
        /// </summary>
        UDB_WR_CMD_SCR      = 22
        ,

        /// <summary>
        /// Reply for the write meta information request.
        /// </summary>
        UDB_WR_RPLY_SCR     = 23
        ,

        /// <summary>
        /// Request to read security information off the device.
        /// </summary>
        PASSWORD_CMD_SCR    = 24
        ,

        /// <summary>
        /// Reply for the read security information request.
        /// </summary>
        PASSWORD_RPLY_SCR   = 25
        ,

        /// <summary>
        /// Request to wakeup the device and take its first measurement.
        /// </summary>
        WAKEUP_CMD_SCR      = 26
        ,

        /// <summary>
        /// Reply for the wake-up.
        /// </summary>
        WAKEUP_RPLY_SCR     = 27
        ,

        /// <summary>
        /// Request to read alarm status.
        /// </summary>
        ALARM_CMD_SCR       = 28
        ,

        /// <summary>
        /// Reply for the read alarm status command.
        /// </summary>
        ALARM_RPLY_SCR      = 29
        ,

        /// <summary>
        /// Request to set RF report.
        /// </summary>
        RF_REPORT_CMD_SCR   = 30
        ,

        /// <summary>
        /// Reply for the set RF report command.
        /// </summary>
        RF_REPORT_RPLY_SCR  = 31
    }
    
    /// <summary>
    /// Represents sensor types encoded in sensor description.
    /// </summary>
    public enum SensorType {
        
        /// <summary>
        /// Disabled.
        /// </summary>
        [System.ComponentModel.Description("Disabled")]
        Disabled = 0,

        /// <summary>
        /// Battery.
        /// </summary>
        [System.ComponentModel.Description("Battery")]
        Battery = 1,
        
        /// <summary>
        /// Temperature Sensor.
        /// </summary>
        [System.ComponentModel.Description("Temperature")]
        Temperature = 2,
        
        /// <summary>
        /// Extended Temperature Sensor.
        /// </summary>
        [System.ComponentModel.Description("Temperature Ext")]
        TemperatureAux = 3,
        
        /// <summary>
        /// Humidity Sensor.
        /// </summary>
        [System.ComponentModel.Description("Humidity")]
        Humidity = 4,
        
        /// <summary>
        /// Extended Humidity Sensor.
        /// </summary>
        [System.ComponentModel.Description("Humidity Ext")]
        HumidityAux = 5,

        /// <summary>
        /// Current Sensor.
        /// </summary>
        [System.ComponentModel.Description("Current Sensor")]
        Current = 6,

        /// <summary>
        /// Liquid Sensor.
        /// </summary>
        [System.ComponentModel.Description("Liquid Sensor")]
        Liquid = 7,

        /// <summary>
        /// PT100 Temperature Sensor.
        /// </summary>
        [System.ComponentModel.Description("PT100 Temperature Sensor")]
        PT100Temp = 8,

        /// <summary>
        /// Data is not ready.
        /// </summary>
        [System.ComponentModel.Description("Wrong Report")]
        WrongReport = 255,
    }

    /// <summary>
    /// Sources of Alarm Preprocessor signals to invert
    /// </summary>
    [System.FlagsAttribute()]
    public enum Source {
        /// <summary>
        /// The low nibble holds the plain preprocessor bits. The inverted bit for preprocessor n is
        /// the plain bit shifted left by 4. For example, preprocessor 3 goes from 0x04 to 0x40.
        /// </summary>
        AlarmPreprocessor1 = 0x01,
        AlarmPreprocessor2 = 0x02,
        AlarmPreprocessor3 = 0x04,
        AlarmPreprocessor4 = 0x08,
        /// <summary>
        /// The high nibble starts here: 0x10 is 0x01 &lt;&lt; 4.
        /// </summary>
        InvertedAlarmPreprocessor1 = 0x10,
        InvertedAlarmPreprocessor2 = 0x20,
        InvertedAlarmPreprocessor3 = 0x40,
        InvertedAlarmPreprocessor4 = 0x80,
    }
         
    /// <summary>
    /// Devices whose task can be read
    /// </summary>
    public enum TasksUDBNo {
        /// <summary>
        /// Numbering starts at 1. Zero has no member.
        /// </summary>
        [System.ComponentModel.Description("EEPROM partition map")]
        EEPROMPartitionMap = 1,

        [System.ComponentModel.Description("Current Logger Task And Status")]
        CurrentLoggerTaskAndStatus = 2,

        /// <summary>
        /// 3 is the highest task block number in this list.
        /// </summary>
        [System.ComponentModel.Description("Current alarm task")]
        CurrentAlarmTask = 3,
    }
}
