using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// Reads the airport records of a scenery BGL file. Only the airport record (id 0x003C) and,
    /// inside it, the taxi points, taxi paths, parkings and jetways are read.
    /// </summary>
    internal static class BGLFile
    {
        internal const uint Magic = 0x19920201;
        internal const uint AirportSection = 0x03;
        internal const ushort AirportRecord = 0x003C;
        internal const ushort TaxiPoints = 0x001A;
        internal const ushort TaxiPaths = 0x001C;
        internal const ushort Jetway = 0x003A;
        internal const ushort Parkings = 0x003D;
        internal const int AirportHeaderSize = 0x38;

        /// <summary>
        /// The file offsets of all airport records: header, section headers (20 bytes each), then
        /// for airport sections the subsection entries (16 or 20 bytes) pointing at the records.
        /// </summary>
        internal static List<long> AirportRecordOffsets(BinaryReader reader)
        {
            List<long> offsets = new List<long>();
            reader.BaseStream.Position = 0;
            if (reader.ReadUInt32() != Magic)
            {
                throw new InvalidDataException("Not a BGL file");
            }
            reader.BaseStream.Position = 0x14;
            uint sections = reader.ReadUInt32();
            for (uint section = 0; section < sections; section++)
            {
                reader.BaseStream.Position = 0x38 + section * 20;
                uint type = reader.ReadUInt32();
                uint entrySize = ((reader.ReadUInt32() & 0x10000) | 0x40000) >> 0x0E;
                uint subsections = reader.ReadUInt32();
                uint first = reader.ReadUInt32();
                if (type != AirportSection)
                {
                    continue;
                }
                for (uint subsection = 0; subsection < subsections; subsection++)
                {
                    reader.BaseStream.Position = first + subsection * entrySize + entrySize - 12;
                    uint records = reader.ReadUInt32();
                    long position = reader.ReadUInt32();
                    for (uint record = 0; record < records; record++)
                    {
                        reader.BaseStream.Position = position;
                        ushort id = reader.ReadUInt16();
                        uint size = reader.ReadUInt32();
                        if (id == AirportRecord)
                        {
                            offsets.Add(position);
                        }
                        position += size;
                    }
                }
            }
            return offsets;
        }

        internal static double Longitude(uint value)
        {
            return value * (360.0 / (3 * 0x10000000)) - 180.0;
        }

        internal static double Latitude(uint value)
        {
            return 90.0 - value * (180.0 / (2 * 0x10000000));
        }

        /// <summary>
        /// An airport ident: bits 5 to 31 hold the characters in base 38 (2-11 digits, 12-37 letters).
        /// </summary>
        internal static string Ident(uint value)
        {
            StringBuilder ident = new StringBuilder();
            for (uint rest = value >> 5; rest > 0; rest /= 38)
            {
                uint code = rest % 38;
                ident.Insert(0, code >= 12 ? (char)('A' + code - 12) : code >= 2 ? (char)('0' + code - 2) : ' ');
            }
            return ident.ToString().Trim();
        }
    }
}
