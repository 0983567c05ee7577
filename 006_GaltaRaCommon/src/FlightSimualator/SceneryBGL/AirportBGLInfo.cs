using System.Collections.Generic;
using System.IO;

namespace GaltaRa.Common.FlightSimualator.SceneryBGL
{
    /// <summary>
    /// Where an airport record lies in the scenery, with its ident and position.
    /// </summary>
    public class AirportBGLInfo
    {
        public string ICAO { get; private set; }

        public double Lat { get; private set; }

        public double Lon { get; private set; }

        /// <summary>
        /// True for add-on scenery, which takes the place of the default airport.
        /// </summary>
        public bool IsAddon { get; private set; }

        public string File { get; private set; }

        internal long Offset { get; private set; }

        /// <summary>
        /// One entry per airport record in the BGL file.
        /// </summary>
        public static List<AirportBGLInfo> Read(string file, bool isAddon)
        {
            List<AirportBGLInfo> airports = new List<AirportBGLInfo>();
            using (BinaryReader reader = new BinaryReader(System.IO.File.OpenRead(file)))
            {
                foreach (long offset in BGLFile.AirportRecordOffsets(reader))
                {
                    reader.BaseStream.Position = offset + 0x0C;
                    uint lon = reader.ReadUInt32();
                    uint lat = reader.ReadUInt32();
                    reader.BaseStream.Position = offset + 0x28;
                    airports.Add(new AirportBGLInfo
                    {
                        ICAO = BGLFile.Ident(reader.ReadUInt32()),
                        Lat = BGLFile.Latitude(lat),
                        Lon = BGLFile.Longitude(lon),
                        IsAddon = isAddon,
                        File = file,
                        Offset = offset
                    });
                }
            }
            return airports;
        }
    }
}
