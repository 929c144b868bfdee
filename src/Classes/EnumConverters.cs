namespace Classes {
    
    
    /// <summary>
    /// Name of the Text string to read or write.
    /// </summary>
    public enum TextUDBNo {
        
        /// <summary>
        /// Manufacturer Company Name
        /// </summary>
        [System.ComponentModel.Description("Manufacturer Company Name")]
        ManufacturerCompanyName = 1,
        
        /// <summary>
        /// Manufacturer Address.
        /// </summary>
        [System.ComponentModel.Description("Manufacturer Address")]
        ManufacturerAddress = 2,
        
        /// <summary>
        /// Manufacturer's URL.
        /// </summary>
        [System.ComponentModel.Description("Manufacturer URL")]
        ManufacturerURL = 3,
        
        /// <summary>
        /// Manufacturer's email address.
        /// </summary>
        [System.ComponentModel.Description("Manufacturer E-Mail")]
        ManufacturerEMail = 4,
        
        /// <summary>
        /// Manufacturer's telephone number.
        /// </summary>
        [System.ComponentModel.Description("Manufacturer Telephone")]
        ManufacturerTelephone = 5,
        
        /// <summary>
        /// Device model name.
        /// </summary>
        [System.ComponentModel.Description("Device Model Name")]
        DeviceModelName = 6,
        
        /// <summary>
        /// Owner's (usually logger's user's) name.
        /// </summary>
        [System.ComponentModel.Description("Owner Name")]
        OwnerName = 17,
        
        /// <summary>
        /// Owner's (usually logger's user's) address.
        /// </summary>
        [System.ComponentModel.Description("Owner Address")]
        OwnerAddress = 18,
        
        /// <summary>
        /// Owner's (usually logger's user's) URL
        /// </summary>
        [System.ComponentModel.Description("Owner URL")]
        OwnerURL = 19,
        
        /// <summary>
        /// Owner's (usually logger's user's) e-mail address.
        /// </summary>
        [System.ComponentModel.Description("Owner E-Mail")]
        OwnerEMail = 20,
        
        /// <summary>
        /// Owner's (usually logger's user's) phone number.
        /// </summary>
        [System.ComponentModel.Description("Owner Telephone")]
        OwnerTelephone = 21,
        
        /// <summary>
        /// Owner's (usually logger's user's) user ID in the logger company database.
        /// </summary>
        [System.ComponentModel.Description("Owner User ID")]
        OwnerUserID = 22,
        
        /// <summary>
        /// Logger's location (optional).
        /// </summary>
        [System.ComponentModel.Description("Device Location")]
        DeviceLocation = 32,
        
        /// <summary>
        /// Logger's name (optional).
        /// </summary>
        [System.ComponentModel.Description("Device Name")]
        DeviceName = 33,
        
        /// <summary>
        /// Logger comments (optional).
        /// </summary>
        [System.ComponentModel.Description("Log Comments")]
        LogComments = 35,
        
        /// <summary>
        /// Alarm 1 message.
        /// </summary>
        [System.ComponentModel.Description("Alarm 1 Message")]
        Alarm1Message = 36,
        
        /// <summary>
        /// Alarm 2 message.
        /// </summary>
        [System.ComponentModel.Description("Alarm 2 Message")]
        Alarm2Message = 37,
        
        /// <summary>
        /// Password 1 comment.
        /// </summary>
        [System.ComponentModel.Description("Password 1 Comment")]
        Password1Comment = 38,
        
        /// <summary>
        /// Password 2 comment.
        /// </summary>
        [System.ComponentModel.Description("Password 2 Comment")]
        Password2Comment = 39,
        
        /// <summary>
        /// Password 3 comment.
        /// </summary>
        [System.ComponentModel.Description("Password 3 Comment")]
        Password3Comment = 40,
    }
    
    /// <summary>
    /// User Data Block (UDB) type.
    /// </summary>
    public enum UDBType {
        
        /// <summary>
        /// User Data Blocks (1, .., 63) with various text strings that can be changed at user's choice.
        /// </summary>
        [System.ComponentModel.Description("Text Data")]
        TextData = 1,
        
        /// <summary>
        /// User Data Blocks (1, .., 7) with non-text data.
        /// </summary>
        [System.ComponentModel.Description("Binary Data")]
        BinaryData = 2,
        
        /// <summary>
        /// User Data Blocks (1, .., 5) with security data.
        /// </summary>
        [System.ComponentModel.Description("Security Data")]
        SecurityData = 3,
        
        /// <summary>
        /// Task data.
        /// </summary>
        [System.ComponentModel.Description("Tasks")]
        Tasks = 4,
        
        /// <summary>
        /// Log data.
        /// </summary>
        [System.ComponentModel.Description("Logs")]
        Logs = 5,
    }
    
    /// <summary>
    /// Indicates the mode the Overwrite Protection option is in.
    /// </summary>
    public enum WrapAroundState {
        
        /// <summary>
        /// Zero means overwrite protection is off. Bit 0 is set in exactly the two enabled states
        /// (1 and 3). Bit 1 is set in exactly the two later states (2 and 3), so the value can be
        /// read as two flags.
        /// </summary>
        Disabled = 0,
        
        /// <summary>
        /// Enabled is 1, so bit 0 alone set means overwrite protection is on and has not yet acted.
        /// </summary>
        Enabled = 1,
        
        /// <summary>
        /// Value 2 has bit 1 set and bit 0 clear. Protection is off, and the state records that the
        /// memory has filled.
        /// </summary>
        DisabledMemoryIsFull = 2,
        
        /// <summary>
        /// Value 3 is Enabled (1) combined with bit 1 (2). Keep this value if the states are
        /// renumbered, so that testing bit 0 still finds every enabled state.
        /// </summary>
        EnabledTriggered = 3,
    }
}
