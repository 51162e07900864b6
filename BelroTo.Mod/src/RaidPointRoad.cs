/*
 * A road image drawn between two capture-point buttons on a raid overview map. FromPoint and
 * ToPoint must be set before the control is created, because Draw reads both on create and on
 * every update. Draw places the road midway between the points and counts how many ends are
 * attacker-captured: 0 selects the default road, 1 the contested road and 2 the locked road. It
 * then builds the material path from the raid type's folder, the two lowercased point names and
 * the matching suffix. On a map that is not the attacker's, the road is rotated 180 degrees.
 */
using System;
using System.Collections.Generic;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;


namespace BelroTo.Mod
{
    public class RaidPointRoad : Control
    {
        /// <summary>
        /// Only Castle and Village have entries, so Draw's indexer lookups throw for any other raid
        /// type.
        /// </summary>
        public static Dictionary<RaidType, string> DefaultRoadPaths = new Dictionary<RaidType, string>()
        {
            {RaidType.Castle, "/mod/ui/seige_mode/default_roads/" },
            {RaidType.Village, "/mod/ui/village_mode/default_roads/" }
        };
        public static Dictionary<RaidType, string> ContestedRoadPaths = new Dictionary<RaidType, string>()
        {
            {RaidType.Castle, "/mod/ui/seige_mode/contested_roads/" },
            {RaidType.Village, "/mod/ui/village_mode/contested_roads/" }
        };
        public static Dictionary<RaidType, string> LockedRoadPaths = new Dictionary<RaidType, string>()
        {
            {RaidType.Castle, "/mod/ui/seige_mode/locked_roads/" },
            {RaidType.Village, "/mod/ui/village_mode/locked_roads/" }
        };

        private RaidOverviewMap _map;
        public RaidCapturePointButton FromPoint;
        public RaidCapturePointButton ToPoint;

        private string _defaultRoadPathEnding = "default_m";
        private string _contestedRoadPathEnding = "contested_m";
        private string _lockedRoadPathEnding = "locked_m";

        public RaidPointRoad(RaidOverviewMap map) : base()
        {
            _map = map;
            SuppressedInput = true;
            // Castle roads use a 200 x 200 box and all other raid types use 250 x 250.
            if (BelroTo.Raid.Client.Type == RaidType.Castle){
                Size = new Size(200, 200);
            } else {
                Size = new Size(250, 250);
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        public void RedrawConnection()
        {
            Invalidate();
        }

        private void Draw()
        {
            var delta = (ToPoint.ScreenPosition - FromPoint.ScreenPosition);
            // Centres the road box on the midpoint between the points. For example, with From at
            // (0,0), To at (400,0), both buttons 100 wide and the road 200 wide, x = 0 + (400 -
            // 200 + 100) / 2 = 150, so the road's centre is at 250, midway between the button
            // centres 50 and 450.
            var position = new Point( FromPoint.ScreenPosition.X + (delta.X - Size.Width + ToPoint.Size.Width) /2,
                                  FromPoint.ScreenPosition.Y + (delta.Y - Size.Height + ToPoint.Size.Height) /2);

            // The value is 0, 1 or 2; the later check for 2 overrides the contested choice made
            // for 1.
            var locked_state = 0;
            if (FromPoint.GetState() == RaidCaptureState.AttackerCaptured)
            {
                locked_state++;
            }
            if (ToPoint.GetState() == RaidCaptureState.AttackerCaptured)
            {
                locked_state++;
            }

            // For points named A and B on a castle raid with one captured end, the result is
            // /mod/ui/seige_mode/contested_roads/a-b-contested_m. The order of the names follows
            // From then To.
            var pointNames = RaidGamemode.GetPointName(FromPoint.PointId).ToLower() + "-" + RaidGamemode.GetPointName(ToPoint.PointId).ToLower() + "-";
            var raidType = BelroTo.Raid.Client.Type;
            var pathPrefix = DefaultRoadPaths[raidType];
            var pathSuffix = _defaultRoadPathEnding;
            
            if (locked_state == 1)
            {
                pathPrefix = ContestedRoadPaths[raidType];
                pathSuffix = _contestedRoadPathEnding;
            }
            if (locked_state == 2)
            {
                pathPrefix = LockedRoadPaths[raidType];
                pathSuffix = _lockedRoadPathEnding;
            }

            var materialName = pathPrefix + pointNames + pathSuffix;
            var rotation = (_map.IsAttackerMap ? 0f : Mathf.Radians(180));

            // The material is looked up by name on every draw, so a change in capture state takes
            // effect on the next update.
            Material mat = Assets.Get<Material>(materialName);

            Position = position;
            // Cleared before adding, so repeated draws keep exactly one road part.
            ControlContainer.ClearParts();
            ControlContainer.AddPart(mat, Color.White, 0, 0, Size.Width, Size.Height, rotation, 0.5f);
        }
    }
}
