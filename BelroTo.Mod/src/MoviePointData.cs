/*
 * Holds the settings for one point of a movie camera path: movement speed and waiting, actor
 * animations and model changes, camera lens values, and environment, fog, haze, colour grading,
 * sun and moon lighting. Two nested types pair a colour or a direction with its own Speed. A
 * default constructor keeps every field initializer, and a copy constructor builds an independent
 * copy for many of the fields. The static PointData helper takes a trail point and returns the
 * data it carries, or null when the point is not one of the two movie point types.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class MoviePointData
    {
        /// <summary>
        /// Pairs a colour, stored as 0–255 channel values, with a Speed value.
        /// </summary>
        public class ColorSetting
        {
            public Vector4 ColorInt = new Vector4(255f, 255f, 255f, 255f);
            /// <summary>
            /// Computed on every read, so it always follows the current ColorInt. For example, the
            /// ground ambient default of 35 gives about 0.137 per channel, and 255 gives 1.0.
            /// </summary>
            public Vector4 ColorFloat => ColorInt / 255f;
            public float Speed;
        }

        /// <summary>
        /// Pairs a direction vector with a Speed value, in the same shape as ColorSetting.
        /// </summary>
        public class DirectionSetting
        {
            public Vector3 Direction;
            public float Speed;
        }

        public float Speed = 1.6f;
        public float WaitAtPoint = 0.0f;
        public bool MoveSideways = false;
        public List<MovieActorAnimation> StandAnimation = new List<MovieActorAnimation> { new MovieActorAnimation("/mod/characters/newmale/Animations/Unarmed/Locomotions/Idle") };
        public List<MovieActorAnimation> WalkAnimation = new List<MovieActorAnimation> { new MovieActorAnimation("/mod/characters/newmale/Animations/Unarmed/Locomotions/WalkForward") };
        public List<MovieActorModel> ModelChange = new List<MovieActorModel>();
        public float AccelerationTimespanInSeconds = 0f;
        public Transform CamRotation = global::BelroTo.Sdk.Internals.Transform.Identity;
        public Vector2 CamTargetStrength = new Vector2(1f, 1f);
        public Vector2 FieldOfView = new Vector2(60f, 1f);
        public Vector2 Near = new Vector2 (0.3f, 1f);
        public Vector2 Far = new Vector2(5000, 1f);
        public Vector2 FocusDistance = new Vector2(0f, 1f);
        public Vector2 DepthOfField = new Vector2(0f, 1f);
        public Vector2 CocSize = new Vector2(0f, 1f);
        public int CameraSigmoid = 3;

        public List<MovieTexture> EnvironmentTexture = new List<MovieTexture> { new MovieTexture("/core/env/env_plain") };
        public List<MovieTexture> EnvironmentTexture2 = new List<MovieTexture> { new MovieTexture("/core/env/env_plain") };
        public List<MovieTexture> IrradianceTexture = new List<MovieTexture> { new MovieTexture("/core/env/irr_plain") };
        public List<MovieTexture> IrradianceTexture2 = new List<MovieTexture> { new MovieTexture("/core/env/irr_plain") };

        /// <summary>
        /// Alpha is 255 here, while ColorGradingColor and MoonColor further down default to
        /// all-zero channels, alpha included.
        /// </summary>
        public ColorSetting GroundAmbientColor = new ColorSetting { ColorInt = new Vector4(35, 35, 35, 255), Speed = 1f };
        public Vector2 WindVelocity = new Vector2(0.868f, 0.496f);

        public Vector2 FogDensity = new Vector2(0.0f, 1f);
        public ColorSetting FogColor = new ColorSetting { ColorInt = new Vector4(80, 120, 90, 255), Speed = 1f };
        public Vector2 FogHeight = new Vector2(1f, 1f);
        public Vector2 FogHeightFalloff = new Vector2(1f, 1f);

        public Vector2 HazeDensity = new Vector2(0f, 1f);
        public Vector2 HazeColorFalloff = new Vector2(1f, 1f);
        public ColorSetting HazeGroundColor = new ColorSetting { ColorInt = new Vector4(102, 153, 230, 255), Speed = 1f };
        public ColorSetting HazeSkyColor = new ColorSetting { ColorInt = new Vector4(102, 153, 230, 255), Speed = 1f };
        public Vector4 ColorGradingSettings = new Vector4(0, 0, 0, 0);
        public ColorSetting ColorGradingColor = new ColorSetting { ColorInt = new Vector4(0, 0, 0, 0), Speed = 1f };
        public Vector4 ColorGradingSettings2 = new Vector4(0, 0, 0, 0);

        public ColorSetting SunColor = new ColorSetting { ColorInt = new Vector4(255, 215, 215, 255), Speed = 1f };
        public DirectionSetting SunDirection = new DirectionSetting { Direction = new Vector3(0.2933376f, -0.6259213f, -0.72261715f), Speed = 1f };
        public List<MovieTexture> CloudShadowsTexture = new List<MovieTexture>();
        public Vector4 CloudShadowsSettings = new Vector4(1, 4, 5, 1);

        public ColorSetting MoonColor = new ColorSetting { ColorInt = new Vector4(0, 0, 0, 0), Speed = 1f };
        public DirectionSetting MoonDirection = new DirectionSetting { Direction = new Vector3(0.2933376f, -0.6259213f, -0.72261715f), Speed = 1f };
        public Transform ConstructionPosition = global::BelroTo.Sdk.Internals.Transform.Identity;
        public System.Guid ConstructionBlueprint = System.Guid.Empty;
        public string CustomFunction = "";
        // uses the elapsed time the camera users to move from one to the next point
        public float ElapsedTimeAtPosition = -1f;
        /// <summary>
        /// Has no initializer, so it is null unless the caller assigns it, and the copy constructor
        /// does not carry it over.
        /// </summary>
        public List<KeyValuePair<Transform, System.Guid>> Additional;

        public MoviePointData()
        {
        }

        /// <summary>
        /// Copies field by field. The animation and model lists are cloned element by element. The
        /// texture lists become new lists that hold the same elements. Each colour and direction
        /// setting gets a new wrapper object, so editing the copy's ColorInt or Speed leaves the
        /// source untouched. Fields that are not assigned here keep their initializer values in the
        /// copy. These include CamRotation, CamTargetStrength, CameraSigmoid, ConstructionPosition,
        /// ConstructionBlueprint, ElapsedTimeAtPosition and Additional. A null newPoint, a null
        /// list, or a null setting on the source throws NullReferenceException.
        /// </summary>
        public MoviePointData(MoviePointData newPoint)
        {
            Speed = newPoint.Speed;
            // The `as` cast yields a null element if Clone returns an object of another type. A
            // null element in the source list throws when Clone is called on it.
            StandAnimation = new List<MovieActorAnimation>(newPoint.StandAnimation.Select(x => (x.Clone() as MovieActorAnimation)).ToList());
            WalkAnimation = new List<MovieActorAnimation>(newPoint.WalkAnimation.Select(x => (x.Clone() as MovieActorAnimation)).ToList());
            ModelChange = new List<MovieActorModel>(newPoint.ModelChange.Select(x => (x.Clone() as MovieActorModel)).ToList());
            WaitAtPoint = newPoint.WaitAtPoint;
            MoveSideways = newPoint.MoveSideways;
            AccelerationTimespanInSeconds = newPoint.AccelerationTimespanInSeconds;
            FieldOfView = newPoint.FieldOfView;
            Near = newPoint.Near;
            Far = newPoint.Far;
            FocusDistance = newPoint.FocusDistance;
            DepthOfField = newPoint.DepthOfField;
            CocSize = newPoint.CocSize;
            // The list copy constructor makes a separate list but shares its MovieTexture elements
            // with the source. Adding or removing entries on one point does not affect the other.
            EnvironmentTexture = new List<MovieTexture>(newPoint.EnvironmentTexture);
            EnvironmentTexture2 = new List<MovieTexture>(newPoint.EnvironmentTexture2);
            IrradianceTexture = new List<MovieTexture>(newPoint.IrradianceTexture);
            IrradianceTexture2 = new List<MovieTexture>(newPoint.IrradianceTexture2);
            // Vector4, Vector2 and Vector3 values are assigned straight across. Only the
            // ColorSetting and DirectionSetting holders are rebuilt, because they are classes that
            // would otherwise be shared between both points.
            GroundAmbientColor = new ColorSetting { ColorInt = newPoint.GroundAmbientColor.ColorInt, Speed = newPoint.GroundAmbientColor.Speed };
            WindVelocity = newPoint.WindVelocity;
            FogDensity = newPoint.FogDensity;
            FogColor = new ColorSetting{ ColorInt = newPoint.FogColor.ColorInt, Speed = newPoint.FogColor.Speed};
            FogHeight = newPoint.FogHeight;
            FogHeightFalloff = newPoint.FogHeightFalloff;
            HazeDensity = newPoint.HazeDensity;
            HazeGroundColor = new ColorSetting { ColorInt = newPoint.HazeGroundColor.ColorInt, Speed = newPoint.HazeGroundColor.Speed };
            HazeSkyColor = new ColorSetting { ColorInt = newPoint.HazeSkyColor.ColorInt, Speed = newPoint.HazeSkyColor.Speed };
            HazeColorFalloff = newPoint.HazeColorFalloff;
            ColorGradingSettings = newPoint.ColorGradingSettings;
            ColorGradingColor = new ColorSetting { ColorInt = newPoint.ColorGradingColor.ColorInt, Speed = newPoint.ColorGradingColor.Speed };
            ColorGradingSettings2 = newPoint.ColorGradingSettings2;
            SunColor = new ColorSetting { ColorInt = newPoint.SunColor.ColorInt, Speed = newPoint.SunColor.Speed };
            // Rebuilds the direction holder the same way as the colour holders above, so the
            // copy's SunDirection is a separate object.
            SunDirection = new DirectionSetting { Direction = newPoint.SunDirection.Direction, Speed = newPoint.SunDirection.Speed };
            MoonColor = new ColorSetting { ColorInt = newPoint.MoonColor.ColorInt, Speed = newPoint.MoonColor.Speed };
            MoonDirection = new DirectionSetting { Direction = newPoint.MoonDirection.Direction, Speed = newPoint.MoonDirection.Speed };
            CloudShadowsTexture = new List<MovieTexture>(newPoint.CloudShadowsTexture);
            CloudShadowsSettings = newPoint.CloudShadowsSettings;
            CustomFunction = newPoint.CustomFunction;
        }

        /// <summary>
        /// MoviePointBiArc is tested before MoviePoint. A point that matches both tests is
        /// therefore read through the MoviePointBiArc Data member. A null p fails both `is` tests
        /// and falls through to return null, as does any other TrailPoint type, so callers must
        /// handle a null result.
        /// </summary>
        public static MoviePointData PointData(TrailPoint p)
        {
            if (p is MoviePointBiArc)
            {
                return (p as MoviePointBiArc).Data;
            }
            else if (p is MoviePoint)
            {
                return (p as MoviePoint).Data;
            }
            return null;
        }
    }
}
