/*
 * Parses METAR strings, both the internet format and the simulator's observations with their
 * &-extensions, and checks the surface wind, visibility, weather condition and temperature each
 * gives.
 */
using GaltaRa.Common.Aviation.Weather;
using GaltaRa.Common.Environment.Weather;
using GaltaRa.Common.FlightSimulator.Weather;
using Xunit;

namespace GaltaRa.Tests.Airports
{
    public class METARTests
    {
        [Fact]
        public void InternetReportGivesWindVisibilitySevereWeatherAndTemperature()
        {
            // Visibility is the 0300 group, not the runway range R25C/0550 or the TEMPO 4000; of
            // -RA and +TSRA the heavy thunderstorm becomes the condition.
            METAR metar = new METAR_NOAA("EDDF 121050Z 24012G25KT 0300 R25C/0550 -RA +TSRA BKN015CB 12/09 Q1012 TEMPO 4000 SHRA");

            Wind wind = metar.GetSurfaceWind();
            Assert.Equal(new double[] { 240, 12, 25 }, new double[] { wind.Direction, wind.Speed, wind.Gust });
            Assert.Equal(300, metar.GetSurfaceVisibility().VisibilityInMeters);
            WeatherCondition condition = metar.GetCondition();
            Assert.True(condition.IsServere);
            Assert.Equal(CONDITION_DESCRIPTOR.THUNDERSTORM, condition.Descriptor);
            Assert.Equal(WEATHER_PHENOMENA.THUNDERSTORM, condition.Phenomena);
            Assert.Equal(12, metar.Temperature);
        }

        [Fact]
        public void StatuteMilesAndFrostAreReadAndRemarksIgnored()
        {
            // VRB wind reads as direction -1, and the +FC after RMK is not taken as the condition,
            // which stays mist.
            METAR metar = new METAR_NOAA("KJFK 121051Z VRB03KT 1 1/2SM BR OVC004 M02/M03 A2992 RMK AO2 +FC");

            Assert.Equal(-1, metar.GetSurfaceWind().Direction);
            // 1 1/2SM is 1.5 × 1609.344 = 2414.016 m, compared to whole metres.
            Assert.Equal(2414, metar.GetSurfaceVisibility().VisibilityInMeters, 0);
            Assert.False(metar.GetCondition().IsServere);
            Assert.Equal(WEATHER_PHENOMENA.MIST, metar.GetCondition().Phenomena);
            Assert.Equal(-2, metar.Temperature);
        }

        [Fact]
        public void SimulatorObservationDropsExtensionsAndTakesTheSurfaceGroups()
        {
            // The &-extensions are dropped; of the wind groups the first, the surface one, is
            // taken, and of the visibilities 0800, not 9999.
            METAR metar = new METAR_Simulator("EDDF&A110 121050Z 24012KT&D975NG 27040KT&A1500 0800&B-451&D3048 9999&B3000 MIFG 05/04&A0 Q1012");

            Assert.Equal(240, metar.GetSurfaceWind().Direction);
            Assert.Equal(800, metar.GetSurfaceVisibility().VisibilityInMeters);
            Assert.Equal(CONDITION_DESCRIPTOR.MINIMAL_SHALLOW, metar.GetCondition().Descriptor);
            Assert.Equal(WEATHER_PHENOMENA.FOG, metar.GetCondition().Phenomena);
            Assert.Equal(5, metar.Temperature);
        }
    }
}
