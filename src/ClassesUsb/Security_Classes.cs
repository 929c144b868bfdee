/*
 * Describes the wire layouts of the security batch command 0x45 and of a password-comment prompt
 * as property bags whose Field attributes tell the Serializer library how wide each value is and
 * how it is encoded. The read and write requests share an identical leading block, from the
 * command byte through the reply descriptors, and differ only in their optional tail. The read
 * form ends with a type byte of 5 and two constant bytes, while the write form carries type 6
 * followed by a mask, the domain, four passwords with their permissions and four length-prefixed
 * comments. Fixed values are getter-only properties, so callers cannot change them; callers fill
 * the settable properties and hand the object to the serializer.
 */
#region Using directives
using System;
using TempReport.API;
using TransportLayer;
using Serializer;
#endregion

#region ClassesUsb.ServFuncHeader

namespace ClassesUsb
{
    /// Command 0x45 - security batch request
    /// 
    /// INPUT:
    ///  1. Group - command group
    ///  2. Serial - current device serial ID
    ///  3. Rf Pow - RF power
    ///  4. Wak Dur - wake-up duration
    ///  5. Dom/Pass
    ///  6. Dom/Passw value
    ///  7. Batch number
    ///  8. WKP Rtr Lim - transmitter retries limit?
    ///  9. Max Rtry - maximum number of retries before failing to send command to transmitter
    /// 10. Time stamp
    /// 11. Security time stamp
    /// 12. Domain
    /// 13. Pass 0
    /// 14. Pass 1
    /// 15. Pass 2
    /// 16. Pass 3
    /// 17. New time

