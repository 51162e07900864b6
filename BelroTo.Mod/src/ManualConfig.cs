/*
 * Loads, saves and edits user settings kept as an indented JSON file in the user data folder.
 * LoadConfig fills the shared static ManualConfig.MyConfig: it deserializes an existing file and
 * normalizes a few values, falls back to defaults when parsing fails, or writes a fresh default
 * file when none exists. SaveConfig writes that same shared instance back out. MyConfig holds
 * every setting as a public field, and its setter methods update a field and, for some camera and
 * graphics values, push the value on to the running game. Rgb and Rgba store colors as floats on a
 * 0 to 255 scale and convert them to 0 to 1 vectors.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod
{
    /// <summary>
    /// Owns the single shared settings instance, so LoadConfig must run before anything reads
    /// MyConfig, or that field is still null.
    /// </summary>
    public static class ManualConfig
    {
        /// <summary>
        /// Computed once when the type is first used, and used by both LoadConfig and SaveConfig
        /// whenever they get a null path.
        /// </summary>
        private static string _myConfigFile = BelroTo.GetUserDataPath( "myConfig.cfg" );
        public static MyConfig MyConfig;

        /// <summary>
        /// When ambientOnly is true it returns at once and leaves MyConfig as it was, which is null
        /// if nothing has loaded yet.
        /// </summary>
        public static void LoadConfig( string path = null, bool ambientOnly = false )
        {
            if ( ambientOnly )
                return;

            if ( path == null )
                path = _myConfigFile;

            // File.ReadAllText sits outside the try, so a read error is thrown to the caller
            // rather than handled by the fallback below.
            if ( File.Exists( path ) )
            {
                var myConfigString = File.ReadAllText( path );
                try
                {
                    Gui.Message( "loading config " + path, 0xff0000ff );
                    // Any key missing from the file keeps the field initializer value from
                    // MyConfig, because a new instance is constructed and then filled from the
                    // JSON.
                    MyConfig = JsonConvert.DeserializeObject<MyConfig>( myConfigString );
                    // Alpha is ignored here because ToVector3 drops A. For example, color (20, 10,
                    // 5, 255) gives roughly (0.078, 0.039, 0.020), with a length of about 0.089,
                    // so all three color grading values are reset to zero.
                    if (MyConfig.ColorGradingColor.ToVector3().Length() <= 0.1f)
                    {
                        MyConfig.ColorGradingColor = new Rgba(0f, 0f, 0f, 0f);
                        MyConfig.ColorGradingSettings = new Vector4(0f, 0f, 0f, 0f);
                        MyConfig.ColorGradingSettings2 = new Vector4(0f, 0f, 0f, 0f);
                    }
                    // The rewrite happens only in memory and reaches disk only if SaveConfig is
                    // called later.
                    if (MyConfig.RegionPreference == "EastNA" ||
                        MyConfig.RegionPreference == "WestNA")
                    {
                        MyConfig.RegionPreference = "CentralNA";
                    }
                    Gui.Message(MyConfig.Bots);
                }
                catch ( Exception )
                {
                    Gui.Message( "CONFIG ERROR!", 0xffff0000 );
                    Gui.Message( "your config file was invalid, probably by manual editing", 0xffff0000 );
                    Gui.Message( "check for common mistakes:", 0xffff0000 );
                    Gui.Message( "true/false has to be lowercase", 0xffff0000 );
                    Gui.Message( "strings have to be enclosed by quotation marks (\")", 0xffff0000 );
                    MyConfig = new MyConfig();
                }
            }
            else
            {
                // When no file exists, defaults are created and saved at once, so the next load
                // finds a file.
                Gui.Message( "creating default " + path, 0xffff0000 );
                MyConfig = new MyConfig();
                SaveConfig( path );
            }
        }

        /// <summary>
        /// Saving while MyConfig is still null writes the JSON text null, which a later load would
        /// deserialize as a null instance.
        /// </summary>
        public static void SaveConfig( string path = null )
        {
            if ( path == null )
                path = _myConfigFile;

            // Null fields such as RegisterServerName and TrackingID are left out of the file. On
            // load they come back as null again.
            var mySettingsString = JsonConvert.SerializeObject( MyConfig, Formatting.Indented, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            } );

            File.WriteAllText( path, mySettingsString );
        }
    }

    /// <summary>
    /// Every public field is serialized by name. Renaming a field means an older file's value for
    /// it is ignored and the default is used instead.
    /// </summary>
    public class MyConfig
    {
        /// <summary>
        /// These initializers are the values for a new file and for any key absent from an existing
        /// one.
        /// </summary>
        public string Host = "localhost";
        public string Datacenter = "none";
        public string ParentPath = "..";
        public string Gamemode = "mainmenu";
        public bool InvertAttackDirectionX;
        public bool InvertAttackDirectionY;
        public bool InvertBlockDirectionX;
        public bool InvertBlockDirectionY;
        public bool InvertCameraDirectionX;
        public bool InvertCameraDirectionY;
        public bool SprintToggle = false;
        public int AngleDetectionFrames = 3;
        public Vector3 CameraOffset = new Vector3( 0, 0.35f, 1.35f );
        public int ShadowQuality = 1;
        public float LodDistance = 1;
        public float GrassDistance = 1;
        public float GrassDensity = 1;
        public float CameraSensitivity = 0.3f;
        public float AimingCameraSensitivity = 0.75f;
        public float CameraDistance = 1.5f;
        public float CameraFieldOfView = 75;
        public float FirstPersonFieldOfView = 90;
        public int MapEditorAutoSave = 120;
        public Rgb GroundAmbientColor = new Rgb( 35, 35, 35 );
        public Rgb SkyAmbientColor = new Rgb( 25, 25, 35 );
        public Rgb SunColor = new Rgb( 255, 215, 215 );
        public Vector3 SunDirection = new Vector3( 0.2933376f, -0.6259213f, -0.72261715f );
        public Rgb MoonColor = new Rgb( 0, 0, 0 );
        public Vector3 MoonDirection = new Vector3( 0.2933376f, -0.6259213f, -0.72261715f );
        public float FogDensity = 0.015f;
        public Rgb FogColor = new Rgb( 80, 120, 90 );
        public float FogHeight = 0;
        public float FogHeightFalloff = 0.04f;
        public Vector2 WindVelocity = new Vector2( 0.868f, 0.496f );
        public float HazeDensity = 0.0001f;
        public float HazeColorFalloff = 0.04f;
        public Rgb HazeSkyColor = new Rgb( 102, 153, 230 );
        public Rgb HazeGroundColor = new Rgb( 102, 153, 230 );
        public float FocalLense;
        public float DepthOfField;
        public float DepthOfFieldCoC;
        public Vector4 ColorGradingSettings = new Vector4( 0, 0, 0, 0 );
        public Rgba ColorGradingColor = new Rgba( 0, 0, 0, 0 );
        public Vector4 ColorGradingSettings2 = new Vector4( 0, 0, 0, 0 );
        public float EpicDistance = 300;
        public int CoprsesNumber = 30;
        public int ArrowsNumber = 20;
        public string BotSettings = "normal";
        public float CameraViewDistanceNear = 0.05f;
        public float CameraViewDistanceFar = 5000;
        public float StanceChangeDeadZone = 15;
        public float CameraPanningMaxMovement = 0.5f;
        public float CameraPanningMultiplier = 0.1f;
        public bool RegisterServer = false;
        public bool ConstantWeatherUpdate = true;
        public bool CameraPanning = false;
        public bool StanceLockToggle = false;
        public bool StanceLockedDefault = false;
        public bool SoundsDisabled = false;
        public bool DisableChat = false;
        public bool LogNetmsg = false;
        public bool TutorialCompleted = false;
        public bool HasShownRaidIntro = false;
        public string RegisterServerName;
        public string ClanTag = "";
        public string TrackingID;
        public int LastCustomMasterHash;
        public string MasterAddress = "http://masterserver.example:5000";
        public int SoundQuality = 2;
        public float MasterChannelVolume = 1f;
        public float FootstepChannelVolume = 1f;
        public float BackgroundChannelVolume = 1f;
        public float VoiceChannelVolume = 1f;
        public float MusicChannelVolume = 1f;
        public float FoleyChannelVolume = 1f;
        public float DialogChannelVolume = 1f;
        public float SFXChannelVolume = 1f;
        public float UiChannelVolume = 1f;
        public bool DisableChatVoiceCommands = true;
        public bool CannotReduceTroopsShown = false;

        public string RegisterServerLocation;

        /// <summary>
        /// By default Conquest and Duel are on, and EpicBattle and Skirmish are off.
        /// </summary>
        public GameModePreferences GameModePreferences = new GameModePreferences
        {
            Conquest = true,
            Duel = true,
            EpicBattle = false,
            Skirmish = false
        };

        /// <summary>
        /// NotShownYet is 0, and each later member counts up by one to JoinConfirmed at 6.
        /// </summary>
        public enum DiscordNotificationStatus
        {
            NotShownYet = 0,
            ShownFirstTime,
            AuthorizeRequested,
            NotYetAuthorizedShown,
            NotJoinedServerShown,
            JoinRequested,
            JoinConfirmed
        }

        /// <summary>
        /// Not initialized, so it starts at 0, which is NotShownYet.
        /// </summary>
        public DiscordNotificationStatus DiscordNotification;
        public bool BattleSchedulerIntroShown = false;
        public System.DateTime LastClanUpkeepLockTime;
        public int TimesBarracksEntered = 0;
        public string RegionPreference = "Default";
        /// <summary>
        /// These arrays each have four slots, the same number as MasterServerType.Count. Message
        /// IDs start at -1 and build note hashes at 0.
        /// </summary>
        public long[] LastClanMessageIDByServer = Enumerable.Repeat( -1L, 4 ).ToArray();
        public int[] LastClanMessageForClanByServer = Enumerable.Repeat( -1, 4 ).ToArray();
        public string VoicePreset = "male1_";
        public int[] LastBuildNotesHashByServer = Enumerable.Repeat( 0, 4 ).ToArray();
        public bool ToBattleOnboardShown = false;

        /// <summary>
        /// Count (4) comes after the last real server type, Custom (3).
        /// </summary>
        public enum MasterServerType
        {
            Live = 0,
            Nightly = 1,
            Devbranch = 2,
            Custom = 3,
            Count = 4
        };

        /// <summary>
        /// Only reports the flag in a GUI message and returns nothing. Both arguments are
        /// lowercased, so "Camera" and "X" match, but a null argument throws.
        /// </summary>
        internal void GetInvert( string type, string direction )
        {
            type = type.ToLower();
            direction = direction.ToLower();
            var correct = true;
            var invert = false;
            if ( type == "attack" && direction == "x" )
                invert = InvertAttackDirectionX;
            else if ( type == "attack" && direction == "y" )
                invert = InvertAttackDirectionY;
            else if ( type == "block" && direction == "x" )
                invert = InvertBlockDirectionX;
            else if ( type == "block" && direction == "y" )
                invert = InvertBlockDirectionY;
            else if ( type == "camera" && direction == "x" )
                invert = InvertCameraDirectionX;
            else if ( type == "camera" && direction == "y" )
                invert = InvertCameraDirectionY;
            else
                correct = false;

            if ( correct )
                Gui.Message( "invert for " + type + " (" + direction + ") :" + invert );
            else
                Gui.Message( "invalid syntax: 'invert [attack|block|camera] [x|y] [true|false]'" );
        }

        /// <summary>
        /// Accepts the six type and axis pairs without regard to case. Any other pair changes no
        /// flag and prints the usage text instead.
        /// </summary>
        internal void SetInvert( string type, string direction, bool value )
        {
            type = type.ToLower();
            direction = direction.ToLower();
            var correct = true;
            if ( type == "attack" && direction == "x" )
                InvertAttackDirectionX = value;
            else if ( type == "attack" && direction == "y" )
                InvertAttackDirectionY = value;
            else if ( type == "block" && direction == "x" )
                InvertBlockDirectionX = value;
            else if ( type == "block" && direction == "y" )
                InvertBlockDirectionY = value;
            else if ( type == "camera" && direction == "x" )
                InvertCameraDirectionX = value;
            else if ( type == "camera" && direction == "y" )
                InvertCameraDirectionY = value;
            else
                correct = false;

            if ( correct )
                Gui.Message( "setting invert for " + type + " (" + direction + ") to " + value );
            else
                Gui.Message( "invalid syntax: 'invert [attack|block|camera] [x|y] [true|false]'" );
        }

        /// <summary>
        /// The field is assigned before UpdateLodFactor is called, so a read of LodDistance during
        /// that call sees the new value.
        /// </summary>
        internal void SetLodDistance( float value )
        {
            LodDistance = value;
            SuperKludge.UpdateLodFactor();
        }
        internal void SetGrassDistance( float value )
        {
            GrassDistance = value;
        }
        /// <summary>
        /// An unchanged value returns early and skips Gamemode.SetShadows.
        /// </summary>
        internal void SetShadowQuality( int value )
        {
            if ( ShadowQuality == value )
                return;
            ShadowQuality = value;
            global::BelroTo.Mod.Gamemode.SetShadows( null );
        }

        internal void SetGrassDensity( float value )
        {
            GrassDensity = value;
        }
        internal void SetSoundQuality( int value )
        {
            SoundQuality = value;
        }
        internal void SetDialogChannelVolume( float value )
        {
            DialogChannelVolume = value;
        }
        internal void SetSFXChannelVolume( float value )
        {
            SFXChannelVolume = value;
        }
        internal void SetUiChannelVolume( float value )
        {
            UiChannelVolume = value;
        }
        internal void SetMusicChannelVolume( float value )
        {
            MusicChannelVolume = value;
        }
        internal void SetBackgroundChannelVolume( float value )
        {
            BackgroundChannelVolume = value;
        }
        internal void SetFoleyChannelVolume( float value )
        {
            FoleyChannelVolume = value;
        }
        internal void SetMasterChannelVolume( float value )
        {
            MasterChannelVolume = value;
        }
        internal void SetFootstepChannelVolume( float value )
        {
            FootstepChannelVolume = value;
        }

        internal void SetVoiceChannelVolume( float value )
        {
            VoiceChannelVolume = value;
        }

        /// <summary>
        /// The bounds are inclusive, so 0.1 and 10 are accepted. Something like 12 prints the usage
        /// text and leaves both the field and Camera.MCameraDistance unchanged.
        /// </summary>
        internal void SetCameraDistance( float distance )
        {
            if ( distance >= 0.1f && distance <= 10 )
            {
                Gui.Message( "setting CameraDistance to " + distance );
                CameraDistance = distance;
                Camera.MCameraDistance = CameraDistance;
            }
            else
            {
                Gui.Message( "invalid syntax: 'CameraDistance [0.1|10.0]'" );
            }
        }

        /// <summary>
        /// Changes only X in both the stored offset and the live camera. Y and Z keep their values.
        /// </summary>
        internal void SetCameraOffsetX( float offset )
        {
            CameraOffset.X = offset;
            Camera.PositionOffset.X = offset;
        }

        internal void SetCameraOffsetY( float offset )
        {
            CameraOffset.Y = offset;
            Camera.PositionOffset.Y = offset;
        }

        /// <summary>
        /// Unlike distance and FOV, the tilt has no range check. It is copied into the Y component
        /// of Camera.Tilt.
        /// </summary>
        internal void SetCameraTilt( float tilt )
        {
            CameraTilt = tilt;
            Camera.Tilt.Y = tilt;
        }

        /// <summary>
        /// Accepts 1 to 150 inclusive, and only the setting changes. Nothing here passes the new
        /// FOV to Camera.
        /// </summary>
        internal void SetCameraFov( float fov )
        {
            if ( fov >= 1f && fov <= 150f )
            {
                Gui.Message( "setting CameraFov to " + fov );
                CameraFieldOfView = fov;
            }
            else
            {
                Gui.Message( "invalid syntax: 'CameraFov [1|150]'" );
            }
        }

        public float CameraTilt = 0f;
        /// <summary>
        /// Shown in a GUI message after each successful load.
        /// </summary>
        public int Bots;
        public bool DisableBotAttack;
    }

    /// <summary>
    /// Stores channels on a 0 to 255 scale. ToVector3 and ToVector4 divide by 255 to give a 0 to 1
    /// scale.
    /// </summary>
    public struct Rgb
    {
        public float R;
        public float G;
        public float B;

        /// <summary>
        /// Each channel goes through Mathf.Clamp with bounds 0 and 255. The vector constructor
        /// below applies no such bound.
        /// </summary>
        public Rgb( float r, float g, float b )
        {
            R = Mathf.Clamp( r, 0, 255 );
            G = Mathf.Clamp( g, 0, 255 );
            B = Mathf.Clamp( b, 0, 255 );
        }

        /// <summary>
        /// Scales 0 to 1 components up by 255, so (1, 0.5, 0) becomes (255, 127.5, 0).
        /// </summary>
        public Rgb( Vector3 vectorColor )
        {
            R = vectorColor.X * 255;
            G = vectorColor.Y * 255;
            B = vectorColor.Z * 255;
        }

        /// <summary>
        /// For example, the default sun color (255, 215, 215) becomes about (1, 0.843, 0.843).
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3( R / 255.0f, G / 255.0f, B / 255.0f );
        }

        public Vector4 ToVector4()
        {
            // Alpha is fixed at 1 because Rgb has no alpha channel.
            return new Vector4( R / 255.0f, G / 255.0f, B / 255.0f, 1 );
        }
    }

    /// <summary>
    /// Same 0 to 255 scale as Rgb, with an alpha channel added.
    /// </summary>
    public struct Rgba
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Rgba( float r, float g, float b, float a )
        {
            R = Mathf.Clamp( r, 0, 255 );
            G = Mathf.Clamp( g, 0, 255 );
            B = Mathf.Clamp( b, 0, 255 );
            A = Mathf.Clamp( a, 0, 255 );
        }

        /// <summary>
        /// Scales all four components by 255 without clamping, so values outside 0 to 1 give
        /// channels outside 0 to 255.
        /// </summary>
        public Rgba( Vector4 vectorColor )
        {
            R = vectorColor.X * 255;
            G = vectorColor.Y * 255;
            B = vectorColor.Z * 255;
            A = vectorColor.W * 255;
        }

        /// <summary>
        /// Treats the color as fully opaque by setting alpha to 255.
        /// </summary>
        public Rgba( Vector3 vectorColor )
        {
            R = vectorColor.X * 255;
            G = vectorColor.Y * 255;
            B = vectorColor.Z * 255;
            A = 255;
        }

        public Vector3 ToVector3()
        {
            return new Vector3( R / 255.0f, G / 255.0f, B / 255.0f );
        }

        /// <summary>
        /// Alpha is divided by 255 as well, unlike Rgb.ToVector4, which always returns 1.
        /// </summary>
        public Vector4 ToVector4()
        {
            return new Vector4( R / 255.0f, G / 255.0f, B / 255.0f, A / 255.0f );
        }
    }
}
