/*
 * Loads the shipped ground vehicle catalogue through GroundVehicleDB and checks its titles per
 * simulator: the XML is copied from beside the test assembly into the entry assembly's
 * Resources/QUAVELIN folder, the database is built, and the folder is deleted again even if
 * construction throws.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GaltaRa.TrafficController.Classes.Database;
using GaltaRa.TrafficController.Classes.Objects.Airports.GroundVehicles;
using GaltaRa.Utilities.FlightSimulator;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    /// <summary>
    /// The catalogue shipped in Resources/QUAVELIN, put beside the test host where the program
    /// looks for it.
    /// </summary>
    public class GroundVehicleDBTests
    {
        [Fact]
        public void CatalogueGivesTheTitlesOfEachVehicleTypeForASimulator()
        {
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(GroundVehicleDBTests).Assembly.Location), "Resources", "QUAVELIN", "AIG_GroundVehicleDB.xml");
            string folder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Resources", "QUAVELIN");
            Directory.CreateDirectory(folder);
            File.Copy(shipped, Path.Combine(folder, "AIG_GroundVehicleDB.xml"), true);
            GroundVehicleDB db;
            try
            {
                db = new GroundVehicleDB();
            }
            finally
            {
                // The database is read in its constructor, so the copy is not needed once the
                // object exists.
                Directory.Delete(folder, true);
            }

            Assert.Equal(new[] { "ASO_FollowMe" }, db.Vehicles.Where(n => n.FSType == FSType.MSFS2020 && n.VehicleType == VEHICLE_TYPE.FOLLOW_ME).Select(n => n.SimObjectTitle));
            Assert.Equal(new[] { "VEH_Stairs" }, db.Vehicles.Where(n => n.FSType == FSType.P3D && n.VehicleType == VEHICLE_TYPE.STAIRS).Select(n => n.SimObjectTitle));
            foreach (FSType sim in new[] { FSType.P3D, FSType.MSFS2020 })
            {
                // Sixteen distinct known vehicle types for each simulator, UNKNOWN left out.
                Assert.Equal(16, db.Vehicles.Where(n => n.FSType == sim && n.VehicleType != VEHICLE_TYPE.UNKNOWN).Select(n => n.VehicleType).Distinct().Count());
            }
        }
    }
}