    public class ReadSecurityBatchRequest : ServFuncHeader, ISerializable
    {
        /// <summary>
        /// Getter-only, so every read request carries 0x45; the write request returns the same
        /// value, so the command byte alone does not tell the two forms apart.
        /// </summary>
        [Field(FieldType.Byte)]
        public byte Command
        {
            get { return 0x45; }
        }       
        [Field(FieldType.Byte)]
        public byte Group { get; set; }
        /// <summary>
        /// Declared as a three-byte field, unlike the four-byte domain and password values.
        /// </summary>
        [Field(FieldType.Integer3)]
        public uint NodeSerialID { get; set; }
        [Field(FieldType.Byte)]
        public RFPowerLevel RFPower { get; set; }
        [Field(FieldType.Byte)]
        public byte WakeupDiration { get; set; }
        [Field(FieldType.Byte)]
        public DomPassType DomPass { get; set; }
        /// <summary>
        /// Read together with DomPass, which states whether this value is a domain or a password.
        /// </summary>
        [Field(FieldType.Integer4)]
        public uint DomainOrPassword { get; set; }
        [Field(FieldType.Byte)]
        public byte BatchNumber { get; set; }
        [Field(FieldType.Byte)]
        public byte WkpRtrLim { get; set; }
        [Field(FieldType.Byte)]
        public byte NumberOfRetries { get; set; }
        [Field(FieldType.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        /// <summary>
        /// Time stamp of the last terminal-initiated security changes (date and time). 
        /// </summary>
        [Field(FieldType.DateTime01012001)]
        public DateTime SecurityTimeStamp { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckDomain { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword1 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword2 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword3 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword4 { get; set; }
        [Field(FieldType.DateTime01012001)]
        public DateTime NewDateTime { get; set; }
        /// <summary>
        /// Length-prefixed array that sits between the fixed block and the optional part in both
        /// request forms.
        /// </summary>
        [Field(FieldType.LengthAndBytes)]
        public ReplyDescriptor[] ReplyDescriptors { get; set; }

        #region Optinal part

        /// <summary>
        /// Constant 5 marks the read-form optional part; the write request puts 6 in the same
        /// position and follows it with a different tail.
        /// </summary>
        [Field(FieldType.Byte)]
        public byte OptionalFieldType
        {
            get { return 5; }
        }       

        /// <summary>
        /// Fixed bytes that complete the read-form optional part; callers cannot set them.
        /// </summary>
        [Field(FieldType.Byte)]
        public byte StaticByte1
        {
            get { return 0x0E;}
        }        
        [Field(FieldType.Byte)]
        public byte StaticByte2
        {
            get { return 0x3F; }
        }

        #endregion
    }

    /// <summary>
    /// Write counterpart of the read request: same leading fields and command byte, but the
    /// optional part carries new security settings instead of two constant bytes.
    /// </summary>
    public class WriteSecurityBatchRequest : ServFuncHeader, ISerializable
    {
        [Field(FieldType.Byte)]
        public byte Command
        {
            get { return 0x45; }
        }

        [Field(FieldType.Byte)]
        public byte Group { get; set; }
        [Field(FieldType.Integer3)]
        public uint NodeSerialID { get; set; }
        [Field(FieldType.Byte)]
        public RFPowerLevel RFPower { get; set; }
        [Field(FieldType.Byte)]
        public byte WakeupDiration { get; set; }
        [Field(FieldType.Byte)]
        public DomPassType DomPass { get; set; }
        [Field(FieldType.Integer4)]
        public uint DomainOrPassword { get; set; }
        [Field(FieldType.Byte)]
        public byte BatchNumber { get; set; }
        [Field(FieldType.Byte)]
        public byte WkpRtrLim { get; set; }
        [Field(FieldType.Byte)]
        public byte NumberOfRetries { get; set; }
        [Field(FieldType.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        /// <summary>
        /// Time stamp of the last terminal-initiated security changes (date and time). 
        /// </summary>
        [Field(FieldType.DateTime01012001)]
        public DateTime SecurityTimeStamp { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckDomain { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword1 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword2 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword3 { get; set; }
        [Field(FieldType.Integer4)]
        public uint SecurityCheckPassword4 { get; set; }
        [Field(FieldType.DateTime01012001)]
        public DateTime NewDateTime { get; set; }
        [Field(FieldType.LengthAndBytes)]
        public ReplyDescriptor[] ReplyDescriptors { get; set; }

        #region Optinal part

        [Field(FieldType.Byte)]
        public byte OptionalFieldType
        {
            get { return 6; }
        }

        /// <summary>
        /// Set by the caller; nothing in this class ties its bits to the fields that follow.
        /// </summary>
        [Field(FieldType.Byte)]
        public byte Mask { get; set; }
        [Field(FieldType.Integer4)]
        public uint Domain { get; set; }
        /// <summary>
        /// Access rights are two-byte Permissions values, while the domain and passwords are four
        /// bytes; each password is followed directly by its own rights.
        /// </summary>
        [Field(FieldType.Integer2)]
        public Permissions DomainAccessRights { get; set; }
        [Field(FieldType.Integer2)]
        public Permissions AlienDomainAccessRights { get; set; }
        [Field(FieldType.Integer4)]
        public uint Password0 { get; set; }
        [Field(FieldType.Integer2)]
        public Permissions Password0AccessRights { get; set; }
        [Field(FieldType.Integer4)]
        public uint Password1 { get; set; }
        [Field(FieldType.Integer2)]
        public Permissions Password1AccessRights { get; set; }
        [Field(FieldType.Integer4)]
        public uint Password2 { get; set; }
        [Field(FieldType.Integer2)]
        public Permissions Password2AccessRights { get; set; }
        [Field(FieldType.Integer4)]
        public uint Password3 { get; set; }
        [Field(FieldType.Integer2)]
        public Permissions Password3AccessRights { get; set; }
        /// <summary>
        /// Each comment gets its own length prefix, so the four can differ in size; all of them
        /// follow the last password rather than sitting next to their password.
        /// </summary>
        [Field(FieldType.LengthAndBytes)]
        public byte[] Password0Comment { get; set; }
        [Field(FieldType.LengthAndBytes)]
        public byte[] Password1Comment { get; set; }
        [Field(FieldType.LengthAndBytes)]
        public byte[] Password2Comment { get; set; }
        [Field(FieldType.LengthAndBytes)]
        public byte[] Password3Comment { get; set; }

        #endregion

    }

    /// <summary>
    /// Unlike the two requests, this class does not implement ISerializable and has no command
    /// byte; its last field nests a PasswordCommentAnswer as a structure.
    /// </summary>
    public class PasswordCommentPromt : ServFuncHeader
    {
        [Field(FieldType.Byte)]
        public byte RepNo { get; set; }
        [Field(FieldType.Integer3)]
        public uint Serial { get; set; }
        [Field(FieldType.DateTime01012001)]
        public DateTime InfoTimeStamp { get; set; }
        /// <summary>
        /// Held as uint but declared as a two-byte field, as are Len and Cnt.
        /// </summary>
        [Field(FieldType.Integer2)]
        public uint MsgCnt { get; set; }
        [Field(FieldType.Integer2)]
        public uint Len { get; set; }
        [Field(FieldType.Integer2)]
        public uint Cnt { get; set; }
        /// <summary>
        /// Eight reserved bytes; the constructor leaves this array unset.
        /// </summary>
        [Field(FieldType.ReservedBytes, 8)]
        public byte[] UDBHeader { get; set; }
        [Field(FieldType.Struct)]
        public PasswordCommentAnswer Data { get; set; }

        /// <summary>
        /// Fills only the report number, serial and answer; the timestamp, counters and reserved
        /// header keep their defaults (DateTime.MinValue, zero and null) unless set afterwards.
        /// </summary>
        public PasswordCommentPromt(uint serial, byte promtId, PasswordCommentAnswer answer)
        {
            RepNo = promtId;
            Data = answer;
            Serial = serial;
        }
    }
}
#endregion
