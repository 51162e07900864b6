/*
 * Edits one SettlementArea interactively. It keeps a ground marker of the area and one
 * BorderPointTool per border point, and gives each tool this editor. A frame callback adds a point
 * on Shift plus left click. Any add or remove must be followed by CreateTools, since each tool is
 * tied to one BorderPoint object.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement.AreaBorder;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement
{
    class SettlementAreaEditor
    {
        SettlementArea _area;
        List<BorderPointTool> _tools;
        private Entity _areaEntity;

        public SettlementAreaEditor(SettlementArea area)
        {
            _area = area;
            _tools = new List<BorderPointTool>();
            CreateTools();
            CreateArea();
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            _area.DebugAddPoint(Helper.GetMouseGroundPosition());
            if (Input.KeyDown(KeyCode.LeftShift) && Input.KeyClicked(KeyCode.MouseButtonLeft))
            {
                AddPoint(Helper.GetMouseGroundPosition());
            }
        }

        private void CreateArea()
        {
            if (_areaEntity != null)
            {
                // Disposes the old marker's mesh and detaches it first, so only one marker exists
                // at a time.
                _areaEntity.GetModelInstanceModel(0).GetMesh(0, 0).Dispose();
                _areaEntity.Scene = null;
                _areaEntity = null;
            }

            _area.Recalculate();
            var result = _area.ValidatePoints();
            // The colour reflects the ValidatePoints result: one value for a valid outline,
            // another for an invalid one.
            _areaEntity = MarkersHelper.CreateLandMarker(_area.Polygon, result ? (uint)(0x10000000 | 0x0000FF00) : (uint)(0x10FF0000) , 0.35f, 0.0f);
        }

        private void CreateTools()
        {
            Game.Message(Environment.StackTrace);
            // Removes the old tools before rebuilding, because each tool is tied to one
            // BorderPoint object.
            _tools.ForEach(x => x.Remove());
            _tools.Clear();
            foreach (var p in _area.BorderPoints)
            {
                var tool = new BorderPointTool(p, this);
                _tools.Add(tool);
            }
        }

        public void AddPoint(Vector3 position)
        {
            _area.AddPoint(position.XY);
            // Rebuilds the marker and tools whether or not AddPoint accepted the point.
            CreateArea();
            CreateTools();
        }

        public static void ErrorMessage(string message)
        {
            DebugMessage.Add(message , GuiColor.Aquamarine);
        }

        public static void InfoMessage(string message)
        {
            DebugMessage.Add(message, GuiColor.GreenYellow);
        }

        public void DeletePoint(BorderPoint borderPoint)
        {
            Game.Message(Environment.StackTrace);
            _area.RemovePoint(borderPoint);
            CreateArea();
            CreateTools();
        }

        public void UpdatePoint(BorderPoint borderPoint, Transform transform)
        {
            borderPoint.p = transform.Translation.XY;
            var valid = _area.ValidatePoints();
            if (!valid)
            {
                // A false result means the point was removed from the area, so the tools are
                // rebuilt to drop its tool.
                var result = this._area.SetValidPoint(borderPoint);
                if (result == false)
                {
                    CreateTools();
                }
            }
            CreateArea();
        }

        public void FinishPoint(BorderPoint borderPoint)
        {
            DebugMessage.Add("moving point #" + _area.Points.IndexOf(borderPoint));
            CreateArea();
        }

        public void HoverPoint(BorderPoint borderPoint)
        {
            InfoMessage("hovering point " + _area.Points.IndexOf(borderPoint) );
        }
    }
}
