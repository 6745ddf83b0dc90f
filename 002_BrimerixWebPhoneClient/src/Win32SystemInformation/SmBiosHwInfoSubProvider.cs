/*
 * Reads the raw SMBIOS firmware table through the Windows GetSystemFirmwareTable call and turns it
 * into a system summary and a list of processor summaries. LoadSmBiosTables fetches the buffer
 * with two calls, RawSMBIOSData strips its 8-byte header, and ParseSmBiosTables walks the
 * structures one after another with BaseSmBiosTable.Parse, which splits each one into its 4-byte
 * header, its formatted bytes and its trailing string table. Structures of type 1, 4 and 131 are
 * then handed to ConvertTo, which builds the matching subclass and runs its overridden
 * ParseRawData over the formatted bytes. The results are kept in static fields filled by the first
 * successful load, and GetSystemInfo and GetCPUInfos both read from that cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Brimerix.UiCommon;

namespace Brimerix.WebPhoneClient.Win32SystemInformation
{
    /// <summary>
    /// Holds only static state and static entry points. The nested table classes do the byte-level
    /// decoding, and the two public functions only copy fields out of the tables cached by the
    /// first successful load, so a caller never touches the raw firmware buffer directly.
    /// </summary>
    public class SmBiosHwInfoSubProvider
    {
        #region "Public data types"

        /// <summary>
        /// Summary returned by GetSystemInfo, filled from the first parsed Type 1 structure. IsVPro
        /// is not read from any field; it is true only when a Type 131 structure was found and
        /// passed its own parsing, including its identifier check.
        /// </summary>
        public class SystemInfo
        {
            public String Vendor { get; set; }
            public String Model { get; set; }
            /// <summary>
            /// Comes from SkuNumber, which stays null when the Type 1 structure ends before the SKU
            /// string index, because that part of its parse is optional.
            /// </summary>
            public String SKU { get; set; }
            /// <summary>
            /// Nullable only by type; GetSystemInfo always assigns true or false from whether
            /// Type131Table is non-null.
            /// </summary>
            public bool? IsVPro { get; set; }
        }

        /// <summary>
        /// One instance is built per stored Type 4 structure, and only structures whose processor
        /// type is CENTRAL_PROCESSOR are stored, so sockets for math, video or other processor
        /// types never show up here.
        /// </summary>
        public class CPUInfo
        {
            public String Vendor { get; set; }
            /// <summary>
            /// Holds the enum member name of the resolved family. For a family value with no named
            /// member, Enum.ToString yields the number as decimal text instead, and the value is
            /// null when the family byte was never read.
            /// </summary>
            public String Generation { get; set; }
            /// <summary>
            /// The resolved SMBIOS family number, already taking the 0xFE indirection into account,
            /// so a value above 0xFF here came from the two-byte ProcessorFamily2 field.
            /// </summary>
            public uint? SmBiosFamilyId { get; set; }
            public String Version { get; set; }
            /// <summary>
            /// Both derived ids are decoded from the low 32 bits of the SMBIOS ProcessorId by the
            /// two static helpers below, and are null when ProcessorId is null.
            /// </summary>
            public uint? X86CpuidFamilyId { get; set; } // Computed, not from SMBIOS
            public uint? X86CpuidModelId { get; set; } // Computed, not from SMBIOS
            /// <summary>
            /// Taken from Type4SmBiosTable.CoreCount, which already switches to the two-byte
            /// CoreCount2 field when the one-byte count is 0xFF.
            /// </summary>
            public uint? CoreCount { get; set; }

            /// <summary>
            /// Decodes the family number from the processor signature held in the low 32 bits.
            /// Example: low bits 0x000906EA give base family (0x906EA &gt;&gt; 8) &amp; 0xF = 6,
            /// which is returned as is; low bits 0x00A20F10 give base family 0xF, so the extended
            /// family (0x00A00000 &gt;&gt; 20) = 0xA is added, returning 0x19.
            /// </summary>
            public static uint? GetX86FamilyId(ulong? processorId)
            {
                if (!processorId.HasValue)
                {
                    return null;
                }
                // Only the low 32 bits are decoded; the upper half of the 64-bit ProcessorId is
                // masked off and never read by either helper.
                var processorIdValue = (uint)(processorId & 0xffffffff);

                // Intel® 64 and IA-32 Architectures Software Developer's Manual,
                // Volume 2 (2A, 2B, 2C & 2D): Instruction Set Pt.1 (January 2016 rev);
                // Table 3-5, Chapter 3

                var baseFamilyId = (processorIdValue >> 8) & 0xf; // Bit[11:8]
                // The extended family bits only count when the base family is 0xF; for any other
                // base family they are ignored even when set, and the sum is formed by addition,
                // not by a bitwise OR.
                if (baseFamilyId != 0xf)
                {
                    return baseFamilyId;
                }
                var extendedFamilyId = (processorIdValue & 0x0FF00000) >> 20; // Bit[27:20]
                return extendedFamilyId + baseFamilyId;
            }

            /// <summary>
            /// Decodes the model number from the same 32-bit signature. Example: 0x000906EA has
            /// base family 6 and base model (0x906EA &gt;&gt; 4) &amp; 0xF = 0xE; the extended
            /// model (0x90000 &gt;&gt; 12) = 0x90 is ORed in, giving 0x9E. For a base family other
            /// than 6 or 0xF only the base model nibble is returned.
            /// </summary>
            public static uint? GetX86ModelId(ulong? processorId)
            {
                if (!processorId.HasValue)
                {
                    return null;
                }
                var processorIdValue = (uint)(processorId & 0xffffffff);

                // Intel® 64 and IA-32 Architectures Software Developer's Manual,
                // Volume 2 (2A, 2B, 2C & 2D): Instruction Set Pt.1 (January 2016 rev);
                // Table 3-5, Chapter 3

                var baseFamilyId = (processorIdValue >> 8) & 0xf; // Bit[11:8]
                var baseModelId = (processorIdValue >> 4) & 0xf; //Bit[7:4]
                // Shifting bits 19:16 right by 12 instead of 16 lands them at bits 7:4, directly
                // above the base model nibble, so the OR builds an 8-bit model number without any
                // overlap.
                if (baseFamilyId == 0x6 || baseFamilyId == 0xf)
                {
                    var extendedModelId = (processorIdValue & 0x000F0000) >> 12; //Bit[19:16]
                    return extendedModelId | baseModelId;
                }
                return baseModelId;
            }
        }

        #endregion

        #region "Private data types"

        /// <summary>
        /// Generic SMBIOS structure: the static Parse reads one structure from the shared stream,
        /// and ConvertTo re-parses it as a typed subclass. Subclasses only override Type and
        /// ParseRawData and read their fields from RawData and stringTable, which the base class
        /// fills.
        /// </summary>
        public class BaseSmBiosTable
        {
            /// <summary>
            /// Builds a fresh T only to learn its expected Type, then copies the header, the
            /// formatted bytes and the string table into it and lets it decode them. Returns null,
            /// via default(T), when the type byte differs or when ParseRawData reports failure;
            /// callers treat null as a skipped structure.
            /// </summary>
            public T ConvertTo<T>() where T : BaseSmBiosTable, new()
            {
                var t = new T();
                // Here Type is the byte read from the stream, while t.Type is the constant from
                // the subclass override, so this compares what was parsed with what T handles.
                if (Type != t.Type)
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to convert to derived SmBiosTable type={Type}, expected type={t.Type}");
                    return default(T);
                }
                t.Length = Length;
                t.Handle = Handle;
                t.RawData = RawData;
                // The string table must be in place before ParseRawData runs, because every
                // ParseString call in the subclasses indexes into it; swapping these steps would
                // make each string lookup fail.
                t.stringTable = stringTable;
                if (!t.ParseRawData())
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to parse RawData [{dumpRawDataAsHex()}]");
                    return default(T);
                }
                return t;
            }

            /// <summary>
            /// Virtual so that each subclass can return its own constant, which is what ConvertTo
            /// reads on a freshly built instance; on a base instance it returns the type byte
            /// stored by Parse.
            /// </summary>
            public virtual byte Type { get; private set; }
            /// <summary>
            /// Counts the 4-byte header as well as the formatted bytes, but not the string table
            /// that follows them.
            /// </summary>
            public byte Length { get; private set; }
            public UInt16 Handle { get; private set; }

            /// <summary>
            /// The formatted bytes after the 4-byte header, read by each subclass through a
            /// MemoryStream of its own, so offsets inside ParseRawData start at zero.
            /// </summary>
            protected byte[] RawData;
            /// <summary>
            /// Index 0 is always an empty string, so a string number of 0 in the formatted area
            /// resolves to "" and the strings stored by the structure start at index 1.
            /// </summary>
            protected string[] stringTable;

            /// <summary>
            /// Reads exactly one structure and leaves the stream positioned at the start of the
            /// next one, which is what lets ParseSmBiosTables loop until the end of the buffer.
            /// Returns null when the header or the formatted area runs past the end of the stream.
            /// </summary>
            public static BaseSmBiosTable Parse(MemoryStream ms)
            {
                var basicTable = new BaseSmBiosTable();
                byte? t;
                if (!ParseByte(ms, out t))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to parse type byte at offset {ms.Position}/{ms.Length}");
                    return null;
                }
                basicTable.Type = t.Value;

                byte? l;
                if (!ParseByte(ms, out l))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to parse length byte at offset {ms.Position}/{ms.Length}");
                    return null;
                }
                basicTable.Length = l.Value;

                UInt16? handle;
                if (!ParseUShort(ms, out handle))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to parse handle ushort at offset {ms.Position}/{ms.Length}");
                    return null;
                }
                basicTable.Handle = handle.Value;

                // Example: a Length of 0x1B (27) makes ParseByteArray read 27 - 4 = 23 formatted
                // bytes; a Length of exactly 4 reads an empty array through the zero-length
                // shortcut.
                if (basicTable.Length >= 0x4)
                {
                    byte[] rawData;
                    if (!ParseByteArray(ms, basicTable.Length - 0x4, out rawData))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse raw data at offset {ms.Position}/{ms.Length}");
                        return null;
                    }
                    basicTable.RawData = rawData;
                }

                // Read the string table
                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    IList<string> tmpStringTable = new List<string>();
                    // Placeholder for string number 0, added before any real string so that index
                    // n of the array matches string number n in the structure.
                    tmpStringTable.Add("");
                    // The loop runs at least once, so a structure with no strings, whose string
                    // area is just two zero bytes, reads one empty string from the first zero and
                    // then sees the second zero through PeekChar.
                    do
                    {
                        var str = basicTable.ReadString(br);
                        tmpStringTable.Add(str);
                    } while (br.PeekChar() != 0);
                    // Consumes the second zero of the double terminator, leaving the stream at the
                    // first byte of the next structure's header.
                    br.ReadChar(); //Skip trailing '\0'
                    basicTable.stringTable = tmpStringTable.ToArray();
                }

                return basicTable;
            }

            /// <summary>
            /// Formats the formatted bytes as two-digit hex separated by single spaces, used only
            /// in the ConvertTo error log; for example bytes 0x01 and 0xAB become "01 AB", and an
            /// empty array becomes "".
            /// </summary>
            private string dumpRawDataAsHex()
            {
                if (RawData.Length == 0)
                {
                    return "";
                }
                var sb = new StringBuilder();
                sb.Append($"{RawData[0]:X02}");
                for (var i = 1; i < RawData.Length; i++)
                {
                    sb.Append($" {RawData[i]:X02}");
                }
                return sb.ToString();
            }

            /// <summary>
            /// Reads characters until a zero character and returns them without the terminator; the
            /// terminator itself is consumed, so the next call starts on the following string. The
            /// reader decodes with the UTF-8 encoding it was created with.
            /// </summary>
            private string ReadString(BinaryReader br)
            {
                var sb = new StringBuilder();
                var ch = br.ReadChar();
                while (ch != 0)
                {
                    if (ch != 0)
                    {
                        sb.Append(ch);
                    }
                    ch = br.ReadChar();
                }
                return sb.ToString();
            }

            /// <summary>
            /// The base implementation accepts any formatted bytes without reading them, so a base
            /// instance always converts successfully once the type matches.
            /// </summary>
            protected virtual bool ParseRawData()
            {
                //Parsing of ‘raw’ data of base table is too generic, do nothing
                return true;
            }

            /// <summary>
            /// Checks the remaining byte count before reading, so a short buffer yields false and a
            /// null value rather than an exception from the reader. The same pattern is repeated in
            /// each fixed-size helper below, with only the size changed.
            /// </summary>
            protected static bool ParseByte(MemoryStream ms, out byte? byteData)
            {
                if (ms.Length - ms.Position < sizeof(byte))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading byte from memory stream at offset {ms.Position}/{ms.Length}");
                    byteData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    byteData = br.ReadByte();
                }
                return true;
            }

            /// <summary>
            /// BinaryReader reads multi-byte integers in little-endian order, which matches the
            /// order SMBIOS stores its word fields in.
            /// </summary>
            protected static bool ParseUShort(MemoryStream ms, out UInt16? ushortData)
            {
                if (ms.Length - ms.Position < sizeof(UInt16))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading ushort from memory stream at offset {ms.Position}/{ms.Length}");
                    ushortData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    ushortData = br.ReadUInt16();
                }
                return true;
            }

            /// <summary>
            /// Same pattern as ParseUShort for a 4-byte value; on success the stream advances by
            /// exactly four bytes.
            /// </summary>
            protected static bool ParseUInt(MemoryStream ms, out UInt32? uintData)
            {
                if (ms.Length - ms.Position < sizeof(UInt32))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading uint from memory stream at offset {ms.Position}/{ms.Length}");
                    uintData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    uintData = br.ReadUInt32();
                }
                return true;
            }

            /// <summary>
            /// Same pattern for an 8-byte value, used for the 64-bit Processor ID and for the
            /// 8-byte fields of the Type 131 structure.
            /// </summary>
            protected static bool ParseULong(MemoryStream ms, out UInt64? ulongData)
            {
                if (ms.Length - ms.Position < sizeof(UInt64))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading ulong from memory stream at offset {ms.Position}/{ms.Length}");
                    ulongData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    ulongData = br.ReadUInt64();
                }
                return true;
            }

            /// <summary>
            /// A zero length returns an empty array at once, without checking the stream, so a
            /// structure whose Length is exactly 4 still parses.
            /// </summary>
            protected static bool ParseByteArray(MemoryStream ms, int length, out byte[] byteArrayData)
            {
                if (length == 0)
                {
                    byteArrayData = new byte[0];
                    return true;
                }

                if (ms.Length - ms.Position < length)
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading byte array of length {length} from memory stream at offset {ms.Position}/{ms.Length}");
                    byteArrayData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    byteArrayData = br.ReadBytes(length);
                }
                return true;
            }

            /// <summary>
            /// Unlike the other helpers this one is an instance method, because it resolves the
            /// one-byte string number against this object's stringTable. Example: with a table of {
            /// "", "A", "B" }, a byte of 2 yields "B", a byte of 0 yields "", and a byte of 3
            /// fails.
            /// </summary>
            protected bool ParseString(MemoryStream ms, out string stringData)
            {
                if (ms.Length - ms.Position < sizeof(byte))
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading string index from memory stream at offset {ms.Position}/{ms.Length}");
                    stringData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    var index = br.ReadByte();
                    // A string number beyond the table fails the field; at this point the stream
                    // has already moved past the index byte, so the logged offset points after it.
                    if (index >= stringTable.Length)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: String index ({index}) exceeds string table size ({stringTable.Length}) (index from offset {ms.Position}/{ms.Length})");
                        stringData = null;
                        return false;
                    }
                    stringData = stringTable[index];
                }
                return true;
            }

            /// <summary>
            /// Needs 16 bytes, read as one 32-bit value, two 16-bit values and eight raw bytes.
            /// </summary>
            protected static bool ParseGuid(MemoryStream ms, out Guid? guidData)
            {
                if (ms.Length - ms.Position < 16)
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: EOF while reading GUID from memory stream at offset {ms.Position}/{ms.Length}");
                    guidData = null;
                    return false;
                }

                using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                {
                    // The first three parts are read as little-endian integers and passed to the
                    // Guid constructor, so the bytes are taken in the mixed-endian order that
                    // constructor expects rather than copied as a flat 16-byte block.
                    var a = br.ReadInt32();
                    var b = br.ReadInt16();
                    var c = br.ReadInt16();
                    var d = br.ReadBytes(8);
                    guidData = new Guid(a, b, c, d);
                }
                return true;
            }
        }

        /// <summary>
        /// System Information structure. Only Manufacturer, ProductName and SkuNumber are read by
        /// GetSystemInfo; the other properties are filled but not used anywhere else here.
        /// </summary>
        public class Type1SmBiosTable : BaseSmBiosTable
        {
            public enum WAKE_UP_TYPE : byte
            {
                RESERVED = 0,
                OTHER = 1,
                UNKNOWN = 2,
                APM_TIMER = 3,
                MODEM_RING = 4,
                LAN_REMOTE = 5,
                POWER_SWITCH = 6,
                PCI_PME = 7,
                AC_POWER_RESTORED = 8
            }

            /// <summary>
            /// The constant ConvertTo compares against, and the case label ParseSmBiosTables routes
            /// to this class.
            /// </summary>
            public override byte Type => 1;
            public String Manufacturer { get; private set; }
            public String ProductName { get; private set; }
            public String Version { get; private set; }
            public String SerialNumber { get; private set; }
            public Guid? Uuid { get; private set; }
            public WAKE_UP_TYPE? WakeUpType { get; private set; }
            public String SkuNumber { get; private set; }
            public String Family { get; private set; }

            /// <summary>
            /// The four leading string numbers are required and fail the whole conversion;
            /// everything from the UUID on is optional. Example: a structure with Length 8 has 4
            /// formatted bytes, all four strings parse, ParseGuid then finds 0 bytes left, logs,
            /// and returns true with Uuid, WakeUpType, SkuNumber and Family left null.
            /// </summary>
            protected override bool ParseRawData()
            {
                using (var ms = new MemoryStream(RawData))
                {
                    string manufacturer;
                    if (!ParseString(ms, out manufacturer))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System Vendor at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    Manufacturer = manufacturer;

                    string productName;
                    if (!ParseString(ms, out productName))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System Name at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProductName = productName;

                    string version;
                    if (!ParseString(ms, out version))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System Version at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    Version = version;

                    string serialNumber;
                    if (!ParseString(ms, out serialNumber))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System Serial Number at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    SerialNumber = serialNumber;

                    // Each optional step returns true as soon as it fails, so every property after
                    // the first missing field stays null as well, even if later bytes exist.
                    Guid? uuid;
                    if (ParseGuid(ms, out uuid) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse UUID at offset {ms.Position}/{ms.Length}");
                        return true; //Not fatal error
                    }
                    Uuid = uuid;

                    byte? wakeUpType;
                    if (ParseByte(ms, out wakeUpType) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse WAKE_UP_TYPE at offset {ms.Position}/{ms.Length}");
                        return true; //Not fatal error
                    }
                    // The cast accepts any byte, so a value with no named member is stored as a
                    // plain number inside the enum type instead of being rejected.
                    WakeUpType = (WAKE_UP_TYPE?)wakeUpType;

                    String skuNumber;
                    if (!ParseString(ms, out skuNumber))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System SKU at offset {ms.Position}/{ms.Length}");
                        return true; //Not fatal error
                    }
                    SkuNumber = skuNumber;

                    string family;
                    if (!ParseString(ms, out family))
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse System Family at offset {ms.Position}/{ms.Length}");
                        return true; //Not fatal error
                    }
                    Family = family;
                }
                return true;
            }
        }

        /// <summary>
        /// Processor Information structure. Every instance that converts and reports
        /// CENTRAL_PROCESSOR is kept by ParseSmBiosTables, one per socket, and becomes one CPUInfo
        /// entry.
        /// </summary>
        public class Type4SmBiosTable : BaseSmBiosTable
        {
            public enum PROCESSOR_TYPE : byte
            {
                OTHER = 0x01,
                UNKNOWN = 0x02,
                CENTRAL_PROCESSOR = 0x03,
                MATH_PROCESSOR = 0x04,
                DSP_PROCESSOR = 0x05,
                VIDEO_PROCESSOR = 0x06
            }

            /// <summary>
            /// 'Details' field of Processor Information Table (SMBIOS_NOTE #2, 3)
            /// </summary>
            [Flags]
            public enum PROCESSOR_CHARACTERISTICS : UInt32
            {
                ARM64_SOC_ID = 0x00000200,
                CAPABLE_128_BIT = 0x00000100,
                POWER_PERFORMANCE_CONTROL = 0x00000080,
                ENHANCED_VIRTUALIZATION = 0x00000040,
                EXECUTE_PROTECTION = 0x00000020,
                HARDWARE_THREAD = 0x00000010,
                MULTI_CORE = 0x00000008,
                CAPABLE_64_BIT = 0x00000004,
                UNKNOWN = 0x00000002
                //0x00000001: Reserved
            }

            // For values above 254, use 'ProcessorFamily2'
            public enum PROCESSOR_FAMILY : uint
            {
                OTHER = 0x0001,
                UNKNOWN = 0x0002,
                I8086 = 0x0003,
                I80286 = 0x0004,
                INTEL_386 = 0x0005,
                INTEL_486 = 0x0006,
                I8087 = 0x0007,
                I80287 = 0x0008,
                I80387 = 0x0009,
                I80487 = 0x000A,
                INTEL_PENTIUM_PROCESSOR = 0x000B,
                PENTIUM_PRO_PROCESSOR = 0x000C,
                PENTIUM_II_PROCESSOR = 0x000D,
                PENTIUM_PROCESSOR_WITH_MMX = 0x000E,
                INTEL_CELERON_PROCESSOR = 0x000F,
                PENTIUM_II_XEON_PROCESSOR = 0x0010,
                PENTIUM_III_PROCESSOR = 0x0011,
                M1_FAMILY = 0x0012,
                M2_FAMILY = 0x0013,
                INTEL_CELERON_M_PROCESSOR = 0x0014,
                INTEL_PENTIUM_4_HT_PROCESSOR = 0x0015,
                AMD_DURON_PROCESSOR_FAMILY = 0x0018,
                K5_FAMILY = 0x0019,
                K6_FAMILY = 0x001A,
                K6_2 = 0x001B,
                K6_3 = 0x001C,
                AMD_ATHLON_FAMILY = 0x001D,
                AMD_29000_FAMILY = 0x001E,
                K6_2_PLUS = 0x001F,
                POWER_PC_FAMILY = 0x0020,
                POWER_PC_601 = 0x0021,
                POWER_PC_603 = 0x0022,
                POWER_PC_603_PLUS = 0x0023,
                POWER_PC_604 = 0x0024,
                POWER_PC_620 = 0x0025,
                POWER_PC_X704 = 0x0026,
                POWER_PC_750 = 0x0027,
                INTEL_CORE_DUO_PROCESSOR = 0x0028,
                INTEL_CORE_DUO_MOBILE_PROCESSOR = 0x0029,
                INTEL_CORE_SOLO_MOBILE_PROCESSOR = 0x002A,
                INTEL_ATOM_PROCESSOR = 0x002B,
                INTEL_CORE_M_PROCESSOR = 0x002C,
                INTEL_CORE_M3_PROCESSOR = 0x002D,
                INTEL_CORE_M5_PROCESSOR = 0x002E,
                INTEL_CORE_M7_PROCESSOR = 0x002F,
                ALPHA_FAMILY = 0x0030,
                ALPHA_21064 = 0x0031,
                ALPHA_21066 = 0x0032,
                ALPHA_21164 = 0x0033,
                ALPHA_21164_PC = 0x0034,
                ALPHA_21164_A = 0x0035,
                ALPHA_21264 = 0x0036,
                ALPHA_21364 = 0x0037,
                AMD_TURION_II_ULTRA_DUAL_CORE_MOBILE_M_PROCESSOR_FAMILY = 0x0038,
                AMD_TURION_II_DUAL_CORE_MOBILE_M_PROCESSOR_FAMILY = 0x0039,
                AMD_ATHLON_II_DUAL_CORE_M_PROCESSOR_FAMILY = 0x003A,
                AMD_OPTERON_6100_SERIES_PROCESSOR = 0x003B,
                AMD_OPTERON_4100_SERIES_PROCESSOR = 0x003C,
                AMD_OPTERON_6200_SERIES_PROCESSOR = 0x003D,
                AMD_OPTERON_4200_SERIES_PROCESSOR = 0x003E,
                AMD_FX_SERIES_PROCESSOR = 0x003F,
                MIPS_FAMILY = 0x0040,
                MIPS_R4000 = 0x0041,
                MIPS_R4200 = 0x0042,
                MIPS_R4400 = 0x0043,
                MIPS_R4600 = 0x0044,
                MIPS_R10000 = 0x0045,
                AMD_C_SERIES_PROCESSOR = 0x0046,
                AMD_E_SERIES_PROCESSOR = 0x0047,
                AMD_A_SERIES_PROCESSOR = 0x0048,
                AMD_G_SERIES_PROCESSOR = 0x0049,
                AMD_Z_SERIES_PROCESSOR = 0x004A,
                AMD_R_SERIES_PROCESSOR = 0x004B,
                AMD_OPTERON_4300_SERIES_PROCESSOR = 0x004C, // (NEW)
                AMD_OPTERON_6300_SERIES_PROCESSOR = 0x004D, // (NEW)
                AMD_OPTERON_3300_SERIES_PROCESSOR = 0x004E, // (NEW)
                AMD_FIREPRO_SERIES_PROCESSOR = 0x004F, // (NEW)
                SPARC_FAMILY = 0x0050,
                SUPER_SPARC = 0x0051,
                MICRO_SPARC_II = 0x0052,
                MICRO_SPARC_II_EP = 0x0053,
                ULTRA_SPARC = 0x0054,
                ULTRA_SPARC_II = 0x0055,
                ULTRA_SPARC_I_II = 0x0056,
                ULTRA_SPARC_III = 0x0057,
                ULTRA_SPARC_III_I = 0x0058, // (NEW)
                M68040_FAMILY = 0x0060,
                M68XXX = 0x0061,
                M68000 = 0x0062,
                M68010 = 0x0063,
                M68020 = 0x0064,
                M68030 = 0x0065,
                AMD_ATHLON_X4_QUAD_CORE_PROCESSOR_FAMILY = 0x0066, // (NEW)
                AMD_OPTERON_X1000_SERIES_PROCESSOR = 0x0067, // (NEW)
                AMD_OPTERON_X2000_SERIES_APU = 0x0068, // (NEW)
                AMD_OPTERON_A_SERIES_PROCESSOR = 0x0069, // (NEW)
                AMD_OPTERON_X3000_SERIES_APU = 0x006A, // (NEW)
                AMD_ZEN_PROCESSOR_FAMILY = 0x006B, // (NEW)
                HOBBIT_FAMILY = 0x0070,
                CRUSOE_TM5000_FAMILY = 0x0078,
                CRUSOE_TM3000_FAMILY = 0x0079,
                EFFICEON_TM8000_FAMILY = 0x007A,
                WEITEK = 0x0080,
                ITANIUM_PROCESSOR = 0x0082,
                AMD_ATHLON_64_PROCESSOR_FAMILY = 0x0083,
                AMD_OPTERON_PROCESSOR_FAMILY = 0x0084,
                AMD_SEMPRON_PROCESSOR_FAMILY = 0x0085,
                AMD_TURION_64_MOBILE_TECHNOLOGY = 0x0086,
                DUAL_CORE_AMD_OPTERON_PROCESSOR_FAMILY = 0x0087,
                AMD_ATHLON_64_X2_DUAL_CORE_PROCESSOR_FAMILY = 0x0088,
                AMD_TURION_64_X2_MOBILE_TECHNOLOGY = 0x0089,
                QUAD_CORE_AMD_OPTERON_PROCESSOR_FAMILY = 0x008A,
                THIRD_GENERATION_AMD_OPTERON_PROCESSOR_FAMILY = 0x008B,
                AMD_PHENOM_FX_QUAD_CORE_PROCESSOR_FAMILY = 0x008C,
                AMD_PHENOM_X4_QUAD_CORE_PROCESSOR_FAMILY = 0x008D,
                AMD_PHENOM_X2_DUAL_CORE_PROCESSOR_FAMILY = 0x008E,
                AMD_ATHLON_X2_DUAL_CORE_PROCESSOR_FAMILY = 0x008F,
                PA_RISC_FAMILY = 0x0090,
                PA_RISC_8500 = 0x0091,
                PA_RISC_8000 = 0x0092,
                PA_RISC_7300_LC = 0x0093,
                PA_RISC_7200 = 0x0094,
                PA_RISC_7100 = 0x0095,
                PA_RISC_7100_LC = 0x0096,
                V30_FAMILY = 0x00A0,
                QUAD_CORE_INTEL_XEON_PROCESSOR_3200_SERIES = 0x00A1,
                DUAL_CORE_INTEL_XEON_PROCESSOR_3000_SERIES = 0x00A2,
                QUAD_CORE_INTEL_XEON_PROCESSOR_5300_SERIES = 0x00A3,
                DUAL_CORE_INTEL_XEON_PROCESSOR_5100_SERIES = 0x00A4,
                DUAL_CORE_INTEL_XEON_PROCESSOR_5000_SERIES = 0x00A5,
                DUAL_CORE_INTEL_XEON_PROCESSOR_LV = 0x00A6,
                DUAL_CORE_INTEL_XEON_PROCESSOR_ULV = 0x00A7,
                DUAL_CORE_INTEL_XEON_PROCESSOR_7100_SERIES = 0x00A8,
                QUAD_CORE_INTEL_XEON_PROCESSOR_5400_SERIES = 0x00A9,
                QUAD_CORE_INTEL_XEON_PROCESSOR = 0x00AA,
                DUAL_CORE_INTEL_XEON_PROCESSOR_5200_SERIES = 0x00AB,
                DUAL_CORE_INTEL_XEON_PROCESSOR_7200_SERIES = 0x00AC,
                QUAD_CORE_INTEL_XEON_PROCESSOR_7300_SERIES = 0x00AD,
                QUAD_CORE_INTEL_XEON_PROCESSOR_7400_SERIES = 0x00AE,
                MULTI_CORE_INTEL_XEON_PROCESSOR_7400_SERIES = 0x00AF,
                PENTIUM_III_XEON_PROCESSOR = 0x00B0,
                PENTIUM_III_PROCESSOR_WITH_INTEL_SPEEDSTEP_TECHNOLOGY = 0x00B1,
                PENTIUM_4_PROCESSOR = 0x00B2,
                INTEL_XEON_PROCESSOR = 0x00B3,
                AS400_FAMILY = 0x00B4,
                INTEL_XEON_PROCESSOR_MP = 0x00B5,
                AMD_ATHLON_XP_PROCESSOR_FAMILY = 0x00B6,
                AMD_ATHLON_MP_PROCESSOR_FAMILY = 0x00B7,
                INTEL_ITANIUM_2_PROCESSOR = 0x00B8,
                INTEL_PENTIUM_M_PROCESSOR = 0x00B9,
                INTEL_CELERON_D_PROCESSOR = 0x00BA,
                INTEL_PENTIUM_D_PROCESSOR = 0x00BB,
                INTEL_PENTIUM_PROCESSOR_EXTREME_EDITION = 0x00BC,
                INTEL_CORE_SOLO_PROCESSOR = 0x00BD,
                RESERVED = 0x00BE,
                INTEL_CORE_2_DUO_PROCESSOR = 0x00BF,
                INTEL_CORE_2_SOLO_PROCESSOR = 0x00C0,
                INTEL_CORE_2_EXTREME_PROCESSOR = 0x00C1,
                INTEL_CORE_2_QUAD_PROCESSOR = 0x00C2,
                INTEL_CORE_2_EXTREME_MOBILE_PROCESSOR = 0x00C3,
                INTEL_CORE_2_DUO_MOBILE_PROCESSOR = 0x00C4,
                INTEL_CORE_2_SOLO_MOBILE_PROCESSOR = 0x00C5,
                INTEL_CORE_I7_PROCESSOR = 0x00C6,
                DUAL_CORE_INTEL_CELERON_PROCESSOR = 0x00C7,
                IBM_390_FAMILY = 0x00C8,
                G4 = 0x00C9,
                G5 = 0x00CA,
                ESA_390_G6 = 0x00CB,
                Z_ARCHITECTURE_BASE = 0x00CC,
                INTEL_CORE_I5_PROCESSOR = 0x00CD,
                INTEL_CORE_I3_PROCESSOR = 0x00CE,
                INTEL_CORE_I9_PROCESSOR = 0x00CF, // (NEW)
                VIA_C7_M_PROCESSOR_FAMILY = 0x00D2,
                VIA_C7_D_PROCESSOR_FAMILY = 0x00D3,
                VIA_C7_PROCESSOR_FAMILY = 0x00D4,
                VIA_EDEN_PROCESSOR_FAMILY = 0x00D5,
                MULTI_CORE_INTEL_XEON_PROCESSOR = 0x00D6,
                DUAL_CORE_INTEL_XEON_PROCESSOR_3XXX_SERIES = 0x00D7,
                QUAD_CORE_INTEL_XEON_PROCESSOR_3XXX_SERIES = 0x00D8,
                VIA_NANO_PROCESSOR_FAMILY = 0x00D9,
                DUAL_CORE_INTEL_XEON_PROCESSOR_5XXX_SERIES = 0x00DA,
                QUAD_CORE_INTEL_XEON_PROCESSOR_5XXX_SERIES = 0x00DB,
                //0x00DC: Reserved
                DUAL_CORE_INTEL_XEON_PROCESSOR_7XXX_SERIES = 0x00DD,
                QUAD_CORE_INTEL_XEON_PROCESSOR_7XXX_SERIES = 0x00DE,
                MULTI_CORE_INTEL_XEON_PROCESSOR_7XXX_SERIES = 0x00DF,
                MULTI_CORE_INTEL_XEON_PROCESSOR_3400_SERIES = 0x00E0,
                //0x00E1 - 0x00E3: Reserved
                AMD_OPTERON_3000_SERIES_PROCESSOR = 0x00E4,
                AMD_SEMPRON_II_PROCESSOR = 0x00E5,
                EMBEDDED_AMD_OPTERON_QUAD_CORE_PROCESSOR_FAMILY = 0x00E6,
                AMD_PHENOM_TRIPLE_CORE_PROCESSOR_FAMILY = 0x00E7,
                AMD_TURION_ULTRA_DUAL_CORE_MOBILE_PROCESSOR_FAMILY = 0x00E8,
                AMD_TURION_DUAL_CORE_MOBILE_PROCESSOR_FAMILY = 0x00E9,
                AMD_ATHLON_DUAL_CORE_PROCESSOR_FAMILY = 0x00EA,
                AMD_SEMPRON_SI_PROCESSOR_FAMILY = 0x00EB,
                AMD_PHENOM_II_PROCESSOR_FAMILY = 0x00EC,
                AMD_ATHLON_II_PROCESSOR_FAMILY = 0x00ED,
                SIX_CORE_AMD_OPTERON_PROCESSOR_FAMILY = 0x00EE,
                AMD_SEMPRON_M_PROCESSOR_FAMILY = 0x00EF,
                //0x00F0 - 0x00F9: Reserved
                I860 = 0x00FA,
                I960 = 0x00FB,
                //0x00FC ~ 0x00FD: Reserved
                USE_FAMILY2 = 0x00FE,
                RESERVED_2 = 0x00FF,
                ARM_V7 = 0x0100,
                ARM_V8 = 0x0101, // (NEW)
                ARM_V9 = 0x0102, // (NEW)
                RESERVED_ARM = 0x0103,
                SH_3 = 0x0104,
                SH_4 = 0x0105,
                ARM = 0x0118,
                STRONG_ARM = 0x0119,
                //0x0120: Reserved
                I6x86 = 0x012C,
                MEDIA_GX = 0x012D,
                MII = 0x012E,
                //0x012F ~ 0x013F: Vendor Specific for x86
                WIN_CHIP = 0x0140,
                DSP = 0x015E,
                //0x015F ~ 0x01F3: Reserved
                VIDEO_PROCESSOR = 0x01F4,
                //0x01F5 ~ 0x01FF: Reserved
                RISC_V_RV32 = 0x0200, // (NEW)
                RISC_V_RV64 = 0x0201, // (NEW)
                RISC_V_RV128 = 0x0202, // (NEW)
                //0x0203 ~ 0x0257: Reserved
                LOONGARCH = 0x0258,
                LOONGSON_1_PROCESSOR_FAMILY = 0x0259,
                LOONGSON_2_PROCESSOR_FAMILY = 0x025A,
                LOONGSON_3_PROCESSOR_FAMILY = 0x025B,
                LOONGSON_2K_PROCESSOR_FAMILY = 0x025C,
                LOONGSON_3A_PROCESSOR_FAMILY = 0x025D,
                LOONGSON_3B_PROCESSOR_FAMILY = 0x025E,
                LOONGSON_3C_PROCESSOR_FAMILY = 0x025F,
                LOONGSON_3D_PROCESSOR_FAMILY = 0x0260,
                LOONGSON_3E_PROCESSOR_FAMILY = 0x0261,
                DUAL_CORE_LOONGSON_2K_PROCESSOR_2XXX_SERIES = 0x0262,
                QUAD_CORE_LOONGSON_3A_PROCESSOR_5XXX_SERIES = 0x026C,
                MULTI_CORE_LOONGSON_3A_PROCESSOR_5XXX_SERIES = 0x026D,
                QUAD_CORE_LOONGSON_3B_PROCESSOR_5XXX_SERIES = 0x026E,
                MULTI_CORE_LOONGSON_3B_PROCESSOR_5XXX_SERIES = 0x026F,
                MULTI_CORE_LOONGSON_3C_PROCESSOR_5XXX_SERIES = 0x0270,
                MULTI_CORE_LOONGSON_3D_PROCESSOR_5XXX_SERIES = 0x0271,
                //0x0272 ~ 0xFFFD: Reserved
                RESERVED_3 = 0xFFFE,
                RESERVED_4 = 0xFFFF
            }

            /// <summary>
            /// The byte mixes a flag in bit 6 with a three-bit status code in bits 2 to 0. Example:
            /// 0x41 reads as CPU_SOCKET_POPULATED together with CPU_ENABLED; the Status property
            /// keeps the raw byte and is never cast to this enum here.
            /// </summary>
            [Flags]
            public enum STATUS : byte
            {
                CPU_SOCKET_POPULATED = 0x40,
                //Bit 5-3 Reserved, must be 0
                OTHER = 7,
                CPU_IDLE_WAITING_TO_BE_ENABLED = 4,
                CPU_DISABLED_BY_BIOS = 3,
                CPU_DISABLED_BY_USER = 2,
                CPU_ENABLED = 1,
                UNKNOWN = 0
            }

            public enum PROCESSOR_UPGRADE : byte
            {
                OTHER = 0x01,
                UNKNOWN = 0x02,
                DAUGHTER_BOARD = 0x03,
                ZIF_SOCKET = 0x04,
                REPLACEABLE_PIGGY_BACK = 0x05,
                NONE = 0x06,
                LIF_SOCKET = 0x07,
                SLOT_1 = 0x08,
                SLOT_2 = 0x09,
                SOCKET_370_PIN = 0x0A,
                SLOT_A = 0x0B,
                SLOT_C = 0x0C,
                SOCKET_423 = 0x0D,
                /// <summary>
                /// SOCKET_462 and SOCKET_A share 0x0E, so ProcessorUpgradeStr for that value may
                /// print either name.
                /// </summary>
                SOCKET_462 = 0x0E, // a.k.a. AMD Socket A
                SOCKET_A = 0x0E,
                SOCKET_478 = 0x0F,
                SOCKET_754 = 0x10,
                SOCKET_940 = 0x11,
                SOCKET_939 = 0x12,
                SOCKET_MPGA604 = 0x13,
                SOCKET_LGA771 = 0x14,
                SOCKET_LGA775 = 0x15,
                SOCKET_S1 = 0x16,
                SOCKET_AM2 = 0x17,
                SOCKET_F = 0x18,
                SOCKET_LGA1366 = 0x19,
                SOCKET_G34 = 0x1A,
                SOCKET_AM3 = 0x1B,
                SOCKET_C32 = 0x1C,
                SOCKET_LGA1156 = 0x1D,
                SOCKET_LGA1567 = 0x1E,
                SOCKET_PGA988A = 0x1F,
                SOCKET_BGA1288 = 0x20,
                SOCKET_RPGA988B = 0x21,
                SOCKET_BGA1023 = 0x22,
                SOCKET_BGA1224 = 0x23,
                SOCKET_LGA1155 = 0x24,
                SOCKET_LGA1356 = 0x25,
                SOCKET_LGA2011 = 0x26,
                SOCKET_FS1 = 0x27,
                SOCKET_FS2 = 0x28,
                SOCKET_FM1 = 0x29,
                SOCKET_FM2 = 0x2A,
                SOCKET_LGA2011_3 = 0x2B,
                SOCKET_LGA1356_3 = 0x2C,
                SOCKET_LGA1150 = 0x2D,
                SOCKET_BGA1168 = 0x2E,
                SOCKET_BGA1234 = 0x2F,
                SOCKET_BGA1364 = 0x30,
                SOCKET_AM4 = 0x31,
                SOCKET_LGA1151 = 0x32,
                SOCKET_BGA1356 = 0x33,
                SOCKET_BGA1440 = 0x34,
                SOCKET_BGA1515 = 0x35,
                SOCKET_LGA3467_1 = 0x36,
                SOCKET_SP3 = 0x37,
                SOCKET_SP3R2 = 0x38,
                SOCKET_LGA2066 = 0x39,
                SOCKET_BGA1392 = 0x3A,
                SOCKET_BGA1510 = 0x3B,
                SOCKET_BGA1528 = 0x3C,
                SOCKET_LGA4189 = 0x3D,
                SOCKET_LGA1200 = 0x3E,
                SOCKET_LGA4677 = 0x3F,
                SOCKET_LGA1700 = 0x40,
                SOCKET_LGA1744 = 0x41,
                SOCKET_LGA1781 = 0x42,
                SOCKET_BGA1211 = 0x43,
                SOCKET_BGA2422 = 0x44,
                SOCKET_LGA1211 = 0x45,
                SOCKET_LGA2422 = 0x46,
                SOCKET_LGA5773 = 0x47,
                SOCKET_BGA5773 = 0x48
                //0x49-0xFF are reserved
            }

            /// <summary>
            /// The constant ConvertTo compares against, and the case label ParseSmBiosTables routes
            /// to this class.
            /// </summary>
            public override byte Type => 4;
            public String SocketDesignation { get; private set; }
            public PROCESSOR_TYPE? ProcessorType { get; private set; }
            public byte? ProcessorFamily1 { get; private set; }
            /// <summary>
            /// Resolves the family through the 0xFE indirection. Example: a ProcessorFamily1 of
            /// 0xC6 gives INTEL_CORE_I7_PROCESSOR directly; a ProcessorFamily1 of 0xFE with a
            /// ProcessorFamily2 of 0x0100 gives ARM_V7; a ProcessorFamily1 of 0xFE with
            /// ProcessorFamily2 never parsed gives null.
            /// </summary>
            public PROCESSOR_FAMILY? ProcessorFamily => ProcessorFamily1 == null ?
                null : (PROCESSOR_FAMILY?)((ProcessorFamily1 == 0xFE) ?
                ProcessorFamily2 : ProcessorFamily1);

            /// <summary>
            /// Null when no family was resolved; for a value with no enum member it is the decimal
            /// number as text, which is what CPUInfo.Generation receives.
            /// </summary>
            public String ProcessorFamilyStr => ProcessorFamily?.ToString();
            public String ProcessorManufacturer { get; private set; }
            public UInt64? ProcessorId { get; private set; }
            public String ProcessorVersion { get; private set; }
            public byte? VoltageCode { get; private set; }
            /// <summary>
            /// Decodes VoltageCode in one of two modes chosen by bit 7. Example: 0x8C has bit 7
            /// set, so the result is a single voltage of (0x8C &amp; 0x7F) / 10.0 = 1.2; 0x06 has
            /// bit 7 clear, so bits 2 and 1 give { 2.9, 3.3 }.
            /// </summary>
            public double[] Voltages
            {
                get
                {
                    if (VoltageCode == null)
                    {
                        return null;
                    }
                    // With bit 7 set the low seven bits hold the voltage in tenths, and the legacy
                    // bit checks below are skipped.
                    if ((VoltageCode & 0x80) != 0)
                    {
                        return new[] { (VoltageCode.Value & 0x7F) / 10.0 };
                    }
                    // In the legacy mode the list may end up empty when none of bits 0 to 2 is
                    // set, in which case an empty array is returned rather than null.
                    IList<double> voltages = new List<double>();
                    if ((VoltageCode & 0x04) != 0)
                    {
                        voltages.Add(2.9);
                    }
                    if ((VoltageCode & 0x02) != 0)
                    {
                        voltages.Add(3.3);
                    }
                    if ((VoltageCode & 0x01) != 0)
                    {
                        voltages.Add(5);
                    }
                    return voltages.ToArray();
                }
            }
            public UInt16? ExternalClockInMHz { get; private set; }
            public UInt16? MaxSpeedInMHz { get; private set; }
            public UInt16? CurrentSpeedAtBootInMHz { get; private set; }
            /// <summary>
            /// Kept as the raw byte; decoding it against the STATUS layout is left to the reader.
            /// </summary>
            public byte? Status { get; private set; }
            public PROCESSOR_UPGRADE? ProcessorUpgrade { get; private set; }
            public String ProcessorUpgradeStr => ProcessorUpgrade?.ToString();
            public UInt16? L1CacheHandle { get; private set; }
            public UInt16? L2CacheHandle { get; private set; }
            public UInt16? L3CacheHandle { get; private set; }
            public String SerialNumber { get; private set; }
            public String AssetTag { get; private set; }
            public String PartNumber { get; private set; }
            public byte? CoreCount1 { get; private set; }

            /// <summary>
            /// Uses the one-byte count unless it is 0xFF, in which case the two-byte field holds
            /// the real count. Example: CoreCount1 8 gives 8; CoreCount1 0xFF with CoreCount2 96
            /// gives 96; CoreCount1 0xFF with CoreCount2 unparsed gives null. CoreEnabled and
            /// ThreadCount follow the same rule.
            /// </summary>
            public uint? CoreCount => CoreCount1 == null ? null :
                (CoreCount1 == 0xFF ? CoreCount2 : (uint?)CoreCount1);

            public byte? CoreEnabled1 { get; private set; }

            public uint? CoreEnabled => CoreEnabled1 == null ? null :
                (CoreEnabled1 == 0xFF ? CoreEnabled2 : (uint?)CoreEnabled1);

            public byte? ThreadCount1 { get; private set; }

            public uint? ThreadCount => ThreadCount1 == null ? null :
                (ThreadCount1 == 0xFF ? ThreadCount2 : (uint?)ThreadCount1);

            /// <summary>
            /// Holds the two-byte characteristics word widened to uint; its bits line up with
            /// PROCESSOR_CHARACTERISTICS, though this class never casts it to that enum.
            /// </summary>
            public uint? ProcessorCharacteristics { get; private set; }
            public uint? ProcessorFamily2 { get; private set; }
            public uint? CoreCount2 { get; private set; }
            public uint? CoreEnabled2 { get; private set; }
            public uint? ThreadCount2 { get; private set; }
            /// <summary>
            /// The last field this parser reads; any formatted bytes after it are left unread.
            /// </summary>
            public uint? ThreadEnabled { get; private set; }

            /// <summary>
            /// Reads the fields in their fixed order. The first twelve cover 22 formatted bytes and
            /// are required, so a structure needs a Length of at least 26 to convert; the remaining
            /// fields cover 24 more bytes, so a Length of 50 fills every property.
            /// </summary>
            protected override bool ParseRawData()
            {
                using (var ms = new MemoryStream(RawData))
                {
                    string socket;
                    if (ParseString(ms, out socket) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Socket Designation at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    SocketDesignation = socket;

                    byte? procType;
                    if (ParseByte(ms, out procType) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Type at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    // The cast accepts any byte; ParseSmBiosTables keeps the structure only when
                    // the value equals CENTRAL_PROCESSOR.
                    ProcessorType = (PROCESSOR_TYPE?)procType;

                    byte? procFamily;
                    if (ParseByte(ms, out procFamily) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Family 1 at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProcessorFamily1 = procFamily;

                    string manufacturer;
                    if (ParseString(ms, out manufacturer) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Manufacturer at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProcessorManufacturer = manufacturer;

                    UInt64? procId;
                    if (ParseULong(ms, out procId) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse rocessor ID at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProcessorId = procId;

                    string version;
                    if (ParseString(ms, out version) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Version at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProcessorVersion = version;

                    // This field containes the voltages that this processor socket can support as
                    // a bit filed where each bit indicates support for different supply voltage
                    byte? voltageCode;
                    if (ParseByte(ms, out voltageCode) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Voltage Code at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    VoltageCode = voltageCode;

                    UInt16? externalClock;
                    if (ParseUShort(ms, out externalClock) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse External Clock at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ExternalClockInMHz = externalClock;

                    UInt16? maxSpeed;
                    if (ParseUShort(ms, out maxSpeed) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Max Speed at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    MaxSpeedInMHz = maxSpeed;

                    UInt16? currentSpeed;
                    if (ParseUShort(ms, out currentSpeed) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Current Speed at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    CurrentSpeedAtBootInMHz = currentSpeed;

                    byte? status;
                    if (ParseByte(ms, out status) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Status at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    Status = status;

                    byte? procUpgrade;
                    if (ParseByte(ms, out procUpgrade) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Upgrade Type at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    ProcessorUpgrade = (PROCESSOR_UPGRADE?)procUpgrade;

                    // Failures from here on are not fatal
                    UInt16? l1CacheHandle;
                    // Example: a structure with Length 26 has exactly the 22 required bytes, so
                    // this read finds nothing left, logs, and returns true with every later
                    // property null, which makes CoreCount null in the resulting CPUInfo.
                    if (ParseUShort(ms, out l1CacheHandle) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse L1 Cache Handle at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    L1CacheHandle = l1CacheHandle;

                    UInt16? l2CacheHandle;
                    if (ParseUShort(ms, out l2CacheHandle) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse L2 Cache Handle at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    L2CacheHandle = l2CacheHandle;

                    UInt16? l3CacheHandle;
                    if (ParseUShort(ms, out l3CacheHandle) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse L3 Cache Handle at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    L3CacheHandle = l3CacheHandle;

                    string serialNumber;
                    if (ParseString(ms, out serialNumber) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Serial Number at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    SerialNumber = serialNumber;

                    string assetTag;
                    if (ParseString(ms, out assetTag) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Asset TAG at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    AssetTag = assetTag;

                    string partNumber;
                    if (ParseString(ms, out partNumber) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Part Number at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    PartNumber = partNumber;

                    byte? coreCount1;
                    if (ParseByte(ms, out coreCount1) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CoreCount1 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    CoreCount1 = coreCount1;

                    byte? coreEnabled1;
                    if (ParseByte(ms, out coreEnabled1) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CoreEnabled1 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    CoreEnabled1 = coreEnabled1;

                    byte? threadCount1;
                    if (ParseByte(ms, out threadCount1) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse ThreadCount1 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    ThreadCount1 = threadCount1;

                    // Read as a two-byte word and widened when stored, so the upper 16 bits of
                    // ProcessorCharacteristics are always zero.
                    UInt16? procCharacteristics;
                    if (ParseUShort(ms, out procCharacteristics) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse Processor Characteristics at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    ProcessorCharacteristics = procCharacteristics;

                    // Only consulted by ProcessorFamily when ProcessorFamily1 is 0xFE; it is read
                    // whenever enough bytes remain, whatever ProcessorFamily1 holds.
                    UInt16? procFamily2;
                    if (ParseUShort(ms, out procFamily2) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse ProcessorFamily2 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    ProcessorFamily2 = procFamily2;

                    UInt16? coreCount2;
                    if (ParseUShort(ms, out coreCount2) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CoreCount2 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    CoreCount2 = coreCount2;

                    UInt16? coreEnabled2;
                    if (ParseUShort(ms, out coreEnabled2) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CoreEnabled2 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    CoreEnabled2 = coreEnabled2;

                    UInt16? threadCount2;
                    if (ParseUShort(ms, out threadCount2) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse ThreadCount2 at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    ThreadCount2 = threadCount2;

                    UInt16? threadEnabled;
                    if (ParseUShort(ms, out threadEnabled) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse ThreadEnabled at offset {ms.Position}/{ms.Length}");
                        return true;
                    }
                    ThreadEnabled = threadEnabled;
                }
                return true;
            }
        }

        /// <summary>
        /// Structure of type 131, whose presence alone decides SystemInfo.IsVPro. Every field is
        /// required, and the conversion also fails when the identifier near its end differs from
        /// the vPro constant, so a type 131 structure of another layout does not count.
        /// </summary>
        public class Type131SmBiosTable : BaseSmBiosTable
        {
            public override byte Type => 131;
            public uint? CpuCapability { get; private set; }
            public ulong? Reserved1 { get; private set; }
            public ulong? PchCapability { get; private set; }
            //Also known as 'ActiveManagementSubsystem' in Intel reference doc
            public uint[] CsmePlatformCapabilities { get; private set; }
            public uint? CsmePlatformConfigurationState { get; private set; }
            public uint[] NetworkDeviceLan { get; private set; }
            public uint? BiosSecurityCapabilities { get; private set; }
            public uint? StructureIdentifier { get; private set; }
            public uint? Reserved2 { get; private set; }

            /// <summary>
            /// Packs four characters with 'v' in the low byte and 'o' in the high byte, so a
            /// little-endian read of the bytes 'v', 'P', 'r', 'o' from the buffer compares equal to
            /// it.
            /// </summary>
            const uint vPro = (uint) 'o' << 24 | 'r' << 16 | 'P' << 8 | 'v';

            /// <summary>
            /// Reads nine fields totalling 4 + 8 + 8 + 12 + 4 + 12 + 4 + 4 + 4 = 60 bytes, failing
            /// the conversion at the first one that is missing or wrong.
            /// </summary>
            protected override bool ParseRawData()
            {
                // The 60 formatted bytes plus the 4-byte header give 64, so a shorter structure is
                // rejected before any read instead of failing partway through.
                if (Length < 64)
                {
                    Logger.Log(level_enum.Error,
                        $"ERROR: Failed to parse Type 131 RawData. Unexpected Length ({Length}), expected 64");
                    return false;
                }

                using (var ms = new MemoryStream(RawData))
                {
                    uint? cpuCapability;
                    if (ParseUInt(ms, out cpuCapability) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CPU capability at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    CpuCapability = cpuCapability;

                    ulong? reserved1;
                    if (ParseULong(ms, out reserved1) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse reserved1 at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    Reserved1 = reserved1;

                    ulong? pchCapability;
                    if (ParseULong(ms, out pchCapability) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse PchCapability at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    PchCapability = pchCapability;

                    var csmePlatformCapabilities = new uint[3];
                    for (var i = 0; i < csmePlatformCapabilities.Length; i++)
                    {
                        uint? elm;
                        // The null test cannot be reached on success, since ParseUInt only returns
                        // true after setting a value; it only guards the following .Value access.
                        if ((ParseUInt(ms, out elm) != true) || (elm == null))
                        {
                            Logger.Log(level_enum.Error,
                                $"ERROR: Failed to parse csmePlatformCapability[{i}] at offset {ms.Position}/{ms.Length}");
                            return false;
                        }
                        csmePlatformCapabilities[i] = elm.Value;
                    }
                    CsmePlatformCapabilities = csmePlatformCapabilities;

                    uint? csmePlatformStatus;
                    if (ParseUInt(ms, out csmePlatformStatus) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse CsmePlatformConfigurationState at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    CsmePlatformConfigurationState = csmePlatformStatus;

                    var networkDeviceLan = new uint[3];
                    for (var i = 0; i < networkDeviceLan.Length; i++)
                    {
                        uint? elm;
                        if ((ParseUInt(ms, out elm) != true) || (elm == null))
                        {
                            Logger.Log(level_enum.Error,
                                $"ERROR: Failed to parse networkDeviceLan[{i}] at offset {ms.Position}/{ms.Length}");
                            return false;
                        }
                        networkDeviceLan[i] = elm.Value;
                    }
                    NetworkDeviceLan = networkDeviceLan;

                    uint? biosSecurityCapabilities;
                    if (ParseUInt(ms, out biosSecurityCapabilities) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse biosSecurityCapabilities at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    BiosSecurityCapabilities = biosSecurityCapabilities;

                    uint? structureIdentifier;
                    if (ParseUInt(ms, out structureIdentifier) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse structureIdentifier at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    // A mismatch makes ConvertTo return null, so the structure is not stored and,
                    // if it is the only type 131 structure, IsVPro ends up false.
                    if (structureIdentifier != vPro)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Structure identifier is not 'vPro' (got 0x{structureIdentifier:X08}, expected 0x{vPro:X08}) at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    StructureIdentifier = structureIdentifier;

                    uint? reserved2;
                    if (ParseUInt(ms, out reserved2) != true)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse reserved2 at offset {ms.Position}/{ms.Length}");
                        return false;
                    }
                    Reserved2 = reserved2;
                }
                return true;
            }
        }

        /// <summary>
        /// Header of the buffer returned for the raw SMBIOS provider: four single-byte fields, a
        /// 4-byte length, then the structure data. The fields are filled by reading the buffer in
        /// the constructor, not by marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class RawSMBIOSData
        {
            public byte Used20CallingMethod;
            public byte SMBIOSMajorVersion;
            public byte SMBIOSMinorVersion;
            public byte DmiRevision;
            public int Length;
            public byte[] SMBIOSTableData;

            /// <summary>
            /// Reads the header in order and then exactly Length bytes of structure data, which is
            /// what ParseSmBiosTables walks.
            /// </summary>
            public RawSMBIOSData(byte[] rawTableData)
            {
                using (var ms = new MemoryStream(rawTableData))
                {
                    using (var br = new BinaryReader(ms, Encoding.UTF8, true))
                    {
                        Used20CallingMethod = br.ReadByte();
                        SMBIOSMajorVersion = br.ReadByte();
                        SMBIOSMinorVersion = br.ReadByte();
                        DmiRevision = br.ReadByte();
                        Length = br.ReadInt32();
                        // BinaryReader.ReadBytes returns fewer bytes, without throwing, when the
                        // buffer holds less than Length after the header, so the table array can
                        // be shorter than the Length field says.
                        SMBIOSTableData = br.ReadBytes(Length);
                    }
                }
            }
        }

        #endregion

        #region "Internal Data"

        /// <summary>
        /// The provider signature for GetSystemFirmwareTable, packed with 'R' in the high byte and
        /// 'B' in the low byte, which selects the raw SMBIOS table.
        /// </summary>
        private const uint RSMB = (uint) 'R' << 24 | 'S' << 16 | 'M' << 8 | 'B';
        /// <summary>
        /// Set only by EnsureSmBiosTablesAreLoaded; once true the tables are never reloaded, while
        /// a false value makes the next public call try again.
        /// </summary>
        private static bool SmBiosTablesAreLoaded;

        /// <summary>
        /// Assigned by ParseSmBiosTables only when at least one Type 1 structure converted, and
        /// never null after a successful load.
        /// </summary>
        private static Type1SmBiosTable Type1Table { get; set; }
        /// <summary>
        /// Holds every central-processor Type 4 structure in buffer order; a successful load
        /// guarantees at least one.
        /// </summary>
        private static Type4SmBiosTable[] Type4Tables { get; set; }
        /// <summary>
        /// Null when no type 131 structure passed its parse, which GetSystemInfo reports as IsVPro
        /// false.
        /// </summary>
        private static Type131SmBiosTable Type131Table { get; set; }

        #endregion

        #region "Native functions"

        /// <summary>
        /// Returns the number of bytes the table needs, or the number written when a buffer is
        /// passed; zero means the call failed.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemFirmwareTable")]
        private static extern uint GetSystemFirmwareTable(uint FirmwareTableProviderSignature,
            uint FirmwareTableID,
            byte[] pFirmwareTableBuffer,
            uint BufferSize);

        /// <summary>
        /// Both fields hold the last fetched buffer and are set to null when a fetch fails, so they
        /// reflect only the most recent attempt.
        /// </summary>
        public static RawSMBIOSData rawSmBiosData;
        public static byte[] rawSmBiosTables;

        #endregion

        #region "Public functions"

        //This function parses SM BIOS tables with 'Type 1' information
        public static SystemInfo GetSystemInfo()
        {
            // Triggers the load on first use and returns null when it fails, so callers must
            // handle a null result.
            if (EnsureSmBiosTablesAreLoaded() == false)
            {
                Logger.Log(level_enum.Error, "ERROR: Failed to load SMBIOS Tables");
                return null;
            }

            // Type1Table cannot be null here, because a successful load requires at least one
            // converted Type 1 structure.
            return new SystemInfo
            {
                Vendor = Type1Table.Manufacturer,
                Model = Type1Table.ProductName,
                SKU = Type1Table.SkuNumber,
                IsVPro = (Type131Table != null)
            };
        }

        //This function parses SM BIOS tables with 'Type 4' information
        public static IList<CPUInfo> GetCPUInfos()
        {
            // Returns null when loading fails; after a successful load the list holds at least one
            // entry.
            if (EnsureSmBiosTablesAreLoaded() == false)
            {
                Logger.Log(level_enum.Error, "ERROR: Failed to load SMBIOS Tables");
                return null;
            }

            IList<CPUInfo> cpus = new List<CPUInfo>();
            // Entries keep the order of the Type 4 structures in the firmware buffer.
            foreach (var t4 in Type4Tables)
            {
                var cpu = new CPUInfo
                {
                    Vendor = t4.ProcessorManufacturer,
                    Generation = t4.ProcessorFamilyStr,
                    SmBiosFamilyId = (uint?)t4.ProcessorFamily,
                    Version = t4.ProcessorVersion,
                    X86CpuidFamilyId = CPUInfo.GetX86FamilyId(t4.ProcessorId),
                    X86CpuidModelId = CPUInfo.GetX86ModelId(t4.ProcessorId),
                    CoreCount = t4.CoreCount
                };
                cpus.Add(cpu);
            }

            return cpus;
        }

        #endregion

        #region "Internal Functions"

        /// <summary>
        /// Loads on the first call and caches success. A failed load is not cached, so each later
        /// call retries the whole fetch and parse.
        /// </summary>
        private static bool EnsureSmBiosTablesAreLoaded()
        {
            if (SmBiosTablesAreLoaded != true)
            {
                SmBiosTablesAreLoaded = LoadSmBiosTables();
            }
            if (SmBiosTablesAreLoaded != true)
            {
                Logger.Log(level_enum.Error, "ERROR: Failed to load SMBIOS Tables");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the two-call pattern: the first call with a null buffer and size 0 asks for the
        /// needed size, the second fills a buffer of that size.
        /// </summary>
        private static bool LoadSmBiosTables()
        {
            // Get the SMBIOS firmware table
            var bufferSize = GetSystemFirmwareTable(RSMB, 0, null, 0);
            // Allocated with the size from the first call, which may be zero; the check below
            // rejects that case after the second call.
            var tableBuffer = new byte[bufferSize];

            var retBufferSize = GetSystemFirmwareTable(RSMB, 0, tableBuffer, bufferSize);
            // A failed first call (size 0) or a size mismatch clears the cached raw data and
            // reports failure.
            if (bufferSize == 0 || retBufferSize != bufferSize)
            {
                Logger.Log(level_enum.Error,
                    $"ERROR: GetSystemFirmwareTable() returned unexpected size {retBufferSize}, expected size {bufferSize}");
                rawSmBiosData = null;
                rawSmBiosTables = null;
                return false;
            }

            // Strips the 8-byte header so that rawSmBiosTables starts at the first structure,
            // which is where ParseSmBiosTables expects to begin.
            rawSmBiosData = new RawSMBIOSData(tableBuffer);
            rawSmBiosTables = rawSmBiosData.SMBIOSTableData;

            // The result of parsing becomes the result of the load, so a buffer without the
            // required structures leaves the tables marked as not loaded.
            return ParseSmBiosTables();
        }

        /// <summary>
        /// Walks every structure in rawSmBiosTables, collects the converted types 1, 4 and 131,
        /// then enforces that at least one Type 1 and one central-processor Type 4 were found
        /// before publishing them to the static fields.
        /// </summary>
        private static bool ParseSmBiosTables()
        {
            using (var ms = new MemoryStream(rawSmBiosTables))
            {
                IList<Type1SmBiosTable> type1Tables = new List<Type1SmBiosTable>();
                IList<Type4SmBiosTable> type4Tables = new List<Type4SmBiosTable>();
                IList<Type131SmBiosTable> type131Tables = new List<Type131SmBiosTable>();
                // Each Parse call consumes one full structure, header, formatted bytes and
                // strings, so the loop ends exactly at the end of the buffer when every structure
                // is well formed.
                while (ms.Position < ms.Length)
                {
                    var baseTable = BaseSmBiosTable.Parse(ms);
                    // A structure whose header or formatted area cannot be read aborts the whole
                    // load, because the position of the next structure can no longer be known.
                    if (baseTable == null)
                    {
                        Logger.Log(level_enum.Error,
                            $"ERROR: Failed to parse SMBIOS table (offset={ms.Position}/{ms.Length})");
                        return false;
                    }
                    // Conversion failures below are only logged and the loop moves on, since Parse
                    // has already advanced past the structure; types not listed here are skipped
                    // without a log.
                    switch (baseTable.Type)
                    {
                        case 1:
                            var t1 = baseTable.ConvertTo<Type1SmBiosTable>();
                            if (t1 != null)
                            {
                                type1Tables.Add(t1);
                            }
                            else
                            {
                                Logger.Log(level_enum.Error,
                                    $"ERROR: Failed to parse SMBIOS Type 1 Table (offset={ms.Position}/{ms.Length})");
                            }
                            break;
                        case 4:
                            var t4 = baseTable.ConvertTo<Type4SmBiosTable>();
                            // When ConvertTo returns null, t4?.ProcessorType is null too, so a
                            // failed conversion falls into the error branch rather than the skip
                            // branch.
                            if (t4?.ProcessorType == Type4SmBiosTable.PROCESSOR_TYPE.CENTRAL_PROCESSOR)
                            {
                                type4Tables.Add(t4);
                            }
                            else if (t4?.ProcessorType == null)
                            {
                                Logger.Log(level_enum.Error,
                                    $"ERROR: Failed to parse SMBIOS Type 4 Table (offset={ms.Position}/{ms.Length})");
                            }
                            else
                            {
                                Logger.Log(level_enum.Info,
                                    $"Skipping non-central processor type: '{t4.ProcessorType}' while parsing SMBIOS Type 4 Table at (offset={ms.Position}/{ms.Length})");
                            }
                            break;
                        case 131:
                            var t131 = baseTable.ConvertTo<Type131SmBiosTable>();
                            if (t131 != null)
                            {
                                type131Tables.Add(t131);
                            }
                            else
                            {
                                Logger.Log(level_enum.Error,
                                    $"ERROR: Failed to parse SMBIOS Type 131 Table (offset={ms.Position}/{ms.Length})");
                            }
                            break;
                        default:
                            break;
                    }
                }
                // A missing Type 1 structure fails the load even when Type 4 structures exist,
                // because GetSystemInfo reads Type1Table without a null check.
                if (type1Tables.Count == 0)
                {
                    Logger.Log(level_enum.Error, "ERROR: SMBIOS has no Type 1 Tables");
                    return false;
                }
                if (type1Tables.Count > 1)
                {
                    Logger.Log(level_enum.Warning,
                        $"WARNING: SMBIOS has more than 1 Type 1 Tables ({type1Tables.Count}), using only the first table");
                }
                // Example: with two Type 1 structures the warning is logged and only the one that
                // appeared first in the buffer is used.
                Type1Table = type1Tables[0];

                // Non-central Type 4 structures were never added, so a buffer holding only those
                // also fails here.
                if (type4Tables.Count == 0)
                {
                    Logger.Log(level_enum.Error, "ERROR: SMBIOS has no Type 4 Tables");
                    return false;
                }
                Type4Tables = type4Tables.ToArray();

                // The absence of a type 131 structure is not an error; Type131Table is cleared so
                // IsVPro reports false.
                if (type131Tables.Count == 0)
                {
                    Type131Table = null; //Not an error, could be a PC
                }
                else
                {
                    if (type131Tables.Count > 1)
                    {
                        Logger.Log(level_enum.Warning,
                            $"SMBIOS has more than 1 ({type131Tables.Count}) Type 131 Tables");
                    }
                    // With several type 131 structures the first one in buffer order is used,
                    // after a warning.
                    Type131Table = type131Tables[0];
                }
            }
            return true;
        }

        #endregion
    }
}
