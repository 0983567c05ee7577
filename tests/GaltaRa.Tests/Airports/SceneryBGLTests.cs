/*
 * Writes a BGL scenery file byte by byte and checks what AirportBGLInfo and
 * Airport_FlightSimulator read from it. Lon, Lat, Subrecord, AirportRecord and WriteFile are
 * internal so GroundOperationsTests can build its own airports: subrecords are joined into an
 * airport record, which WriteFile places after a record of another kind in a temp file. The first
 * test reads the position, taxi graph and stands and then clears them; the second refuses a text
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaltaRa.Common.FlightSimualator.SceneryBGL;
using GaltaRa.Common.FlightSimulator.Airports;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    /// <summary>
    /// A BGL file made here: a section of another kind, then an airport section (20-byte subsection
    /// entries) whose records are an unrelated record and airport EDDX with three taxi points, three
    /// paths, a jetway gate and a ramp.
    /// </summary>
    public class SceneryBGLTests
    {
        /// <summary>
        /// Maps longitude -180..180 onto 0..3×2^28 units: 8.0 gives 188 × 805306368 / 360 ≈
        /// 420548881.07, rounded to 420548881.
        /// </summary>
        internal static uint Lon(double lon)
        {
            return (uint)System.Math.Round((lon + 180.0) * 3 * 0x10000000 / 360.0);
        }

        /// <summary>
        /// Latitude counts down from 90 over 2×2^28 units: 50.0 gives 40 × 536870912 / 180 ≈
        /// 119304647.11, rounded to 119304647.
        /// </summary>
        internal static uint Lat(double lat)
        {
            return (uint)System.Math.Round((90.0 - lat) * 2 * 0x10000000 / 180.0);
        }

        /// <summary>
        /// Packs the ICAO in base 38, digits as 2 to 11 and capital letters as 12 to 37, then
        /// shifts left five bits: EDDX is ((16×38+15)×38+15)×38+35 = 900217, shifted to 28806944.
        /// </summary>
        private static uint Ident(string ident)
        {
            uint value = 0;
            foreach (char c in ident)
            {
                value = value * 38 + (uint)(char.IsDigit(c) ? c - '0' + 2 : c - 'A' + 12);
            }
            return value << 5;
        }

        /// <summary>
        /// Writes the 2-byte id and a 4-byte size that counts this 6-byte header, then the body
        /// starting with the 2-byte count; GroundOperationsTests' seven 12-byte taxi points give 2
        /// + 84 = 86 body bytes and a size of 92.
        /// </summary>
        internal static byte[] Subrecord(ushort id, ushort count, System.Action<BinaryWriter> items)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write(count);
            items(writer);
            MemoryStream record = new MemoryStream();
            BinaryWriter recordWriter = new BinaryWriter(record);
            recordWriter.Write(id);
            recordWriter.Write((uint)(body.Length + 6));
            recordWriter.Write(body.ToArray());
            return record.ToArray();
        }

        private static byte[] Subrecords()
        {
            List<byte> subrecords = new List<byte>();
            subrecords.AddRange(Subrecord(0x001A, 3, w =>
            {
                // Points 0 and 2 are type 1 and point 1 type 2, read back as Normal, HoldShort,
                // Normal; the indexes come from the order written.
                foreach (var point in new[] { (1, 50.030, 8.560), (2, 50.031, 8.561), (1, 50.032, 8.562) })
                {
                    w.Write((byte)point.Item1);
                    w.Write(new byte[3]);
                    w.Write(Lon(point.Item3));
                    w.Write(Lat(point.Item2));
                }
            }));
            subrecords.AddRange(Subrecord(0x003D, 2, w =>
            {
                // GATE_A 12, GATE_HEAVY, one airline code.
                w.Write((uint)(12 | (10 << 8) | (12 << 12) | (1 << 24)));
                w.Write(30f);
                w.Write(new byte[20]);
                w.Write(Lon(8.563));
                w.Write(Lat(50.033));
                // The one airline code announced from bit 24 of the gate's flags (name 12, type 10
                // from bit 8, number 12 from bit 12) follows as four bytes; the ramp below
                // announces none and has none.
                w.Write(new byte[] { (byte)'D', (byte)'L', (byte)'H', 0 });
                // PARKING 5, RAMP_GA_SMALL.
                w.Write((uint)(1 | (2 << 8) | (5 << 12)));
                w.Write(10f);
                w.Write(new byte[20]);
                w.Write(Lon(8.564));
                w.Write(Lat(50.034));
            }));
            subrecords.AddRange(Subrecord(0x001C, 3, w =>
            {
                // start, end (designator bits above bit 11), type (drawing flags above bit 4), width.
                foreach (var path in new[] { (0, 1, 0x01, 20f), (1, 0x3002, 0x02, 45f), (2, 1, 0x23, 15f) })
                {
                    w.Write((ushort)path.Item1);
                    // End 0x3002 reads as index 2 once bits 12 and 13 are dropped, giving 1-2 in
                    // the test.
                    w.Write((ushort)path.Item2);
                    // Type 0x23 reads as 3 once bit 5 is dropped, giving 2-1:3:15.
                    w.Write((byte)path.Item3);
                    w.Write(new byte[3]);
                    w.Write(path.Item4);
                    w.Write(new byte[8]);
                }
            }));
            // Jetway at GATE_A 12: parking number, gate name, no scenery object.
            subrecords.AddRange(new byte[] { 0x3A, 0, 14, 0, 0, 0, 12, 0, 12, 0, 0, 0, 0, 0 });
            // The jetway record just added gives its length as 14, its own 6-byte header included;
            // through it the test reads GATE A 12 with HasJetway True.
            return subrecords.ToArray();
        }

        /// <summary>
        /// Airport EDDX, or the given ICAO, with the subrecords.
        /// </summary>
        internal static byte[] AirportRecord(byte[] subrecords, string icao = "EDDX")
        {
            MemoryStream record = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(record);
            // The size counts the 0x38-byte header, 2 + 4 + 6 + 4 + 4 + 20 + 4 + 12 = 56, plus the
            // subrecords.
            writer.Write((ushort)0x003C);
            writer.Write((uint)(0x38 + subrecords.Length));
            writer.Write(new byte[6]);
            writer.Write(Lon(8.5706));
            writer.Write(Lat(50.0333));
            writer.Write(new byte[20]);
            writer.Write(Ident(icao));
            writer.Write(new byte[12]);
            writer.Write(subrecords);
            return record.ToArray();
        }

        internal static string WriteFile(byte[] airport)
        {
            // A 10-byte record of another kind, sized by its own header, which the reader has to
            // pass over to reach the airport.
            byte[] other = { 0x24, 0, 10, 0, 0, 0, 1, 2, 3, 4 };
            // The header is 0x38 bytes and two 20-byte section entries follow, so the subsection
            // entry starts at 96 and the records at 116, after that one 20-byte entry.
            const uint subsections = 0x38 + 2 * 20;
            const uint records = subsections + 20;

            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".bgl");
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(0x19920201u);
                writer.Write(0x38u);
                writer.Write(0ul);
                writer.Write(0x08051803u);
                writer.Write(2u);
                writer.Write(new byte[32]);
                // Two section entries of five uints: the first has no subsections, the second
                // points at one 20-byte subsection entry.
                writer.Write(new uint[] { 0x17, 0, 0, 0, 0 }.SelectMany(System.BitConverter.GetBytes).ToArray());
                writer.Write(new uint[] { 0x03, 0x10000, 1, subsections, 20 }.SelectMany(System.BitConverter.GetBytes).ToArray());
                // The subsection entry: two records starting at 116, their lengths added.
                writer.Write(new uint[] { 0, 0, 2, records, (uint)(other.Length + airport.Length) }.SelectMany(System.BitConverter.GetBytes).ToArray());
                writer.Write(other);
                writer.Write(airport);
            }
            return path;
        }

        [Fact]
        public void AirportReadFromTheSceneryGivesItsPositionTaxiGraphAndStands()
        {
            List<AirportBGLInfo> infos = AirportBGLInfo.Read(WriteFile(AirportRecord(Subrecords())), true);

            AirportBGLInfo info = Assert.Single(infos);
            Assert.Equal("EDDX", info.ICAO);
            Assert.Equal(50.0333, info.Lat, 5);
            Assert.Equal(8.5706, info.Lon, 5);
            Assert.True(info.IsAddon);

            Airport_FlightSimulator airport = new Airport_FlightSimulator(info.ICAO);
            airport.AddBGL(info);
            airport.ReadAirportBGLRecord();

            Assert.Equal(50.0333, airport.Location.getLAT(), 5);
            // Indexes follow the order the points were written in.
            Assert.Equal(new[] { 0, 1, 2 }, airport.TaxiwayPoints.Select(n => n.Index).ToArray());
            Assert.Equal(new[] { TaxiwayPointType.Normal, TaxiwayPointType.HoldShort, TaxiwayPointType.Normal }, airport.TaxiwayPoints.Select(n => n.Type).ToArray());
            Assert.Equal(8.561, airport.TaxiwayPoints[1].Location.getLON(), 5);
            Assert.Equal(new[] { "0-1:1:20", "1-2:2:45", "2-1:3:15" }, airport.Taxiways.Select(n => n.StartIndex + "-" + n.EndIndex + ":" + n.Type + ":" + n.Width));

            Parking_FlightSimulator[] stands = airport.ParkingSpots.Cast<Parking_FlightSimulator>().ToArray();
            // The jetway record marks the gate; the ramp has none.
            Assert.Equal(new[] { "GATE A 12 GATE_HEAVY True 30", "PARKING 5 RAMP_GA_SMALL False 10" }, stands.Select(n => n.Name + " " + n.Number + " " + n.Type + " " + n.HasJetway + " " + n.Radius));
            // The ramp's Index is its position, 1, among the stands written.
            Assert.Equal(1, stands[1].Index);
            Assert.Equal(50.034, stands[1].Location.getLAT(), 5);

            // ClearBGL empties the taxi points and stands read from the scenery.
            airport.ClearBGL();
            Assert.Empty(airport.TaxiwayPoints);
            Assert.Empty(airport.ParkingSpots);
        }

        [Fact]
        public void AFileThatIsNoBglIsRefused()
        {
            // GetTempFileName creates the file, which is then overwritten with plain text.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "no scenery here");

            Assert.Throws<InvalidDataException>(() => AirportBGLInfo.Read(path, false));
        }
    }
}
