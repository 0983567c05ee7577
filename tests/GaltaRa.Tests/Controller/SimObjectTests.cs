/*
 * Builds a temporary aircraft folder holding an aircraft.cfg and a flight_model.cfg, reads it with
 * SimObjectInfo.Read, and checks the titles, contact points and interactive points it parses. It
 * then checks that a subfolder with no configuration file reads as null.
 */
using System;
using System.IO;
using System.Linq;
using GaltaRa.TrafficController.Classes.Cache;
using Xunit;

namespace GaltaRa.Tests.Controller
{
    public class SimObjectTests
    {
        [Fact]
        public void AircraftFolderIsReadWithItsTitlesContactPointsAndDoors()
        {
            // Each run gets its own GUID-named folder under the temp path, so runs never see each
            // other's files.
            string folder = Path.Combine(Path.GetTempPath(), "galtara-simobject-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "texture.LH"));
            // Section headers differ in case, one title has a trailing semicolon remark and the
            // other is quoted, and point.1 is written before point.0. The assertions below expect
            // all of these to be read.
            File.WriteAllText(Path.Combine(folder, "aircraft.cfg"),
                "[fltsim.0]\ntitle=AI A320 Lufthansa ; livery\n[FLTSIM.1]\ntitle = \"AI A320 Condor\"\n"
                + "[contact_points]\npoint.1 = 1, -2.0, -6.5, -7.9\npoint.0 = 1, 12.5, 0.0, -7.2, 1500\n");
            File.WriteAllText(Path.Combine(folder, "flight_model.cfg"),
                "[INTERACTIVE POINTS]\nnumber_of_interactive_points = 2\n"
                + "interactive_point.0 = 0.4, 40.2, -6.1, 3.0, 0, 0, 0, -90\ninteractive_point.1 = 0.4, 30.5, 6.2, 1.0, 1, 0, 0, 90\n");

            SimObjectInfo info = SimObjectInfo.Read(folder);

            Assert.True(info.Contains("AI A320 Lufthansa"));
            Assert.True(info.Contains("AI A320 Condor"));
            // Point 0 comes first although it is written second, so the points are ordered by
            // their index, not by their place in the file.
            Assert.Equal(new[] { 12.5f, -2.0f }, info.ContactPoints.Select(n => n.OffsetX));
            Assert.Equal(-6.5f, info.ContactPoints[1].OffsetY);
            // The cargo door (type 1) is on the right, behind the main door.
            InteractionPointInfo cargo = info.InteractionPoints.Single(n => n.Type == 1);
            // Interactive point 1 gives 30.5 as OffsetZ from its second value, 6.2 as OffsetX from
            // its third, and 90 as Orientation from its last.
            Assert.Equal(new[] { 6.2f, 30.5f, 90f }, new[] { cargo.OffsetX, cargo.OffsetZ, cargo.Orientation });
            // texture.LH holds no aircraft.cfg, so Read returns null rather than an empty result.
            Assert.Null(SimObjectInfo.Read(Path.Combine(folder, "texture.LH")));
        }
    }
}
