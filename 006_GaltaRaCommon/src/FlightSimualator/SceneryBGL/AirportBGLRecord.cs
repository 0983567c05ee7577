using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// The ground layout of one airport record.
    /// </summary>
    public class AirportBGLRecord
    {
        public double Lat { get; private set; }

        public double Lon { get; private set; }

        public List<TaxiPointBGLEntry> TaxiPoints { get; } = new List<TaxiPointBGLEntry>();

        public List<TaxiPathBGLEntry> TaxiPaths { get; } = new List<TaxiPathBGLEntry>();

        public List<ParkingBGLEntry> Parkings { get; } = new List<ParkingBGLEntry>();

        /// <summary>
        /// Reads the record the info points at. Subrecords are a 2-byte id and a 4-byte size that
        /// counts the 6 header bytes; a list subrecord then holds a 2-byte count.
        /// </summary>
        public static AirportBGLRecord Read(AirportBGLInfo info)
        {
            AirportBGLRecord record = new AirportBGLRecord();
            // Jetways are kept as [name, number] pairs and matched after all subrecords are read,
            // since one may come before its parking.
            List<int[]> jetways = new List<int[]>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(info.File)))
            {
                // The 4-byte record size follows the 2-byte id and counts from the record's start.
                // end is exclusive.
                reader.BaseStream.Position = info.Offset + 2;
                long end = info.Offset + reader.ReadUInt32();
                reader.BaseStream.Position = info.Offset + 0x0C;
                record.Lon = BGLFile.Longitude(reader.ReadUInt32());
                record.Lat = BGLFile.Latitude(reader.ReadUInt32());

                // Subrecords begin after the 0x38-byte airport header.
                long position = info.Offset + BGLFile.AirportHeaderSize;
                // Six bytes are needed for a subrecord's id and size.
                while (position + 6 <= end)
                {
                    reader.BaseStream.Position = position;
                    ushort id = reader.ReadUInt16();
                    uint size = reader.ReadUInt32();
                    switch (id)
                    {
                        case BGLFile.TaxiPoints:
                            record.readTaxiPoints(reader);
                            break;
                        case BGLFile.TaxiPaths:
                            record.readTaxiPaths(reader);
                            break;
                        case BGLFile.Parkings:
                            record.readParkings(reader);
                            break;
                        case BGLFile.Jetway:
                            // Number is read before name, but the pair is stored name first to
                            // match the HasJetway test.
                            int number = reader.ReadUInt16();
                            jetways.Add(new int[] { reader.ReadUInt16(), number });
                            break;
                    }
                    // Steps by the declared size, so bytes a reader leaves unread do not matter.
                    // The floor of 6 keeps a zero size from looping forever.
                    position += System.Math.Max(size, 6);
                }
            }
            foreach (ParkingBGLEntry parking in record.Parkings)
            {
                // Name and number must both match. Without jetways every parking gets false.
                parking.HasJetway = jetways.Any(n => n[0] == parking.Name && n[1] == parking.Number);
            }
            return record;
        }

        /// <summary>
        /// 12 bytes a point: type, orientation, 2 unused bytes, longitude, latitude.
        /// </summary>
        private void readTaxiPoints(BinaryReader reader)
        {
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                byte type = reader.ReadByte();
                reader.ReadBytes(3);
                uint lon = reader.ReadUInt32();
                uint lat = reader.ReadUInt32();
                // Index continues from the list's count, so a second taxi-point subrecord keeps
                // numbering on.
                this.TaxiPoints.Add(new TaxiPointBGLEntry { Index = this.TaxiPoints.Count, Type = type, Longitude = BGLFile.Longitude(lon), Latitude = BGLFile.Latitude(lat) });
            }
        }

        /// <summary>
        /// 20 bytes a path: start, end (bits 0-11), type (bits 0-4), name index, lights, surface,
        /// width, weight limit, 4 unused bytes.
        /// </summary>
        private void readTaxiPaths(BinaryReader reader)
        {
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                int start = reader.ReadUInt16();
                // Only 12 bits are kept, so end is at most 4095. start is not masked.
                int end = reader.ReadUInt16() & 0x0FFF;
                int type = reader.ReadByte() & 0x1F;
                // Skips the name index, lights and surface.
                reader.ReadBytes(3);
                float width = reader.ReadSingle();
                // Skips the weight limit and the 4 unused bytes.
                reader.ReadBytes(8);
                this.TaxiPaths.Add(new TaxiPathBGLEntry { StartIndex = start, EndIndex = end, Type = type, Width = width });
            }
        }

        /// <summary>
        /// A parking: flags (name bits 0-5, push-back 6-7, type 8-11, number 12-23, airline count
        /// 24-31), radius, heading, four tee offsets, longitude, latitude, then 4 bytes an airline.
        /// </summary>
        private void readParkings(BinaryReader reader)
        {
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                uint flags = reader.ReadUInt32();
                float radius = reader.ReadSingle();
                // Skips the heading and the four tee offsets.
                reader.ReadBytes(20);
                uint lon = reader.ReadUInt32();
                uint lat = reader.ReadUInt32();
                // Skips the airline codes, 4 bytes each with the count in the top byte: a count of
                // 2 skips 8. The next parking starts right after them.
                reader.ReadBytes((int)(flags >> 24) * 4);
                this.Parkings.Add(new ParkingBGLEntry
                {
                    Index = this.Parkings.Count,
                    Name = (int)(flags & 0x3F),
                    Type = (int)((flags >> 8) & 0x0F),
                    Number = (int)((flags >> 12) & 0x0FFF),
                    Radius = radius,
                    Longitude = BGLFile.Longitude(lon),
                    Latitude = BGLFile.Latitude(lat)
                });
            }
        }
    }
}
