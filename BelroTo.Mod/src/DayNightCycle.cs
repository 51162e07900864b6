/*
 * Drives lighting, fog, haze, wind and sky from a table of keyframes keyed by tick, loaded from a
 * map-specific JSON file or a general fallback. Keys and values are sorted into two parallel
 * arrays, and the largest key becomes the length of a full cycle. Each battle frame, the current
 * UTC time gives a fraction of a scaled hour, offset by the server-set base time of day. SetTime
 * then finds the bracketing keyframes and blends their values into the world view. When no file is
 * found, nothing is registered and SetTime does nothing.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class DayNightCycle
    {
        private int _lastTotalIndex = -1;

        private int[] _dayNightCycleIndex;
        private MoviePointData[] _dayNightCycleData;
        private int _max;

        /// <summary>
        /// Offset added to the clock-derived fraction before SetTime wraps it to one cycle.
        /// </summary>
        private float baseTOD;

        private Random r = new Random();

        //make rain look better, but make fog/haze reasonable
        public bool OverrideFog = false;
     
        public DayNightCycle()
        {
            var filePath = BelroTo.GetMapPath(SuperKludge.MapName+"/DayNightCycle"+SuperKludge.DayNightVariant+".json");
            Game.Message("Loading DayNightCycle "+filePath);
            if (!File.Exists(filePath))
            {
                Game.Message("Could not find DayNightCycle for map ...");
                filePath = BelroTo.GetDataPath("DayNightCycle.json");
                if (!File.Exists(filePath))
                {
                    Game.Message("Could not find general DayNightCycle ...");
                    // Null arrays make SetTime return immediately, and no frame handler is
                    // registered.
                    _dayNightCycleIndex = null;
                    _dayNightCycleData = null;
                    _max = 0;
                    return;
                }
            }
            var dict = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<int, MoviePointData>>(File.ReadAllText(filePath));
            _dayNightCycleIndex =
                dict.OrderBy(x => x.Key)
                    .Select(x => x.Key)
                    .ToArray();
            _dayNightCycleData =
                dict.OrderBy(x => x.Key)
                    .Select(x => x.Value)
                    .ToArray();
            // The largest key marks the end of the cycle, so a fraction of 1 maps to it.
            _max = _dayNightCycleIndex.Last();
            BattleEvent.BattleFrameStarted(SetDefaultTime);
        }
        /// <summary>
        /// Cycles the time of day once per scaled hour and the cloud shadow rotation once per scaled ten minutes,
        /// both derived from the current UTC time.
        /// </summary>
        /// <param name="time">Frame time.</param>
        private void SetDefaultTime(float time)
        {
            DateTime EpochTime = new DateTime(2016, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan startTimespan = DateTime.UtcNow.ToUniversalTime() - EpochTime;
            float worldTimeScale = World.TimeScale;
            // Both periods shrink as the time scale grows: at TimeScale 2 a day lasts 1800 s, so
            // 900 s into it gives 0.5 before baseTOD is added.
            float dayTime = 3600 / worldTimeScale;
            float rotationTime = 600 / worldTimeScale;
            SetTime(baseTOD + (float)(startTimespan.TotalSeconds % dayTime / dayTime));
            Gamemode.SetCloudRotation((float)(startTimespan.TotalSeconds % rotationTime / rotationTime));
        }
        public void SetServerTimeOfDay(float percentage)
        {
            // The stored fraction is added every frame; e.g. baseTOD 0.25 with a clock fraction of
            // 0.9 gives 1.15, which SetTime wraps to 0.15.
            baseTOD = percentage;
        }
        public float TestRound(float val)
        {
            // Truncates toward zero to a multiple of 1/3500; e.g. 0.12345 becomes 432/3500, about
            // 0.123429. It is applied to the sun and moon directions.
            return ((int)(val * 3500)) / 3500.0f;
        }
        public Vector3 TestRound(Vector3 val)
        {
            return new Vector3(TestRound(val.X), TestRound(val.Y), TestRound(val.Z));
        }
        public void SetTime(float totalPercentage)
        {
            if (_dayNightCycleIndex == null)
                return;
            totalPercentage = totalPercentage % 1;
            var totalTick = (int)(totalPercentage * _max);
            _lastTotalIndex = totalTick;
            // With keys 0, 600, 1200, 2400 and a fraction of 0.375, the tick is 900. BinarySearch
            // returns the complement of insertion point 2, so index becomes 1 (key 600). A tick
            // before the first key gives -1, and the method returns.
            var index = Array.BinarySearch(_dayNightCycleIndex, totalTick);
            if (index < 0)
                index = ~index - 1;
            if (index < 0)
                return;
            // The data for the next keyframe wraps to the first entry after the last one.
            var nextIndex = index == _dayNightCycleIndex.Length - 1 ? 0 : index + 1;
            var current = (float)_dayNightCycleIndex[index] / _max;
            var next = (float)_dayNightCycleIndex[index + 1] / _max;

            // Continuing the example, current is 0.25 and next is 0.5, giving 0.5. After the
            // inversion, progress is 1 at the current key and falls toward 0 at the next.
            var progress = (totalPercentage - current) / (next - current);
            progress = 1 - progress;

            var currentData = _dayNightCycleData[index];
            var nextData = _dayNightCycleData[nextIndex];

            // Textures and cloud shadow settings come from the current keyframe only and are not
            // blended.
            MovieTexture environmentTexture = currentData.EnvironmentTexture.FirstOrDefault();
            MovieTexture environmentTexture2 = currentData.EnvironmentTexture2.FirstOrDefault();
            MovieTexture irradianceTexture = currentData.IrradianceTexture.FirstOrDefault();
            MovieTexture irradianceTexture2 = currentData.IrradianceTexture2.FirstOrDefault();

            var windVelocity = MovieTrail.GetTransitionValue(currentData.WindVelocity, nextData.WindVelocity, progress);

            var groundAmbientColor = MovieTrail.GetTransitionValue(currentData.GroundAmbientColor, nextData.GroundAmbientColor, progress);

            // Fog and haze densities and falloffs are divided down from the stored values by the
            // constants shown before they are applied.
            var fogDensity = MovieTrail.GetTransitionValue(currentData.FogDensity, nextData.FogDensity, progress) / 1000;
            var fogColor = MovieTrail.GetTransitionValue(currentData.FogColor, nextData.FogColor, progress);
            var fogHeight = MovieTrail.GetTransitionValue(currentData.FogHeight, nextData.FogHeight, progress);
            var fogHeightFalloff = MovieTrail.GetTransitionValue(currentData.FogHeightFalloff, nextData.FogHeightFalloff, progress) / 100;

            var hazeDensity = MovieTrail.GetTransitionValue(currentData.HazeDensity, nextData.HazeDensity, progress) / 100000;
            var hazeGroundColor = MovieTrail.GetTransitionValue(currentData.HazeGroundColor, nextData.HazeGroundColor, progress);
            var hazeSkyColor = MovieTrail.GetTransitionValue(currentData.HazeSkyColor, nextData.HazeSkyColor, progress);
            var hazeColorFalloff = MovieTrail.GetTransitionValue(currentData.HazeColorFalloff, nextData.HazeColorFalloff, progress) / 100;

            var sunColor = MovieTrail.GetTransitionValue(currentData.SunColor, nextData.SunColor, progress);
            var sunDirection = MovieTrail.GetTransitionValue(currentData.SunDirection, nextData.SunDirection, progress);
            var cloudShadowsTexture = currentData.CloudShadowsTexture.FirstOrDefault();
            var cloudShadowsSettings = currentData.CloudShadowsSettings;

            var moonColor = MovieTrail.GetTransitionValue(currentData.MoonColor, nextData.MoonColor, progress);
            var moonDirection = MovieTrail.GetTransitionValue(currentData.MoonDirection, nextData.MoonDirection, progress);

            // Color grading values are scaled by 255 into ColorInt with speed 1, so they blend
            // through the ColorSetting transition.
            var colorGradingSetting = MovieTrail.GetTransitionValue(
                new MoviePointData.ColorSetting
                {
                    ColorInt = currentData.ColorGradingSettings * 255,
                    Speed = 1f
                }, new MoviePointData.ColorSetting
                {
                    ColorInt = nextData.ColorGradingSettings * 255,
                    Speed = 1f
                }, progress);
            var colorGradingSetting2 = MovieTrail.GetTransitionValue(
                new MoviePointData.ColorSetting
                {
                    ColorInt = currentData.ColorGradingSettings2 * 255,
                    Speed = 1f
                }, new MoviePointData.ColorSetting
                {
                    ColorInt = nextData.ColorGradingSettings2 * 255,
                    Speed = 1f
                }, progress);

            var colorGradingColor = MovieTrail.GetTransitionValue(currentData.ColorGradingColor, nextData.ColorGradingColor, progress);

            sunDirection = TestRound(sunDirection);
            moonDirection = TestRound(moonDirection);

            World.View.SetAmbientLighting(groundAmbientColor, environmentTexture?.Texture, environmentTexture2?.Texture, irradianceTexture?.Texture, irradianceTexture2?.Texture);
            if (!OverrideFog)
            {
                World.View.SetFog(fogDensity, fogColor, fogHeight, fogHeightFalloff);
                World.View.SetHaze(hazeDensity, hazeGroundColor, hazeSkyColor, hazeColorFalloff);
            }
            else {
                // With OverrideFog set, fog density is clamped to 0–0.005 and haze density to
                // 0–0.0005, while colors, heights and falloffs pass through unchanged.
                World.View.SetFog(MathHelper.Clamp(fogDensity, 0.0f, 0.005f), fogColor, fogHeight, fogHeightFalloff);
                World.View.SetHaze(MathHelper.Clamp(hazeDensity, 0.0f, 0.0005f), hazeGroundColor, hazeSkyColor, hazeColorFalloff);
            }
            World.View.SetSunLighting(sunColor, sunDirection, cloudShadowsTexture?.Texture, currentData.CloudShadowsSettings);
            World.View.SetColorGrading(colorGradingSetting,
                                       colorGradingColor,
                                        colorGradingSetting2);
            World.View.SetWind(windVelocity);
            // Sun and moon are passed to the game mode as well as to the view, using the rounded
            // directions.
            Gamemode.SetLighting(sunDirection, sunColor, moonDirection, moonColor);
        }
    }
}
